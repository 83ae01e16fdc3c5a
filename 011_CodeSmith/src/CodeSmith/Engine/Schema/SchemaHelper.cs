/*
 * Upgrades CodeSmith project XML with an XSLT embedded in the assembly, and validates project XML
 * against an embedded XSD. Imports and a namespace found in the old file can be moved into a
 * single-output header and footer. Validation results live in instance fields: the schema event
 * handler clears the valid flag and records each error. ValidateXml resets the flag but not the
 * error list, so errors build up across calls on one instance. XML counts as valid only when
 * schema validation reports no errors and its root element declares the csp namespace.
 */
using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using System.Xml;
using System.Xml.Schema;
using System.Xml.XPath;
using System.Xml.Xsl;

namespace CodeSmith.Engine.Schema
{
	public class SchemaHelper
	{
		#region Members

		private const string Filename = "csp.xsd";
		private const string upgradeFilename = "UpdateSchema.xslt";

		/// <summary>
		/// Starts true, is reset to true at the start of each validation, and is set false by
		/// Validate_EventHandler.
		/// </summary>
		bool vaild = true;
		/// <summary>
		/// Holds only error-severity events. Warnings are dropped by the handler.
		/// </summary>
		List<ValidationEventArgs> validationErrors = new List<ValidationEventArgs>();

		#endregion

		#region Propperties

		public bool IsVaild
		{
			get { return vaild; }
		}

		public List<ValidationEventArgs> ValidationErrors
		{
			get { return validationErrors; }
		}

		#endregion

		#region Public Methods

		/// <summary>
		/// Transforms the old file into the new one, then rereads the old file for its imports and
		/// namespace. When any are present, it folds them into a single-output section of the new
		/// file, and finally validates the new file.
		/// </summary>
		public bool UpgradeFile(string oldFile, string newFile)
		{
			XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
			using (XmlReader reader = XmlReader.Create(oldFile))
			using (XmlWriter writer = XmlWriter.Create(newFile, settings))
				UpgradeXml(reader, writer);

			List<string> imports = new List<string>();
			string nameSpace = null;
			bool hasNamespace = false;

			// The original file, not the transformed one, is the source for imports and namespace.
			using (XmlReader reader = XmlReader.Create(oldFile))
			{
				XPathDocument document = new XPathDocument(reader);
				XPathNavigator navigator = document.CreateNavigator();
				XmlNamespaceManager resolver = new XmlNamespaceManager(navigator.NameTable);

				XPathExpression importPath = XPathExpression.Compile("/codeSmith/imports/import/@namespace", resolver);
				XPathNodeIterator importIterator = navigator.Select(importPath);
				while (importIterator.MoveNext())
				{
					imports.Add(importIterator.Current.Value);
				}

				// XPath string() yields an empty string when the element is missing, so nameSpace
				// is empty rather than null in that case.
				XPathExpression nameSpacePath = XPathExpression.Compile("string(/codeSmith/namespace/text())", resolver);
				nameSpace = navigator.Evaluate(nameSpacePath).ToString();

				// One import with no namespace is enough to make this true.
				hasNamespace = !string.IsNullOrEmpty(nameSpace) || imports.Count > 0;
			}

			if (hasNamespace)
				AddSingleOutputUpgrade(newFile, imports, nameSpace);

			return ValidateFile(newFile);
		}

		/// <summary>
		/// Picks the project's default template, or else the first property set that names a
		/// template. It compiles that template to learn its output file name, then writes using or
		/// Imports lines and a namespace block as header and footer.
		/// </summary>
		private static void AddSingleOutputUpgrade(string filePath, List<string> imports, string targetNamespace)
		{
			// Any failure is written to the console and swallowed, so UpgradeFile still goes on to
			// validation.
			try
			{
				StringBuilder header = new StringBuilder();
				StringBuilder footer = new StringBuilder();
				string templatePath = null;

				var project = CodeSmithProject.LoadFile(filePath);
				if (project.HasDefaultTemplate)
				{
					templatePath = project.DefaultTemplate.Path;
				}
				else
				{
					foreach (PropertySet template in project.PropertySets)
					{
						if (!string.IsNullOrEmpty(template.Template))
						{
							templatePath = template.Template;
							break;
						}
					}
				}

				// With no template there is no output name, so the project is left as transformed.
				if (string.IsNullOrEmpty(templatePath))
					return;

				// A relative template path is resolved against the project file's folder.
				if (!Path.IsPathRooted(templatePath))
					templatePath = Path.Combine(Path.GetDirectoryName(filePath), templatePath);

				var templateCompiler = new CodeTemplateCompiler(templatePath);
				templateCompiler.Compile();

				if (templateCompiler.Errors.Count > 0)
				{
					Console.WriteLine("Failed to compile template '{0}'.", Path.GetFileName(templatePath));
					foreach (CompilerError err in templateCompiler.Errors)
					{
						Console.Error.WriteLine(err.FileName + "(" + err.Line + "," + err.Column + ") " + err.ErrorText);
					}
					// When the template fails to compile, the method returns without saving, so no
					// single output is added.
					return;
				}

				CodeTemplate codeTemplate = templateCompiler.CreateInstance();

				string outputPath = codeTemplate.GetFileName();
				// The extension is lowercased so that ".CS" still selects the C# branch.
				string extension = Path.GetExtension(outputPath).ToLowerInvariant();

				project.SingleOutput = new SingleOutput { Path = outputPath, Enabled = true };

				// For an extension other than .vb or .cs, the single output is still enabled with
				// its path, but the header and footer stay empty. Example for .cs with imports
				// System and System.Data and namespace MyApp: the header is "using System;",
				// "using System.Data;", a blank line, "namespace MyApp" and "{", and the footer is
				// "}".
				foreach (string import in imports)
				{
					if (extension == ".vb")
					{
						header.AppendFormat("Imports {0}", import);
						header.AppendLine();
					}
					else if (extension == ".cs")
					{
						header.AppendFormat("using {0};", import);
						header.AppendLine();
					}
				}

				if (!string.IsNullOrEmpty(targetNamespace))
				{
					if (extension == ".vb")
					{
						header.AppendLine();
						header.AppendFormat("Namespace {0}", targetNamespace);
						header.AppendLine();
						footer.AppendLine("End Namespace");
					}
					else if (extension == ".cs")
					{
						header.AppendLine();
						header.AppendFormat("namespace {0}", targetNamespace);
						header.AppendLine();
						header.AppendLine("{");
						footer.AppendLine("}");
					}
				}

				project.SingleOutput.Header = header.ToString();
				project.SingleOutput.Footer = footer.ToString();

				// The project is saved over the file it was loaded from.
				project.SaveFile(filePath);
			}
			catch (Exception ex)
			{
				Console.WriteLine("Failed to add single output upgrade to '{0}'.", Path.GetFileName(filePath));
				Console.Error.WriteLine("Error: " + ex.Message);
			}
		}

