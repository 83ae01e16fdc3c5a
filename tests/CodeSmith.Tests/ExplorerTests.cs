/*
 * Each test gets a temporary folder holding a one-line template Hello.cst and a project
 * Outputs.csp with one output named Greeting, and points Engine.Configuration's private static
 * user folder at a subfolder; TearDown restores the saved value. Run reaches jobs by name and
 * unwraps what reflection throws, WhenShown is armed before a job runs so it acts on the form the
 * job shows, and Get reads a form's private controls.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Windows.Forms;
using CodeSmith.Engine;
using CodeSmith.Engine.Schema;
using CodeSmith.Gui;
using NUnit.Framework;

namespace CodeSmith.Tests
{
	/// <summary>
	/// CodeSmith.exe's jobs as EntryPoint.Go dispatches them: /uninstall before the licence check,
	/// every other job behind it, so the tests call the job that Go would run, with the arguments
	/// parsed as Go parses them. The user's configuration folder is one of the test's own.
	/// </summary>
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public class ExplorerTests
	{
		/// <summary>
		/// A static field, so its value is shared across the process; it is saved and restored
		/// around every test.
		/// </summary>
		private static readonly FieldInfo UserFolder = typeof(Engine.Configuration).GetField("_userConfigurationDirectory", BindingFlags.NonPublic | BindingFlags.Static);
		private string _saved;
		private string _folder;

		[SetUp]
		public void CreateFolder()
		{
			_folder = Path.Combine(Path.GetTempPath(), "Explorer-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(_folder, "user"));
			_saved = (string)UserFolder.GetValue(null);
			UserFolder.SetValue(null, Path.Combine(_folder, "user"));
			Write("Hello.cst", "<%@ Template Language=\"C#\" TargetLanguage=\"Text\" %>\r\nHello!");
			Write("Outputs.csp", "<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<codeSmith xmlns=\"http://www.codesmithtools.com/schema/csp.xsd\"><propertySets>" +
				"<propertySet name=\"Greeting\" output=\"Greeting.txt\" template=\"Hello.cst\" /></propertySets></codeSmith>");
		}

		[TearDown]
		public void DeleteFolder()
		{
			UserFolder.SetValue(null, _saved);
			Directory.Delete(_folder, true);
		}

		private string Write(string name, string text)
		{
			string path = Path.Combine(_folder, name);
			File.WriteAllText(path, text);
			return path;
		}

		private static CodeSmithArguments Arguments(params string[] args)
		{
			var arguments = new CodeSmithArguments();
			// Parsed into CodeSmithArguments as Go parses them; a failed parse fails the test at
			// once.
			Assert.IsTrue(CodeSmith.Core.CommandLine.Parser.ParseArguments(args, arguments));
			return arguments;
		}

		/// <summary>Runs a method of EntryPoint; gives what it throws.</summary>
		private static Exception Run(string method, params object[] args)
		{
			MethodInfo run = typeof(EntryPoint).GetMethod(method, BindingFlags.NonPublic | BindingFlags.Instance | BindingFlags.Static);
			try
			{
				// Static methods are invoked with no instance; instance methods get a new
				// EntryPoint each time.
				run.Invoke(run.IsStatic ? null : new EntryPoint(), args);
				return null;
			}
			catch (TargetInvocationException ex)
			{
				// Invoke wraps what the method throws in TargetInvocationException; returning the
				// inner one lets tests assert on LicenseException directly, and null means the
				// method returned normally.
				return ex.InnerException;
			}
		}

		/// <summary>Runs the action on the form of that type once it is shown, then closes it.</summary>
		private static void WhenShown<T>(Action<T> action) where T : Form
		{
			// A Windows Forms timer, so its ticks run on this thread whenever messages are pumped,
			// every 200 ms until a visible form of T appears.
			var timer = new Timer { Interval = 200 };
			timer.Tick += (sender, e) =>
			{
				T form = Application.OpenForms.OfType<T>().FirstOrDefault(f => f.Visible);
				if (form == null)
					return;

				// Disposed before the action so it fires only once; the form is closed afterwards
				// unless the action has already disposed it.
				timer.Dispose();
				action(form);
				if (!form.IsDisposed)
					form.Close();
			};
			timer.Start();
		}

		private static T Get<T>(Form form, string field)
		{
			// Reads a private instance field declared by the form's own type, such as a named
			// control.
			return (T)form.GetType().GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(form);
		}

		[Test]
		public void UninstallAsksBeforeTheLicenceCheckEveryOtherJobIsBehindIt()
		{
			bool asked = false;
			WhenShown<UninstallDialog>(dialog => asked = true);
			// The cast to object passes the string array as Go's single argument, rather than
			// spreading it over the params array.
			Assert.IsNull(Run("Go", (object)new[] { "/uninstall" }));
			Assert.IsTrue(asked);

			// No arguments, a template, /e, /m, a map file, /a and a bare project all stop at
			// LicenseException; the message names the arguments of a case that fails.
			foreach (string[] args in new[] { new string[0], new[] { "Hello.cst" }, new[] { "Hello.cst", "/e" }, new[] { "Outputs.csp", "/m" }, new[] { "Types.csmap" }, new[] { "Outputs.csp", "/a" }, new[] { "Outputs.csp" } })
				Assert.IsInstanceOf<LicenseException>(Run("Go", (object)args), string.Join(" ", args));

			// Behind it, the project's generation meets the check again.
			Assert.IsInstanceOf<LicenseException>(Run("RunProjectGenerator", Arguments(Path.Combine(_folder, "Outputs.csp"))));
		}

		[Test]
		public void ManageOutputsOpensOnTheProjectOrOnTheTemplatesProject()
		{
			// The copy named after the template is what /m on Hello.cst opens, so both runs list
			// the one Greeting output.
			File.Copy(Path.Combine(_folder, "Outputs.csp"), Path.Combine(_folder, "Hello.cst.csp"));
			foreach (string[] args in new[] { new[] { "Outputs.csp", "/e" }, new[] { "Hello.cst", "/m" } })
			{
				string title = null, outputs = null;
				WhenShown<ManageOutputs>(form =>
				{
					title = form.Text;
					outputs = string.Join(",", Get<ListView>(form, "listViewOutputs").Items.Cast<ListViewItem>().Select(i => i.Text));
				});
				Assert.IsNull(Run("RunManageOutputs", Arguments(Path.Combine(_folder, args[0]), args[1])));
				StringAssert.Contains(args[0] == "Outputs.csp" ? "Outputs.csp" : "Hello.cst.csp", title);
				Assert.AreEqual("Greeting", outputs);
			}
		}

		[Test]
		public void AddOutputSavesTheChosenOutputIntoTheProject()
		{
			WhenShown<AddOutput>(form =>
			{
				Get<TextBox>(form, "textBoxName").Text = "Again";
				Get<TextBox>(form, "textBoxTemplate").Text = "Hello.cst";
				Get<TextBox>(form, "textBoxOutput").Text = "Again.txt";
				Get<Button>(form, "buttonOk").PerformClick();
			});

			// OK saves the new output after Greeting, keeping the existing order.
			Assert.IsNull(Run("RunAddOutput", Arguments(Path.Combine(_folder, "Outputs.csp"), "/a")));

			CodeSmithProject project = CodeSmithProject.LoadFile(Path.Combine(_folder, "Outputs.csp"));
			Assert.AreEqual(new[] { "Greeting", "Again" }, project.PropertySets.Cast<PropertySet>().Select(p => p.Name).ToArray());
			Assert.AreEqual("Again.txt", project.PropertySets[1].Output);

			// Cancelled, nothing is saved.
			string before = File.ReadAllText(Path.Combine(_folder, "Outputs.csp"));
			// Cancel must leave the file exactly as it was.
			WhenShown<AddOutput>(form => Get<Button>(form, "buttonCancel").PerformClick());
			Assert.IsNull(Run("RunAddOutput", Arguments(Path.Combine(_folder, "Outputs.csp"), "/a")));
			Assert.AreEqual(before, File.ReadAllText(Path.Combine(_folder, "Outputs.csp")));
		}

		[Test]
		public void AMapFileOpensTheMapEditor()
		{
			// A one-entry map, so the editor's first grid cell should show its key A.
			string map = Write("Types.csmap", "<codeSmith xmlns=\"http://schemas.example/schema/csmap.xsd\"><map description=\"Types\"><item><key>A</key><value>1</value></item></map></codeSmith>");
			object key = null;
			WhenShown<MapEdit>(form => key = Get<DataGridView>(form, "gridItems").Rows[0].Cells[0].Value);

			Assert.IsNull(Run("RunMapEdit", Arguments(map)));

			Assert.AreEqual("A", key);
		}

		/// <summary>
		/// x.cst /e: RunTemplateEdit shows its errors in WPF's message box, which Mono can't load,
		/// so its work, Gui.Wpf's OpenEditApplication, is called as RunTemplateEdit calls it.
		/// </summary>
		[Test]
		public void EditStartsTheConfiguredEditorOnTheTemplate()
		{
			string opened = Path.Combine(_folder, "opened.txt");
			// The editor is a shell script that writes its first argument to opened.txt; chmod
			// makes it executable.
			string editor = Write("editor.sh", "#!/bin/sh\necho \"$1\" > '" + opened + "'\n");
			System.Diagnostics.Process.Start("chmod", "+x '" + editor + "'").WaitForExit();
			Gui.Configuration settings = Gui.Configuration.GetConfiguration();
			// With no editor configured, OpenEditApplication throws InvalidOperationException.
			settings.EditApplication = string.Empty;
			Assert.Throws<InvalidOperationException>(() => Gui.Wpf.Configuration.Instance.OpenEditApplication("Hello.cst"));

			settings.EditApplication = editor;
			// The path comes from parsing Hello.cst /e as Go would, so the parsed File is what
			// reaches the editor.
			Gui.Wpf.Configuration.Instance.OpenEditApplication(Arguments(Path.Combine(_folder, "Hello.cst"), "/e").File);

			// The editor runs as its own process, so the file is polled for up to 100 × 100 ms =
			// 10 s; echo ends the line with a newline.
			for (int i = 0; i < 100 && !File.Exists(opened); i++)
				System.Threading.Thread.Sleep(100);
			Assert.AreEqual(Path.Combine(_folder, "Hello.cst") + "\n", File.ReadAllText(opened));
		}
	}
}
