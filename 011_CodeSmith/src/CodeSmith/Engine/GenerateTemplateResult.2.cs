using System;
using System.IO;
using System.Text;

using CodeSmith.Engine.ComponentModel;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Contains the result of a template render.
	/// </summary>
	[Serializable]
	public class GenerateTemplateResult
	{
		/// <summary>
		/// Gets the success.
		/// </summary>
		/// <value>The success.</value>
		public virtual bool Success { get { return ValidationErrors.Count == 0; } }

		/// <summary>
		/// Gets or sets the validation errors.
		/// </summary>
		/// <value>The validation errors.</value>
		public ValidationErrorCollection ValidationErrors { get; set; }

		/// <summary>
		/// Gets or sets the template path.
		/// </summary>
		/// <value>The template path.</value>
		public string TemplatePath { get; set; }

		/// <summary>
		/// Gets or sets the template property set.
		/// </summary>
		/// <value>The template property set.</value>
		public string TemplatePropertySet { get; set; }

		/// <summary>
		/// Gets or sets the language.
		/// </summary>
		/// <value>The language.</value>
		public string Language { get; set; }

		/// <summary>
		/// Gets or sets the output.
		/// </summary>
		/// <value>The output.</value>
		public string Output { get; set; }

		/// <summary>
		/// Gets or sets the encoding.
		/// </summary>
		/// <value>The encoding.</value>
		public Encoding Encoding { get; set; }

		/// <summary>
		/// Gets or sets the type of the output.
		/// </summary>
		/// <value>The type of the output.</value>
		public CodeTemplateOutputType OutputType { get; set; }

		/// <summary>
		/// Gets or sets the name of the default file.
		/// </summary>
		/// <value>The name of the default file.</value>
		public string DefaultFileName { get; set; }

		/// <summary>
		/// Gets the default path.
		/// </summary>
		/// <value>The default path.</value>
		public string DefaultFullPath
		{
			// Null when there is no template path. Otherwise DefaultFileName sits in the
			// template's folder, e.g. "C:\t\a.cst" with "a.cs" gives "C:\t\a.cs".
			get
			{
				// Without a template path there is no folder to place the default file in.
				if (string.IsNullOrEmpty(TemplatePath))
					return null;

				// Path.Combine returns DefaultFileName unchanged when it is already rooted.
				return Path.Combine(Path.GetDirectoryName(TemplatePath), DefaultFileName);
			}
		}
	}
}