		public string UpgradeXml(string xmlFragment)
		{
			StringReader sr = new StringReader(xmlFragment);
			StringBuilder sb = new StringBuilder();
			XmlWriterSettings settings = new XmlWriterSettings { Indent = true, Encoding = Encoding.UTF8 };
			using (XmlReader reader = XmlReader.Create(sr))
			using (XmlWriter writer = XmlWriter.Create(sb, settings))
				UpgradeXml(reader, writer);

			return sb.ToString();
		}

		/// <summary>
		/// The embedded XSLT is loaded and compiled again on every call.
		/// </summary>
		private void UpgradeXml(XmlReader xmlReader, XmlWriter xmlWriter)
		{
			using (XmlReader xr = GetXslt())
			{
				XslCompiledTransform xslt = new XslCompiledTransform();
				xslt.Load(xr);
				xslt.Transform(xmlReader, xmlWriter);
			}
		}

		public bool ValidateFile(string xmlFile)
		{
			using (XmlReader reader = XmlReader.Create(xmlFile))
			{
				return ValidateXml(reader);
			}
		}

		public bool ValidateXml(string xmlFragment)
		{
			StringReader sr = new StringReader(xmlFragment);
			XmlTextReader xtr = new XmlTextReader(sr);
			xtr.DtdProcessing = DtdProcessing.Prohibit;
			return ValidateXml(xtr);
		}

		/// <summary>
		/// Reading the whole document into an XPathDocument inside CheckXmlForNamespace is what
		/// drives the validating reader. The valid flag is therefore final only after that call
		/// returns.
		/// </summary>
		private bool ValidateXml(XmlReader xmlReader)
		{
			XmlReaderSettings settings = GetSettings();
			using (XmlReader reader = XmlReader.Create(xmlReader, settings))
			{
				vaild = true;
				bool hasNamepsace = CheckXmlForNamespace(reader);
				return vaild && hasNamepsace;
			}
		}

		public bool CheckFileForNamespace(string filename)
		{
			using (XmlReader reader = XmlReader.Create(filename))
			{
				return CheckXmlForNamespace(reader);
			}
		}

		public bool CheckXmlForNamespace(string xmlFragment)
		{
			StringReader sr = new StringReader(xmlFragment);
			XmlTextReader xtr = new XmlTextReader(sr);
			xtr.DtdProcessing = DtdProcessing.Prohibit;
			return CheckXmlForNamespace(xtr);
		}

		/// <summary>
		/// Moves from the document root to the top element and tests whether any namespace declared
		/// in scope there, default or prefixed, is the csp schema URI.
		/// </summary>
		private bool CheckXmlForNamespace(XmlReader xmlReader)
		{
			XPathDocument document = new XPathDocument(xmlReader);
			XPathNavigator navigator = document.CreateNavigator();
			navigator.MoveToFirstChild();
			IDictionary<string, string> xmlns = navigator.GetNamespacesInScope(XmlNamespaceScope.ExcludeXml);

			return xmlns.Values.Contains("http://www.codesmithtools.com/schema/csp.xsd");
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// The schema is read afresh for each validation.
		/// </summary>
		private XmlReaderSettings GetSettings()
		{
			XmlSchema schema = GetSchema();

			XmlReaderSettings settings = new XmlReaderSettings();
			settings.ValidationType = ValidationType.Schema;
			settings.ValidationEventHandler += Validate_EventHandler;
			settings.Schemas.Add(schema);

			return settings;
		}

		private XmlSchema GetSchema()
		{
			Assembly asm = Assembly.GetAssembly(typeof(SchemaHelper));
			using (Stream stream = asm.GetManifestResourceStream(typeof(SchemaHelper), Filename))
			{
				// Errors found while reading the schema go to the same handler, so a faulty
				// embedded schema also marks the document invalid.
				return XmlSchema.Read(stream, new ValidationEventHandler(Validate_EventHandler));
			}
		}

		private XmlReader GetXslt()
		{
			Assembly asm = Assembly.GetAssembly(typeof(SchemaHelper));
			Stream stream = asm.GetManifestResourceStream(typeof(SchemaHelper), upgradeFilename);
			return XmlReader.Create(stream);
		}

		private void Validate_EventHandler(object sender, ValidationEventArgs e)
		{
			if (e.Severity != XmlSeverityType.Error)
				return;

			vaild = false;

			validationErrors.Add(e);
		}

		#endregion
	}
}
