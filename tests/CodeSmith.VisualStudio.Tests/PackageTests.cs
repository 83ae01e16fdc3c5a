/*
 * Loads the package once into a VisualStudioHost.VisualStudio over a temporary project folder,
 * then exercises it through its menu command service, ProjectService and the command callbacks.
 * The static Folder and ProjectFile are shared by every test, and the sample and maps directories
 * of the process-wide Configuration.Instance point into that folder until teardown. Before each
 * test the project file is rewritten and reloaded with Orders.csp selected, so edits made by one
 * test never reach the next. Saved, Item and Command are the read-back paths: Saved writes the
 * host's project to disk, Item finds a ProjectItem through ServiceFactory.Application, and Command
 * resolves a registered OleMenuCommand.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using CodeSmith.Engine;
using CodeSmith.Gui;
using CodeSmith.VisualStudio.Package;
using CodeSmith.VisualStudio.Package.Commands;
using CodeSmith.VisualStudio.Package.Services;
using EnvDTE;
using Configuration = CodeSmith.Engine.Configuration;
using Microsoft.VisualStudio.Shell;
using NUnit.Framework;
using VisualStudioHost;

namespace CodeSmith.VisualStudio.Tests
{
	/// <summary>
	/// The package in the example's stand-in for Visual Studio, on a project folder made for each
	/// test: loaded once (commands registered, samples extracted), each command clicked as the menu
	/// does (each ends at the licence), and behind the licence the package's own steps: the
	/// project file's output options, generation on build, the generated outputs added to the
	/// project and the output dialog's save.
	/// </summary>
	[TestFixture]
	public class PackageTests
	{
		/// <summary>
		/// The GUID in "N" format (32 hex digits, no dashes) gives each run its own folder, so
		/// leftovers from another run never clash; the whole tree is deleted in RestoreTheSettings.
		/// </summary>
		private static readonly string Folder = Path.Combine(Path.GetTempPath(), "vspackage-" + Guid.NewGuid().ToString("N"));
		/// <summary>
		/// Rewritten with the same XML before every test by WriteProject.
		/// </summary>
		private static readonly string ProjectFile = Path.Combine(Folder, "Try.csproj");
		/// <summary>
		/// One host and one package serve the whole fixture; only the project inside the host is
		/// reloaded between tests.
		/// </summary>
		private VisualStudioHost.VisualStudio _visualStudio;
		private CodeSmithPackage _package;
		/// <summary>
		/// Values from Configuration.Instance before the fixture changed them, put back in
		/// teardown.
		/// </summary>
		private string _sampleDirectory, _mapsDirectory;

		[OneTimeSetUp]
		public void LoadThePackage()
		{
			// The folder must exist before WriteProject writes the project and its item files into
			// it.
			Directory.CreateDirectory(Folder);
			// The project file has to exist before the host is constructed on it.
			WriteProject();
			Configuration configuration = Configuration.Instance;
			// Configuration.Instance is a process-wide singleton, so its old values are kept here
			// to restore other fixtures' view of it.
			_sampleDirectory = configuration.CodeSmithSampleDirectory;
			_mapsDirectory = configuration.CodeSmithMapsDirectory;
			// Redirected before Load, so the samples and maps that loading extracts land in the
			// temporary folder, where the load test looks for them.
			configuration.CodeSmithSampleDirectory = Path.Combine(Folder, "Samples");
			configuration.CodeSmithMapsDirectory = Path.Combine(Folder, "Maps");

			// An active document is set so the commands see an open document when they are
			// clicked.
			_visualStudio = new VisualStudioHost.VisualStudio(ProjectFile) { ActiveDocument = Path.Combine(Folder, "Program.cs") };
			// Load registers the commands and extracts the samples; it runs once for all tests.
			_package = _visualStudio.Load();
		}

		[OneTimeTearDown]
		public void RestoreTheSettings()
		{
			Configuration.Instance.CodeSmithSampleDirectory = _sampleDirectory;
			Configuration.Instance.CodeSmithMapsDirectory = _mapsDirectory;
			// The recursive delete also removes the extracted Samples and Maps folders.
			Directory.Delete(Folder, true);
		}

		[SetUp]
		public void ResetTheProject()
		{
			// Restores the original XML, undoing metadata, imports and outputs added by the
			// previous test.
			WriteProject();
			// Reload makes the host's in-memory project match the rewritten file on disk.
			_visualStudio.Reload();
			// ProjectService's selected-item methods and the command checks all act on this file,
			// so every test starts on Orders.csp.
			_visualStudio.SelectedFile = Path.Combine(Folder, "Orders.csp");
		}

		private static void WriteProject()
		{
			// Old.cs sits under Program.cs through DependentUpon so the hidden-outputs test can
			// see it moved, and the System.Xml reference lets the generation test check that a
			// known reference is not added twice.
			File.WriteAllText(ProjectFile,
				"<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\r\n" +
				"  <ItemGroup>\r\n    <Compile Include=\"Program.cs\" />\r\n    <None Include=\"Orders.csp\" />\r\n    <None Include=\"Lines.csp\" />\r\n" +
				"    <Compile Include=\"Old.cs\">\r\n      <DependentUpon>Program.cs</DependentUpon>\r\n    </Compile>\r\n  </ItemGroup>\r\n" +
				"  <ItemGroup>\r\n    <Reference Include=\"System.Xml, Version=4.0.0.0\" />\r\n  </ItemGroup>\r\n</Project>\r\n");
			// Every item file gets an empty file on disk, as do the outputs Order.cs and
			// Order.Designer.cs; Missing.cs is not among them, which is what lets the generation
			// test see an output without a file left out.
			foreach (string file in new[] { "Program.cs", "Orders.csp", "Lines.csp", "Old.cs", "Order.cs", "Order.Designer.cs" })
				File.WriteAllText(Path.Combine(Folder, file), "");
		}

		private string Saved()
		{
			// The host's project is written to disk first, so the read below sees the latest
			// in-memory edits.
			_visualStudio.Save();
			// Folding CRLF into LF lets expected fragments be written with "\n" whatever line
			// endings the save uses.
			return File.ReadAllText(ProjectFile).Replace("\r\n", "\n");
		}

		private ProjectItem Item(string name)
		{
			// Looked up by full path in the solution that ServiceFactory exposes.
			return ServiceFactory.Application.Solution.FindProjectItem(Path.Combine(Folder, name));
		}

		private OleMenuCommand Command(int id)
		{
			// The package itself serves IMenuCommandService; each command is keyed by the
			// package's command-set GUID plus its numeric ID, and FindCommand gives null for an ID
			// that was never registered.
			var commands = (IMenuCommandService)((System.IServiceProvider)_package).GetService(typeof(IMenuCommandService));
			return (OleMenuCommand)commands.FindCommand(new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, id));
		}

		[Test]
		public void LoadingRegistersEachCommandOfTheTableAndExtractsTheSamples()
		{
			// Each entry pairs a button's CommandID with a caption that serves as the assertion
			// message.
			List<KeyValuePair<CommandID, string>> menu = VisualStudioHost.VisualStudio.Menu(_package);

			// IDs are sorted so the comparison ignores registration order; exactly these eleven
			// must be present.
			Assert.AreEqual(new[] { 256, 257, 258, 259, 260, 261, 262, 263, 264, 265, 272 }, menu.Select(b => b.Key.ID).OrderBy(id => id).ToArray());
			foreach (var button in menu)
				Assert.IsNotNull(Command(button.Key.ID), button.Value);
			Assert.IsTrue(Directory.Exists(Path.Combine(Folder, "Samples")));
			// The maps folder must not merely exist but contain at least one extracted file.
			Assert.IsNotEmpty(Directory.GetFiles(Path.Combine(Folder, "Maps")));
		}

		[Test]
		public void EveryCommandEndsAtTheLicence()
		{
			foreach (var button in VisualStudioHost.VisualStudio.Menu(_package))
			{
				// Output lines written so far, so only what this click adds is searched.
				int written = _visualStudio.Output.Count;

				// Click returns false when the command is not shown; it is shown here because
				// setup made Program.cs the active document and Orders.csp the selection.
				Assert.IsTrue(VisualStudioHost.VisualStudio.Click(_package, button.Key), button.Value + " is shown for a project file in an open document");

				// Every command must end with the licence refusal in the output window.
				StringAssert.Contains("No valid license", string.Join("\n", _visualStudio.Output.Skip(written)), button.Value);
			}
			// After all clicks the host still reports the project saved, so no command left an
			// edit behind before stopping at the licence.
			Assert.IsTrue(_visualStudio.Saved, "nothing changed the project");
		}

		[Test]
		public void IncludeAndHideOutputsAreTheProjectFilesMetadataAndTheMenusCheckMarks()
		{
			// With neither metadata value present, outputs are included and not hidden.
			Assert.IsTrue(ProjectService.ShouldIncludeOutputs());
			Assert.IsFalse(ProjectService.ShouldHideOutputs());

			// bool.ToString gives "False" and "True", which is how the values appear in the saved
			// XML.
			ProjectService.SetSelectedItemMetadata(ProjectService.IncludeOutputsMetadataName, false.ToString());
			ProjectService.SetSelectedItemMetadata(ProjectService.HideOutputsMetadataName, true.ToString());

			Assert.IsFalse(ProjectService.ShouldIncludeOutputs());
			Assert.IsTrue(ProjectService.ShouldHideOutputs());
			// These two commands carry the check marks that mirror the two metadata values.
			OleMenuCommand include = Command(262), hide = Command(263);
			// A zero OleStatus would mean the command is not supported; each status is read before
			// Checked is asserted.
			Assert.That(include.OleStatus, Is.Not.Zero);
			Assert.That(hide.OleStatus, Is.Not.Zero);
			Assert.IsFalse(include.Checked);
			Assert.IsTrue(hide.Checked);
			// Both values become child elements of the Orders.csp item, in the order they were
			// set.
			StringAssert.Contains("<None Include=\"Orders.csp\">\n      <IncludeOutputs>False</IncludeOutputs>\n      <HideOutputs>True</HideOutputs>", Saved());

			// A value that is no boolean counts as the default; another file has its own.
			ProjectService.SetSelectedItemMetadata(ProjectService.HideOutputsMetadataName, "yes");
			// "yes" does not parse as a boolean, so hiding falls back to its default, false.
			Assert.IsFalse(ProjectService.ShouldHideOutputs());
			_visualStudio.SelectedFile = Path.Combine(Folder, "Lines.csp");
			// Lines.csp has no metadata of its own, so it still reads the default despite
			// Orders.csp having IncludeOutputs False.
			Assert.IsTrue(ProjectService.ShouldIncludeOutputs());
		}

		[Test]
		public void GenerateOnBuildImportsTheTargetsWhileAProjectFileGenerates()
		{
			// The exact element text, counted and searched for in the project file below.
			string import = "<Import Project=\"" + ProjectService.CodeSmithSafeImport + "\" />";
			ProjectItem orders = Item("Orders.csp"), lines = Item("Lines.csp");

			foreach (ProjectItem item in new[] { orders, lines })
			{
				// The item type is changed through the property that ProjectService locates on the
				// item.
				ProjectService.GetItemTypeProperty(item.Properties).Value = "Generate";
				// The project is saved before the import check and the host reloaded after it, so
				// each pass sees what the previous one wrote to disk.
				item.ContainingProject.Save(item.ContainingProject.FileName);
				// Returns true on both passes, yet the count below shows the second pass added no
				// second import.
				Assert.IsTrue(ProjectService.AddCodeSmithImportIfNeeded(item));
				_visualStudio.Reload();
			}

			string xml = File.ReadAllText(ProjectFile);
			StringAssert.Contains("<Generate Include=\"Orders.csp\" />", xml);
			// Split pieces minus one gives the number of occurrences: one import splits the text
			// into 2 pieces, so 2 - 1 = 1.
			Assert.AreEqual(1, xml.Split(new[] { import }, StringSplitOptions.None).Length - 1, "one import");

			// The import stays while another project file generates.
			orders.Properties.Item("BuildAction").Value = 0;
			orders.ContainingProject.Save(orders.ContainingProject.FileName);
			// Lines.csp still generates, so the import stays and the call reports false.
			Assert.IsFalse(ProjectService.RemoveCodeSmithImportIfNeeded(orders));
			StringAssert.Contains(import, File.ReadAllText(ProjectFile));

			lines.Properties.Item("BuildAction").Value = 0;
			lines.ContainingProject.Save(lines.ContainingProject.FileName);
			// With the last generating item gone the import is removed and the call reports true.
			Assert.IsTrue(ProjectService.RemoveCodeSmithImportIfNeeded(lines));
			xml = File.ReadAllText(ProjectFile);
			// No Import element of any kind is left behind.
			StringAssert.DoesNotContain("<Import", xml);
			StringAssert.Contains("<None Include=\"Lines.csp\" />", xml);
		}

		private GenerateOutputsCommand Generated(bool hideOutputs, params OutputFile[] outputs)
		{
			// Built directly rather than through the package, so its private options can be set
			// before the callback runs.
			var command = new GenerateOutputsCommand(new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 261));
			// Set through reflection so the completion callback sees include-outputs on and the
			// hide flag the test asks for.
			typeof(GenerateOutputsCommand).GetField("_includeOutput", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, true);
			typeof(GenerateOutputsCommand).GetField("_hideOutput", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(command, hideOutputs);
			// A library path whose file never exists, and a lowercase name for a reference the
			// project already holds as System.Xml.
			var references = new List<string> { Path.Combine(Folder, "lib", "Orders.Data.dll"), "system.xml" };
			// Runs the generation-complete callback as a successful generation of Orders.csp, with
			// a null sender.
			command.Callback.GenerateCompleteCallback(null, new GeneratorCompleteEventArgs(true, outputs, references, Path.Combine(Folder, "Orders.csp")));
			return command;
		}

		[Test]
		public void GeneratedOutputsAreAddedUnderTheirParentsWithTheirMetadataAndReferences()
		{
			var order = new OutputFile(Path.Combine(Folder, "Order.cs"));
			var designer = new OutputFile(Path.Combine(Folder, "Order.Designer.cs")) { DependentUpon = order };
			// Custom metadata on an output is expected to be written as a child element of its
			// item.
			designer.Metadata["SubType"] = "Code";
			// No file is written for this path, unlike Order.cs and Order.Designer.cs.
			var missing = new OutputFile(Path.Combine(Folder, "Missing.cs"));

			Generated(false, order, designer, missing);

			string xml = Saved();
			// Included with its path relative to the project folder and no metadata.
			StringAssert.Contains("<Compile Include=\"Order.cs\" />", xml);
			// DependentUpon comes from the parent OutputFile and is written before the custom
			// SubType.
			StringAssert.Contains("<Compile Include=\"Order.Designer.cs\">\n      <DependentUpon>Order.cs</DependentUpon>\n      <SubType>Code</SubType>", xml);
			StringAssert.DoesNotContain("Missing.cs", xml);
			// The reference's Include is the assembly name without ".dll", and its HintPath keeps
			// the full path given.
			StringAssert.Contains("<Reference Include=\"Orders.Data\">\n      <HintPath>" + Path.Combine(Folder, "lib", "Orders.Data.dll") + "</HintPath>", xml);
			// "System.Xml" still occurs once, in the reference the project started with.
			Assert.AreEqual(1, xml.Split(new[] { "System.Xml" }, StringSplitOptions.None).Length - 1, "a reference the project has is not added again");
		}

		[Test]
		public void HiddenOutputsAreNestedUnderTheProjectFile()
		{
			// With hiding on, both outputs are nested under the project file; Old.cs starts nested
			// under Program.cs.
			Generated(true, new OutputFile(Path.Combine(Folder, "Order.cs")), new OutputFile(Path.Combine(Folder, "Old.cs")));

			string xml = Saved();
			StringAssert.Contains("<Compile Include=\"Order.cs\">\n      <DependentUpon>Orders.csp</DependentUpon>", xml);
			StringAssert.Contains("<Compile Include=\"Old.cs\">\n      <DependentUpon>Orders.csp</DependentUpon>", xml);
			// Old.cs occurs only once, so its existing item was re-parented rather than added
			// again.
			Assert.AreEqual(1, xml.Split(new[] { "Old.cs" }, StringSplitOptions.None).Length - 1, "an output nested elsewhere is moved");
		}

		[Test]
		public void AnOutputDialogSavesTheProjectFileWhenItMayBeEdited()
		{
			var command = new AddOutputCommand(new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 260));
			// The command builds its callbacks itself; they are reached through the private field.
			var callbacks = (ManageOutputsCallbacks)typeof(AddOutputCommand).GetField("_manageOutputsCallbacks", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(command);
			// The pre-save arguments name Orders.csp, a plain file in the temporary folder.
			var save = new PreSaveEventArgs(Path.Combine(Folder, "Orders.csp"));

			callbacks.PreProjectSaveCallback(null, save);

			// Cancel staying false means the callback let the save go ahead.
			Assert.IsFalse(save.Cancel);
		}
	}
}
