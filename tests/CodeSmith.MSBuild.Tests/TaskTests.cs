/*
 * Tests the MSBuild task and ProjectUtility. CreateTask builds the task with
 * FormatterServices.GetUninitializedObject and sets by reflection the three lists its constructor
 * would have set. Each test works in a new temporary folder with a Gen subfolder and writes its
 * project files there; TearDown unloads every project from the global collection, then deletes the
 * folder. The tests cover parsing Property strings, which build files may be updated, how
 * generated outputs and references are added to a loaded project, and that Execute logs one error
 * per project file and changes nothing.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using Microsoft.Build.Evaluation;
using Microsoft.Build.Framework;
using Microsoft.Build.Utilities;
using NUnit.Framework;
using Task = CodeSmith.MSBuild.CodeSmith;

namespace CodeSmith.MSBuild.Tests
{
	/// <summary>
	/// The MSBuild task's own steps behind its licence check: the task is created uninitialized
	/// (its constructor ends at the licence) and runs against project files made in a temporary
	/// folder.
	/// </summary>
	[TestFixture]
	public class TaskTests
	{
		private string _dir;

		[OneTimeSetUp]
		public void TellMSBuildItsHost()
		{
			// MSBuild's .NET Framework build looks for the program that hosts it; the tests are it.
			Environment.SetEnvironmentVariable("MSBUILD_EXE_PATH", typeof(TaskTests).Assembly.Location);
		}

		[SetUp]
		public void CreateFolder()
		{
			_dir = Path.Combine(Path.GetTempPath(), "msbuildtask-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Path.Combine(_dir, "Gen"));
		}

		[TearDown]
		public void DeleteFolder()
		{
			// Projects loaded here stay in MSBuild's global collection, so they are unloaded
			// before their folder is deleted.
			ProjectCollection.GlobalProjectCollection.UnloadAllProjects();
			Directory.Delete(_dir, true);
		}

		private string Write(string name, string text)
		{
			string path = Path.Combine(_dir, name);
			File.WriteAllText(path, text);
			return path;
		}

		private string ProjectFile(string name = "App.csproj", string items = "")
		{
			// An empty project in the MSBuild 2003 namespace, with one ItemGroup holding the given
			// items.
			return Write(name, "<Project xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\"><ItemGroup>" + items + "</ItemGroup></Project>");
		}

		private static Task CreateTask(string buildFile = null)
		{
			// No constructor runs, so every field has its default value; the three lists are set
			// because the task adds to them and exposes them as outputs.
			var task = (Task)FormatterServices.GetUninitializedObject(typeof(Task));
			foreach (string field in new[] { "_outputFiles", "_compileFiles", "_references" })
				typeof(Task).GetField(field, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, new List<TaskItem>());
			if (buildFile != null)
				task.BuildFile = new TaskItem(buildFile);
			return task;
		}

		[Test]
		public void PropertyStringsParseToNamesAndValues()
		{
			Task task = CreateTask();
			// Entries split on ';' outside quotes; quotes are stripped and a doubled quote inside
			// them becomes one, while a trailing ';' and the empty third string add nothing,
			// giving four names. For d=e=f the test expects ef.
			task.Property = new[] { "a=1;b=\"x;y\"", "c=\"say \"\"hi\"\"\";d=e=f;", "" };

			Hashtable properties = task.Properties;

			Assert.AreEqual(4, properties.Count);
			Assert.AreEqual("1", properties["a"]);
			Assert.AreEqual("x;y", properties["b"]);
			Assert.AreEqual("say \"hi\"", properties["c"]);
			Assert.AreEqual("ef", properties["d"]);

			Task repeated = CreateTask();
			repeated.Property = new[] { "a=1", "a=2" };
			// A name given twice makes reading Properties throw ArgumentException.
			Assert.Throws<ArgumentException>(() => { var unused = repeated.Properties; });
		}

		[Test]
		public void OnlyAnExistingCSharpOrVisualBasicBuildFileIsUpdated()
		{
			MethodInfo canUpdate = typeof(Task).GetMethod("CanUpdateProject", BindingFlags.NonPublic | BindingFlags.Instance);
			// Each check runs CanUpdateProject on a fresh task whose BuildFile is the given path.
			Func<string, bool> check = path => (bool)canUpdate.Invoke(CreateTask(path), null);

			Assert.IsTrue(check(ProjectFile()));
			// The extension is matched regardless of case: .VBPROJ passes, while a .proj file, a
			// path that does not exist and a task with no BuildFile all fail.
			Assert.IsTrue(check(ProjectFile("Lib.VBPROJ")));
			Assert.IsFalse(check(ProjectFile("Build.proj")));
			Assert.IsFalse(check(Path.Combine(_dir, "Missing.csproj")));
			Assert.IsFalse((bool)canUpdate.Invoke(CreateTask(), null));
		}

		[Test]
		public void OutputsAreAddedRelativeToTheProjectByTypeAndNestedUnderAParentBeside()
		{
			// The project already holds Gen/Old.cs nested under Orders.csp.
			Project project = ProjectUtility.GetLoadedProject(ProjectFile(items: "<None Include=\"Gen/Old.cs\"><DependentUpon>Orders.csp</DependentUpon></None>"));
			string gen = Path.Combine(_dir, "Gen");

			// Given parent and output, the item type follows the output's extension: .cs gives
			// Compile, .edmx EntityDeploy, .xaml Page, anything else None.
			ProjectItem compile = ProjectUtility.AddItemToProject(project, Path.Combine(gen, "Orders.csp"), Path.Combine(gen, "Order.cs"));
			ProjectItem entity = ProjectUtility.AddItemToProject(project, Path.Combine(_dir, "Orders.csp"), Path.Combine(gen, "Model.edmx"));
			ProjectItem page = ProjectUtility.AddItemToProject(project, Path.Combine(gen, "View.xaml"));
			ProjectItem none = ProjectUtility.AddItemToProject(project, Path.Combine(_dir, "readme.txt"));

			Assert.AreEqual(new[] { "Compile", "EntityDeploy", "Page", "None" }, new[] { compile, entity, page, none }.Select(i => i.ItemType).ToArray());
			// Includes are relative to the project's folder; DependentUpon holds only the parent's
			// file name and is set only when the parent sits in the output's folder, which is why
			// entity has none.
			Assert.AreEqual(Path.Combine("Gen", "Order.cs"), compile.EvaluatedInclude);
			Assert.AreEqual("Orders.csp", compile.GetMetadataValue("DependentUpon"));
			Assert.IsFalse(entity.HasMetadata("DependentUpon"), "the parent is in another folder");
			Assert.AreEqual("readme.txt", none.EvaluatedInclude);

			// An item already in the project is not added again; without a parent it is no longer nested.
			Assert.IsNull(ProjectUtility.AddItemToProject(project, Path.Combine(gen, "Old.cs")));
			// So is one outside the project's folder, whose include has parent-folder steps.
			string shared = Path.GetFullPath(Path.Combine(_dir, "..", "Shared.cs"));
			Assert.IsNotNull(ProjectUtility.AddItemToProject(project, shared));
			Assert.IsNull(ProjectUtility.AddItemToProject(project, shared));
			project.Save();
			string xml = File.ReadAllText(project.FullPath);
			// Splitting on a text and subtracting one counts its occurrences: Old.cs appears once,
			// and one DependentUpon is left, Order.cs's, after Old.cs lost its own.
			Assert.AreEqual(1, xml.Split(new[] { "Old.cs" }, StringSplitOptions.None).Length - 1);
			Assert.AreEqual(1, xml.Split(new[] { "<DependentUpon>" }, StringSplitOptions.None).Length - 1);
		}

		[Test]
		public void AReferenceByPathGetsAHintPathAndStaysUncopied()
		{
			Project project = ProjectUtility.GetLoadedProject(ProjectFile(items: "<Reference Include=\"System.Xml, Version=4.0.0.0\" />"));
			string library = Path.Combine(_dir, "lib", "Orders.Data.dll");

			// For a path, the include is the file name without .dll, HintPath keeps the full path,
			// and Private is False so the assembly is not copied.
			ProjectItem reference = ProjectUtility.AddReference(project, library);

			Assert.AreEqual("Orders.Data", reference.EvaluatedInclude);
			Assert.AreEqual(library, reference.GetMetadataValue("HintPath"));
			Assert.AreEqual("False", reference.GetMetadataValue("Private"));
			// Duplicates are judged by assembly name, ignoring case and any version in the
			// existing include, so both calls return null.
			Assert.IsNull(ProjectUtility.AddReference(project, Path.Combine(_dir, "other", "Orders.Data.dll")), "the same assembly name");
			Assert.IsNull(ProjectUtility.AddReference(project, "system.xml"), "a reference with its version");
			// A bare name gets no HintPath, and an empty string throws ArgumentException.
			ProjectItem byName = ProjectUtility.AddReference(project, "System.Data");
			Assert.IsFalse(byName.HasMetadata("HintPath"));
			Assert.Throws<ArgumentException>(() => ProjectUtility.AddReference(project, ""));
		}

		[Test]
		public void EachProjectFileEndsAtTheGeneratorsLicenceAndNothingIsAdded()
		{
			string buildFile = ProjectFile(items: "<Generate Include=\"Orders.csp\" />");
			string before = File.ReadAllText(buildFile);
			Task task = CreateTask(buildFile);
			var engine = new RecordingBuildEngine();
			task.BuildEngine = engine;
			// Since no constructor ran, the base class's Log is null; its backing field is set by
			// reflection to a TaskLoggingHelper for this task, so logged errors reach
			// RecordingBuildEngine.
			typeof(Microsoft.Build.Utilities.Task).GetField("<Log>k__BackingField", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(task, new TaskLoggingHelper(task));
			task.ProjectFiles = new ITaskItem[] { new TaskItem(Write("Orders.csp", "<codeSmith />")), new TaskItem(Write("Lines.csp", "<codeSmith />")) };

			// Execute returns false once any project file has failed.
			Assert.IsFalse(task.Execute());

			// The generator's constructor refuses in the generation domain; the task logs the
			// error of that call for each file and goes on with the next.
			Assert.AreEqual(2, engine.Errors.Count, "the second file runs after the first fails");
			Assert.IsEmpty(task.OutputFiles);
			Assert.IsEmpty(task.CompileFiles);
			Assert.IsEmpty(task.References);
			// The build file is compared with its line breaks removed, since saving may rewrite
			// them; unchanged content means no item was added.
			Assert.AreEqual(before, File.ReadAllText(buildFile).Replace("\r\n", "\n").Replace("\n", ""));
		}

		/// <summary>
		/// A minimal IBuildEngine that keeps only error messages; every other event is dropped, and
		/// nested builds always report failure.
		/// </summary>
		private class RecordingBuildEngine : IBuildEngine
		{
			public readonly List<string> Errors = new List<string>();
			public void LogErrorEvent(BuildErrorEventArgs e) => Errors.Add(e.Message);
			public void LogWarningEvent(BuildWarningEventArgs e) { }
			public void LogMessageEvent(BuildMessageEventArgs e) { }
			public void LogCustomEvent(CustomBuildEventArgs e) { }
			public bool BuildProjectFile(string projectFileName, string[] targetNames, IDictionary globalProperties, IDictionary targetOutputs) => false;
			public bool ContinueOnError => false;
			public int LineNumberOfTaskNode => 0;
			public int ColumnNumberOfTaskNode => 0;
			public string ProjectFileOfTaskNode => "";
		}
	}
}
