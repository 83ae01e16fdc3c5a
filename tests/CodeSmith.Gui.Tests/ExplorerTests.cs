/*
 * Drives the template explorer control inside a throwaway form, against a fresh folder that holds
 * two templates (one of them in a subfolder) and a text file. Private controls and handlers are
 * reached through Fixture.Get and Fixture.Invoke. Open writes those files and saves a
 * configuration that lists only that folder, expanded, in the folder view with the default global
 * exclusions, so every test starts from the same tree. Each test then calls Show itself. The
 * helpers find nodes by their text across the whole tree, click toolbar buttons, run context-menu
 * handlers on a selected node and apply label edits. Close disposes the form after each test.
 */
using System;
using System.IO;
using System.Linq;
using System.Windows.Forms;
using CodeSmith.Engine;
using NUnit.Framework;
using LicenseException = System.ComponentModel.LicenseException;

namespace CodeSmith.Gui.Tests
{
	/// <summary>
	/// The template explorer on a folder of its own: the views, new items, rename, delete,
	/// exclusions and the refresh on changes; opening a template and the explorer window are
	/// behind the licence check.
	/// </summary>
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public class ExplorerTests
	{
		/// <summary>
		/// Fresh for each test; it is the one configured template folder and the place of every
		/// file the tests write or expect.
		/// </summary>
		private string _folder;
		/// <summary>
		/// Null until Show runs and again after Close, so a test that never calls Show still tears
		/// down.
		/// </summary>
		private Form _host;
		private CodeTemplateExplorerControl _control;

		private TreeView Tree
		{
			// Read from the control's field by name on each access, so it gives whatever tree the
			// control holds at that moment.
			get { return (TreeView)Fixture.Get(_control, "CodeTemplateExplorerTreeView"); }
		}

		private TreeNode Root
		{
			// The first top-level node; with one template folder configured, it is that folder's
			// node.
			get { return Tree.Nodes[0]; }
		}

		[SetUp]
		public void Open()
		{
			_folder = Fixture.Folder("Templates");
			// A.cst targets Text and sub/B.cst targets C#, which gives the language view its two
			// groups; notes.txt is a plain file that is listed only because ShowAllFiles is set in
			// Show.
			Fixture.Write(_folder, "A.cst", "<%@ Template Language=\"C#\" TargetLanguage=\"Text\" Description=\"An A\" %>\r\nA");
			Fixture.Write(_folder, "sub/B.cst", "<%@ Template Language=\"C#\" TargetLanguage=\"C#\" %>\r\nB");
			Fixture.Write(_folder, "notes.txt", "notes");

			// The configuration is reloaded, emptied of template folders, given just the test
			// folder and saved before any control is built.
			Configuration configuration = Fixture.ReloadConfiguration();
			configuration.TemplateFolders.Clear();
			configuration.TemplateFolders.Add(new CodeTemplateFolderInfo(_folder, true) { Expanded = true });
			// The default exclusions are restored because ExcludedItemsStayOutOfTheTree adds .txt
			// to the global list and saves it.
			configuration.GlobalExclusionList = Configuration.GetDefaultConfiguration().GlobalExclusionList;
			configuration.ViewMode = ExplorerViewMode.Folder;
			configuration.Save();
		}

		private void Show(bool watch = false)
		{
			_host = new Form();
			// ShowAllFiles lists non-template files such as notes.txt; watching stays off unless a
			// test asks for it, so only ChangesOnDiskAreShown reacts to disk writes.
			_control = new CodeTemplateExplorerControl { Dock = DockStyle.Fill, ShowAllFiles = true, WatchForChanges = watch };
			_host.Controls.Add(_control);
			_host.Show();
			// Processes queued messages so that work started by showing the form runs before the
			// test reads the tree.
			Application.DoEvents();
		}

		[TearDown]
		public void Close()
		{
			if (_host != null)
				_host.Dispose();
			_host = null;
		}

		private static string[] Texts(TreeNode node)
		{
			return node.Nodes.Cast<TreeNode>().Select(n => n.Text).ToArray();
		}

		private TreeNode Node(string text)
		{
			// Searches every node depth-first and returns the first one with that text, or null;
			// if names repeat across folders, the first one met wins.
			return All(Tree.Nodes).FirstOrDefault(n => n.Text == text);
		}

		private static System.Collections.Generic.IEnumerable<TreeNode> All(TreeNodeCollection nodes)
		{
			foreach (TreeNode node in nodes)
			{
				yield return node;
				// Each node is yielded before its children, so the walk goes parent first, in tree
				// order.
				foreach (TreeNode child in All(node.Nodes))
					yield return child;
			}
		}

		private void Click(string button)
		{
			// Calls the toolbar's click handler directly with the named button, instead of
			// simulating a mouse click.
			Fixture.Invoke(_control, "CodeTemplateExplorerToolBar_ButtonClick", _control, new ToolBarButtonClickEventArgs((ToolBarButton)Fixture.Get(_control, button)));
		}

		private void Menu(string handler, TreeNode node)
		{
			// The handlers act on the selected node, so it is selected first; DoEvents then lets
			// any work they queue run.
			Tree.SelectedNode = node;
			Fixture.Invoke(_control, handler, _control, EventArgs.Empty);
			Application.DoEvents();
		}

		private NodeLabelEditEventArgs Rename(TreeNode node, string label)
		{
			// EndEdit(true) cancels any label edit still open on the node, such as the one a new
			// item starts, so only the label passed here is applied.
			node.EndEdit(true);
			Tree.SelectedNode = node;
			var args = new NodeLabelEditEventArgs(node, label);
			// The caller reads CancelEdit on the returned args to learn whether the handler
			// refused the rename.
			Fixture.Invoke(_control, "codeTemplateTreeView_AfterLabelEdit", Tree, args);
			return args;
		}

		[Test]
		public void FoldersAndTemplatesAreListedInTheFolderAndTheLanguageView()
		{
			Show();

			Assert.IsInstanceOf<CodeTemplateFolderTreeNode>(Root);
			Assert.AreEqual(Path.GetFileName(_folder), Root.Text);
			// Folders sort before files, so sub comes first; the equivalence check after it
			// ignores order.
			Assert.AreEqual("sub", Root.Nodes[0].Text, "folders first");
			Assert.That(Texts(Root), Is.EquivalentTo(new[] { "sub", "A.cst", "notes.txt" }));
			// B.cst is found inside sub, so that folder's children are loaded; templates and plain
			// files get different node types.
			Assert.IsInstanceOf<CodeTemplateInfoTreeNode>(Node("B.cst"));
			Assert.IsInstanceOf<FileInfoTreeNode>(Node("notes.txt"));

			// The language view groups templates under their TargetLanguage, A.cst under Text and
			// B.cst under C#, and lists no node for notes.txt.
			Click("toolBarButtonTargetLanguageView");

			Assert.That(Texts(Root), Is.EquivalentTo(new[] { "Text", "C#" }));
			Assert.That(Texts(Root.Nodes.Cast<TreeNode>().Single(n => n.Text == "C#")), Is.EqualTo(new[] { "B.cst" }));
			Assert.AreEqual(ExplorerViewMode.TargetLanguage, Fixture.ReloadConfiguration().ViewMode, "the view is saved");

			Click("toolBarButtonFolderView");
			Assert.AreEqual("sub", Root.Nodes[0].Text);
		}

		[Test]
		public void NewItemsAreCreatedRenamedAndDeleted()
		{
			Show();

			// A new template takes a numbered default name; the first one in this folder is New
			// File1.cst.
			Menu("contextMenuCodeTemplateFolderAddNewCodeTemplate_Click", Root);
			string created = Path.Combine(_folder, "New File1.cst");
			Assert.IsTrue(File.Exists(created));
			TreeNode template = Node("New File1.cst");
			Assert.IsInstanceOf<CodeTemplateInfoTreeNode>(template);

			// An accepted rename leaves CancelEdit false, moves the file on disk and updates the
			// node's CodeTemplateInfo in place.
			Assert.IsFalse(Rename(template, "Renamed.cst").CancelEdit);
			Assert.IsFalse(File.Exists(created));
			Assert.AreEqual(Path.Combine(_folder, "Renamed.cst"), ((CodeTemplateInfoTreeNode)template).CodeTemplateInfo.FullPath);

			// A template keeps its extension.
			Func<string> message = Fixture.Answer("OK");
			// The queued OK answers the message box, and message() afterwards reads the text that
			// box showed.
			Assert.IsTrue(Rename(template, "Renamed.txt").CancelEdit);
			StringAssert.Contains("non '.cst'", message());

			Menu("contextMenuCodeTemplateFolderAddNewFolder_Click", Root);
			// The new folder's node is selected with its edit open; cancelling that edit keeps the
			// default name.
			TreeNode folder = Tree.SelectedNode;
			folder.EndEdit(true);
			// GetDirectoryInfo is private to the folder node, hence Invoke; the directory must sit
			// directly under the test folder.
			var directory = (DirectoryInfo)Fixture.Invoke(folder, "GetDirectoryInfo");
			Assert.IsTrue(directory.Exists);
			Assert.AreEqual(_folder, directory.Parent.FullName);

			// This handler adds a .cs file, which is not a template, so it gets a plain file node.
			Menu("contextMenuCode_Click", folder);
			Assert.IsTrue(File.Exists(Path.Combine(directory.FullName, "New File1.cs")));
			Assert.IsInstanceOf<FileInfoTreeNode>(Tree.SelectedNode);
			Tree.SelectedNode.EndEdit(true);

			// Each delete asks for confirmation, which is answered Yes before the handler runs.
			Fixture.Answer("Yes");
			Menu("contextMenuDelete_Click", template);
			Assert.IsFalse(File.Exists(Path.Combine(_folder, "Renamed.cst")));
			Assert.IsNull(Node("Renamed.cst"));

			Fixture.Answer("Yes");
			Menu("contextMenuDelete_Click", folder);
			// Directory.Exists reads the disk, while the DirectoryInfo's Exists may keep the state
			// it read earlier.
			Assert.IsFalse(directory.Exists && Directory.Exists(directory.FullName));
		}

		[Test]
		public void TheNewTemplateSkeletonsAreFoundFromEachHostsFolderAndOpen()
		{
			Show();
			// Five levels above the test output directory; both program folders below are built
			// from there.
			string root = Path.GetFullPath(Path.Combine(TestContext.CurrentContext.TestDirectory, "..", "..", "..", "..", ".."));
			// The Explorer's build output and the package's host: the menu looks at ..\ and ..\..\..\..\ from there.
			foreach (string program in new[] { Path.Combine(root, "002_CodeSmith", "bin", "Release", "net48"), Path.Combine(root, "examples", "VisualStudioHost", "bin", "Release", "net48") })
			{
				foreach (var (file, language) in new[] { ("CSharpTemplate.cst", "C#"), ("VBTemplate.cst", "VB"), ("JScriptTemplate.cst", "JScript") })
				{
					// For each program folder, tries ..\Templates\SystemTemplates first and then
					// the same path four levels up, and takes the first file that exists.
					string skeleton = new[] { "..", Path.Combine("..", "..", "..", "..") }.Select(up => Path.GetFullPath(Path.Combine(program, up, "Templates", "SystemTemplates", file))).FirstOrDefault(File.Exists);
					Assert.IsNotNull(skeleton, program + ": " + file);

					// Creates a template in the test folder from the skeleton's text and selects
					// its node, with a label edit open.
					Fixture.Invoke(_control, "AddNewCodeTemplate", Root, _folder, StringUtil.GetFileContent(skeleton));
					var created = (CodeTemplateInfoTreeNode)Tree.SelectedNode;
					created.EndEdit(true);
					// Every skeleton must declare its own script language and must target Text.
					Assert.AreEqual(language, created.CodeTemplateInfo.Language);
					Assert.AreEqual("Text", created.CodeTemplateInfo.TargetLanguage);
				}
			}
		}

		[Test]
		public void ExcludedItemsStayOutOfTheTree()
		{
			Show();

			// One exclusion belongs to the folder and is keyed by full path; the other is global
			// and keyed by extension. RefreshFolders then rebuilds the tree with both applied.
			Menu("removeFromTemplatesFolderObjectMenuItem_Click", Node("A.cst"));
			Menu("removeFromAllFoldersFileMenuItem_Click", Node("notes.txt"));
			_control.RefreshFolders();

			Assert.That(Texts(Root), Is.EqualTo(new[] { "sub" }));
			Configuration configuration = Fixture.ReloadConfiguration();
			// The folder's list stores the path in lower case.
			CollectionAssert.Contains(((CodeTemplateFolderInfo)configuration.TemplateFolders[0]).ExclusionList, Path.Combine(_folder, "A.cst").ToLower());
			CollectionAssert.Contains(configuration.GlobalExclusionList, ".txt");
			Assert.IsTrue(File.Exists(Path.Combine(_folder, "A.cst")), "excluded, not deleted");
		}

		[Test]
		public void ChangesOnDiskAreShown()
		{
			Show(watch: true);

			Fixture.Write(_folder, "C.cst", "<%@ Template Language=\"C#\" %>\r\nC");
			// The watcher reacts after a delay, so the test waits on the condition instead of
			// checking at once.
			Assert.IsTrue(Fixture.WaitFor(() => Node("C.cst") != null), "a new template is listed");

			File.Move(Path.Combine(_folder, "A.cst"), Path.Combine(_folder, "A2.cst"));
			// A move within the folder must replace the node, not leave the old one beside a new
			// one.
			Assert.IsTrue(Fixture.WaitFor(() => Node("A2.cst") != null && Node("A.cst") == null), "a renamed one is renamed");

			File.Delete(Path.Combine(_folder, "sub", "B.cst"));
			Assert.IsTrue(Fixture.WaitFor(() => Node("B.cst") == null), "a deleted one goes");

			// A delete that fails leaves the watching on.
			TreeNode sub = Node("sub");
			// The folder is removed without the explorer's involvement, so deleting its node
			// throws; a file written afterwards must still appear.
			Directory.Delete(Path.Combine(_folder, "sub"), true);
			Fixture.Answer("Yes");
			Assert.Catch(() => Menu("contextMenuDelete_Click", sub));
			Fixture.Write(_folder, "D.cst", "<%@ Template Language=\"C#\" %>\r\nD");
			Assert.IsTrue(Fixture.WaitFor(() => Node("D.cst") != null), "a template written after it is listed");
		}

		[Test]
		public void TheExplorerAndOpeningATemplateAreBehindTheLicenceCheck()
		{
			Show();
			Tree.SelectedNode = Node("A.cst");

			// Both opening the selected template by double-click and constructing the explorer
			// window throw LicenseException, and no generator window is left open.
			Assert.Catch<LicenseException>(() => _control.CodeTemplateDoubleClick());
			Assert.Catch<LicenseException>(() => new CodeTemplateExplorer());
			Assert.IsFalse(Application.OpenForms.OfType<CodeTemplateGenerator>().Any());
		}
	}
}
