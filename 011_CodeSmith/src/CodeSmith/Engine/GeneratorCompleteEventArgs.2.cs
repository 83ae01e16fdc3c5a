using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using CodeSmith.Core.Extensions;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Payload raised when a generation run ends. Which collections are null depends on the
	/// constructor used.
	/// </summary>
	[Serializable]
	public class GeneratorCompleteEventArgs : EventArgs
	{
		/// <summary>
		/// Initializes a new instance of the <see cref="GeneratorCompleteEventArgs"/> class.
		/// </summary>
		public GeneratorCompleteEventArgs()
		{
			// The parameterless form leaves no collection null, so handlers can add to them
			// directly.
			RegisteredOutputs = new List<OutputFile>();
			RegisteredReferences = new List<string>();
			ContextData = new List<ContextItem>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeneratorCompleteEventArgs"/> class.
		/// </summary>
		/// <param name="result">if set to <c>true</c> [result].</param>
		/// <param name="registeredOutputs">The registered files.</param>
		public GeneratorCompleteEventArgs(bool result, ICollection<OutputFile> registeredOutputs)
		{
			// References and the project file stay null unless a longer overload sets them.
			// ContextData is always a fresh empty list on this path.
			ProjectFile = null;
			Error = null;
			RegisteredReferences = null;

			Result = result;
			RegisteredOutputs = registeredOutputs;
			ContextData = new List<ContextItem>();
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeneratorCompleteEventArgs"/> class.
		/// </summary>
		/// <param name="result">if set to <c>true</c> [result].</param>
		/// <param name="registeredOutputs">The registered files.</param>
		public GeneratorCompleteEventArgs(bool result, ICollection<OutputFile> registeredOutputs, ICollection<string> registeredReferences)
			: this(result, registeredOutputs)
		{
			// Runs after the chained constructor, which left this null.
			RegisteredReferences = registeredReferences;
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="GeneratorCompleteEventArgs"/> class.
		/// </summary>
		/// <param name="result">if set to <c>true</c> [result].</param>
		/// <param name="registeredOutputs">The registered files.</param>
		/// <param name="cspFileName">Name of the CSP file.</param>
		public GeneratorCompleteEventArgs(bool result, ICollection<OutputFile> registeredOutputs, ICollection<string> registeredReferences, string cspFileName)
			: this(result, registeredOutputs, registeredReferences)
		{
			ProjectFile = cspFileName;
		}

		/// <summary>
		/// Failure path: every collection, including ContextData, stays null, so handlers must
		/// check Error before reading them.
		/// </summary>
		public GeneratorCompleteEventArgs(Exception error)
		{
			ProjectFile = null;
			RegisteredReferences = null;
			RegisteredOutputs = null;

			Error = error;
			Result = false;
		}

		/// <summary>
		/// Gets or sets a value indicating whether [result].
		/// </summary>
		/// <value><c>true</c> if [result]; otherwise, <c>false</c>.</value>
		public bool Result { get; set; }

		/// <summary>
		/// Gets or sets the registered outputs.
		/// </summary>
		/// <value>The registered outputs.</value>
		public ICollection<OutputFile> RegisteredOutputs { get; private set; }

		/// <summary>
		/// Gets or sets the registered references.
		/// </summary>
		/// <value>The registered references.</value>
		public ICollection<string> RegisteredReferences { get; private set; }

		/// <summary>
		/// Gets or sets the context data.
		/// </summary>
		/// <value>The context data.</value>
		public ICollection<ContextItem> ContextData { get; private set; }

		/// <summary>
		/// Gets or sets the error.
		/// </summary>
		/// <value>The error.</value>
		public Exception Error { get; set; }

		/// <summary>
		/// Gets or sets the name of the project file.
		/// </summary>
		/// <value>The name of the project file.</value>
		public string ProjectFile { get; set; }

		/// <summary>
		/// Requires ContextData to exist, so do not call it on instances built from an Exception. A
		/// key with several values yields one item whose Value joins them with commas.
		/// </summary>
		public void SetContextData(NameValueCollection contextData)
		{
			ContextItem item;
			foreach (var key in contextData.AllKeys)
			{
				item = new ContextItem();
				item.Name = key;
				item.Value = contextData[key];
				ContextData.Add(item);
			}
		}
	}
}
