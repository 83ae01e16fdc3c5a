/*
 * Renders compiled templates from a two-file folder. Class.cst declares typed properties with
 * defaults, an optional StringCollection and a registered FieldTemplate, which is rendered once
 * per field into the same Response while the template reports progress. Each test gets fresh
 * files, creates a template through _folder.Create, sets properties through GetPropertyInfo
 * reflection and compares the result with ClassOutput. The tests cover rendering,
 * required-property validation, saving and restoring properties, and output-file overwrite rules.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.IO;
using System.Linq;
using System.Text;
using NUnit.Framework;

namespace CodeSmith.Engine.Tests
{
	/// <summary>
	/// Rendering a compiled template (compiled by the steps behind the licence check): its
	/// properties, sub-templates, outputs and events.
	/// </summary>
	[TestFixture]
	public class CodeTemplateTests
	{
		private TemplateFolder _folder;

		[SetUp]
		public void WriteTemplates()
		{
			_folder = new TemplateFolder();
			// Encoding="utf-16" sets the encoding of the written file, which is read back with
			// Encoding.Unicode below.
			_folder.Write("Class.cst",
				"<%@ Template Language=\"C#\" TargetLanguage=\"C#\" Encoding=\"utf-16\" %>",
				"<%@ Property Name=\"Name\" Type=\"System.String\" %>",
				"<%@ Property Name=\"Count\" Type=\"System.Int32\" Default=\"2\" %>",
				"<%@ Property Name=\"Public\" Type=\"System.Boolean\" Default=\"True\" %>",
				"<%@ Property Name=\"Day\" Type=\"System.DayOfWeek\" Default=\"Monday\" %>",
				"<%@ Property Name=\"Fields\" Type=\"System.Collections.Specialized.StringCollection\" Optional=\"True\" %>",
				"<%@ Register Name=\"FieldTemplate\" Template=\"Field.cst\" %>",
				"<%= Public ? \"public\" : \"internal\" %> class <%= Name %> // <%= Day %> x<%= Count %>",
				"{",
				"<% Progress.Step = 1; Progress.MaximumValue = Fields.Count; %>",
				"<% foreach (string field in Fields) { var sub = new FieldTemplate(); sub.FieldName = field; sub.Render(Response); Progress.PerformStep(); } %>",
				"}");
			// The trailing empty line makes each field's output end with "\r\n".
			_folder.Write("Field.cst",
				"<%@ Template Language=\"C#\" %>",
				"<%@ Property Name=\"FieldName\" Type=\"System.String\" %>",
				"    string <%= FieldName %>;",
				"");
		}

		[TearDown]
		public void DeleteTemplates() => _folder.Dispose();

		private static void Set(CodeTemplate template, string name, object value)
		{
			// The second argument is false here; the defaults test passes true and finds Count as
			// "count".
			template.GetPropertyInfo(name, false).SetValue(template, value, null);
		}

		private CodeTemplate CreateClassTemplate()
		{
			CodeTemplate template = _folder.Create("Class.cst");
			Set(template, "Name", "Order");
			Set(template, "Count", 3);
			Set(template, "Public", false);
			Set(template, "Day", DayOfWeek.Friday);
			Set(template, "Fields", new StringCollection { "Id", "Total" });
			return template;
		}

		/// <summary>
		/// Traced: Public false gives "internal", Day Friday and Count 3. Each field adds "
		/// string X;" from Field.cst, and there is no newline after "}".
		/// </summary>
		private const string ClassOutput = "internal class Order // Friday x3\r\n{\r\n    string Id;\r\n    string Total;\r\n}";

		[Test]
		public void RenderWritesThePropertiesAndSubTemplatesToAStringAWriterAndAFile()
		{
			CodeTemplate template = CreateClassTemplate();
			var progress = new List<string>();
			template.Progress.OnProgress += (sender, e) => progress.Add(e.Value + "/" + e.MaximumValue);

			Assert.AreEqual(ClassOutput, template.RenderToString());
			// Setting MaximumValue to 2 reports "0/2", and each of the two PerformStep calls adds
			// 1.
			Assert.That(progress, Is.EqualTo(new[] { "0/2", "1/2", "2/2" }));

			var writer = new StringWriter();
			template.Render(writer);
			Assert.AreEqual(ClassOutput, writer.ToString());

			var events = new List<string>();
			template.PreOutputWritten += (sender, e) => events.Add("writing " + e.OutputFile);
			template.OutputRegistered += (sender, e) => events.Add("written " + e.OutputFile);
			// GetFileName gives "Class.cs", as asserted below.
			string file = Path.Combine(_folder.Path, template.GetFileName());
			template.RenderToFile(file, false);

			Assert.AreEqual("Class.cs", Path.GetFileName(file));
			Assert.AreEqual(ClassOutput, File.ReadAllText(file, Encoding.Unicode), "written in the template's encoding");
			// PreOutputWritten fires before the write and OutputRegistered after it, both with the
			// same full path.
			Assert.That(events, Is.EqualTo(new[] { "writing " + file, "written " + file }));
		}

		[Test]
		public void DefaultsApplyAndRequiredPropertiesAreChecked()
		{
			CodeTemplate template = _folder.Create("Class.cst");

			// The defaults apply at creation: Count 2, Public true, Day Monday. Name has no
			// Default and is required, while Fields is Optional.
			Assert.AreEqual(2, template.GetPropertyInfo("count", true).GetValue(template, null));
			Assert.AreEqual(true, template.GetPropertyInfo("Public", false).GetValue(template, null));
			Assert.AreEqual(DayOfWeek.Monday, template.GetPropertyInfo("Day", false).GetValue(template, null));
			Assert.IsTrue(template.IsPropertyRequired(template.GetPropertyInfo("Name", false)));
			Assert.IsFalse(template.IsPropertyRequired(template.GetPropertyInfo("Fields", false)));

			// Rendering validates first and throws with a single error, for Name, in the template
			// itself.
			var error = Assert.Throws<CodeTemplateValidationException>(() => template.RenderToString());
			var required = (PropertyRequiredValidationError)error.ValidationErrors.Single();
			Assert.AreEqual("Name", required.PropertyName);
			Assert.AreEqual(Path.Combine(_folder.Path, "Class.cst"), required.FilePath);
			Assert.IsFalse(required.IsSubTemplate);

			// A sub-template's missing property is reported against the template rendering it.
			Set(template, "Name", "Order");
			// The single null element hands FieldName a null, so the error names Field.cst as
			// FilePath and the rendering Class.cst as SourceFilePath.
			Set(template, "Fields", new StringCollection { null });
			error = Assert.Throws<CodeTemplateValidationException>(() => template.RenderToString());
			required = (PropertyRequiredValidationError)error.ValidationErrors.Single();
			Assert.AreEqual("FieldName", required.PropertyName);
			Assert.IsTrue(required.IsSubTemplate);
			Assert.AreEqual(Path.Combine(_folder.Path, "Field.cst"), required.FilePath);
			Assert.AreEqual(Path.Combine(_folder.Path, "Class.cst"), required.SourceFilePath);
		}

		[Test]
		public void PropertiesAreSavedAndRestoredThroughAPropertySetFileAndAHashtable()
		{
			CodeTemplate template = CreateClassTemplate();
			string file = Path.Combine(_folder.Path, "Order.csp");
			// Three round trips follow: an XML file, an XML string with a base path, and a
			// Hashtable. Each must reproduce ClassOutput.
			template.SavePropertiesToXmlFile(file);

			CodeTemplate restored = _folder.Create("Class.cst");
			restored.RestorePropertiesFromXmlFile(file);
			Assert.AreEqual(ClassOutput, restored.RenderToString());

			restored = _folder.Create("Class.cst");
			restored.RestorePropertiesFromXml(template.SavePropertiesToXml(), _folder.Path);
			Assert.AreEqual(ClassOutput, restored.RenderToString());

			restored = _folder.Create("Class.cst");
			restored.RestorePropertiesFromHashtable(template.SavePropertiesToHashtable());
			Assert.AreEqual(ClassOutput, restored.RenderToString());

			// Values given as text, as on a command line, are converted to the property's type;
			// names match in any case and unknown ones are skipped.
			restored.RestorePropertiesFromHashtable(new Hashtable { { "count", "4" }, { "Public", "true" }, { "Day", "Sunday" }, { "Unknown", "x" } });
			// Name is still "Order" from the Hashtable restore above, and "true" turns Public back
			// on.
			StringAssert.StartsWith("public class Order // Sunday x4\r\n", restored.RenderToString());
		}

		[Test]
		public void RenderToFileKeepsAnExistingFileUnlessToldToOverwriteOrCancelled()
		{
			CodeTemplate template = CreateClassTemplate();
			string file = _folder.Write("Order.cs", "existing");
			var registered = new List<OutputFile>();
			template.OutputRegistered += (sender, e) => registered.Add(e.OutputFile);

			// With overwrite false, an existing file throws IOException and keeps its content.
			Assert.Throws<IOException>(() => template.RenderToFile(file, false));
			Assert.AreEqual("existing", File.ReadAllText(file));

			// Cancelling in PreOutputWritten keeps the file even with overwrite true, and no
			// OutputRegistered event follows.
			template.PreOutputWritten += (sender, e) => e.Cancel = true;
			template.RenderToFile(file, true);
			Assert.AreEqual("existing", File.ReadAllText(file));
			Assert.IsEmpty(registered);
		}
	}
}
