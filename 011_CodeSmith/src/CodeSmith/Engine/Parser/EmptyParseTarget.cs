/*
 * Parse target that does nothing when a parse completes, for callers that must supply an
 * IParseTarget but need no result handling.
 */
using System;
using ActiproSoftware.Text.Parsing;

namespace CodeSmith.Engine.Parser
{
	public class EmptyParseTarget : IParseTarget
	{
		#region Constructors

		public EmptyParseTarget()
		{
			// A new Guid for each instance means that two EmptyParseTarget objects never report
			// the same UniqueId.
			UniqueId = Guid.NewGuid();
		}

		#endregion

		#region Methods

		#region IParseTarget Members

		/// <summary>
		/// Notifies the parse target that a parse request was completed.
		/// </summary>
		/// <param name="request">The parse request.</param>
		/// <param name="result">The parse results.</param>
		/// <remarks>
		/// This method is usually called on a background thread.
		/// Be extremely careful when accessing UI elements via fields getting set in this method.
		/// Instead of accessing fields in this method, put all of your access code in an event,
		/// which you then fire in this method; this will ensure that you can marshal the event code
		/// to the UI thread by using something like Control.Invoke in a Windows Form application
		/// (and thus avoid a critical thread violation error in some environments, leading to
		/// unpredictable parser results).
		/// </remarks>
		public void NotifyParseComplete(IParseRequest request, IParseData result)
		{ }

		/// <summary>
		/// Gets a unique identifier for the parse target.
		/// </summary>
		/// <value>The unique identifier for the parse target.</value>
		public Guid UniqueId { get; private set; }
		#endregion

		#endregion
	}
}
