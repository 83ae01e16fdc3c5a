// Stand-in for Visual Studio, the host that loads the package: the services the package asks its
// site for (output window, status bar, selection, solution, query-edit, the DTE) and the
// automation model of one open C# project, kept in its project file (items with their type and
// metadata, nesting by DependentUpon, references), with one selected item and one active document.
// Visual Studio's menus are the command table the package names (ProvideMenuResource): a click
// asks the command's status, then executes it, as the menu does.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel.Design;
using System.IO;
using System.Linq;
using System.Resources;
using System.Runtime.InteropServices;
using System.Xml.Linq;
using CodeSmith.Engine.Utility;
using CodeSmith.VisualStudio.Package;
using EnvDTE;
using Microsoft.VisualStudio;
using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

namespace VisualStudioHost
{
	public sealed class VisualStudio : Microsoft.VisualStudio.OLE.Interop.IServiceProvider
	{
		/// <summary>
		/// Every lookup in the project file prefixes names with this namespace; elements without it
		/// are not found.
		/// </summary>
		private static readonly XNamespace Ns = "http://schemas.microsoft.com/developer/msbuild/2003";
		/// <summary>
		/// Returned for an unknown service, a missing output pane or missing item metadata.
		/// </summary>
		private const int E_FAIL = unchecked((int)0x80004005);
		private readonly Dictionary<Guid, object> _services = new Dictionary<Guid, object>();
		/// <summary>
		/// One automation object per full path, ignoring case, so repeated lookups of a file return
		/// the same ProjectItem.
		/// </summary>
		private readonly Dictionary<string, Automation> _items = new Dictionary<string, Automation>(StringComparer.OrdinalIgnoreCase);
		/// <summary>
		/// The position of a path in this list is its item id; entries are only ever added, so an
		/// id stays the same for the whole session.
		/// </summary>
		private readonly List<string> _itemIds = new List<string>();
		private readonly Automation _project = new Automation(typeof(Project));
		private readonly object _hierarchy;
		/// <summary>
		/// Holds every edit until Save; Reload replaces it.
		/// </summary>
		private XDocument _document;

		/// <summary>What the package wrote to its output window pane, line by line.</summary>
		public readonly List<string> Output = new List<string>();

		public string ProjectFile { get; private set; }

		/// <summary>The file selected in Solution Explorer (one of the project's items), or null.</summary>
		public string SelectedFile { get; set; }

		/// <summary>The text document open in the editor, or null.</summary>
		public string ActiveDocument { get; set; }

		public bool Saved { get; private set; }

		public VisualStudio(string projectFile)
		{
			// Stored as a full path so item paths can be built and compared against it.
			ProjectFile = Path.GetFullPath(projectFile);
			// Must run before anything else, because every lambda below reads _document.
			Reload();

			var solution = new Automation(typeof(Solution), typeof(_Solution));
			// Files not listed in the project give null instead of an item.
			solution["FindProjectItem"] = a => Element((string)a[0]) == null ? null : Item((string)a[0]);
			solution["get_Projects"] = a => new[] { Project };
			var selectedItem = new Automation(typeof(SelectedItem));
			selectedItem["get_ProjectItem"] = a => SelectedFile == null ? null : Item(SelectedFile);
			var selectedItems = new Automation(typeof(SelectedItems));
			// The count is 0 or 1, and Item ignores its index, always returning the one selected
			// item.
			selectedItems["get_Count"] = a => SelectedFile == null ? 0 : 1;
			selectedItems["Item"] = a => selectedItem.As<SelectedItem>();
			var selection = new Automation(typeof(TextSelection));
			var document = new Automation(typeof(Document));
			document["get_FullName"] = a => ActiveDocument;
			document["get_Kind"] = a => "{8E7B96A8-E33D-11D0-A6D5-00C04FB67F6A}";
			// The open document always reports that it is saved.
			document["get_Saved"] = a => true;
			document["get_Selection"] = a => selection.As<TextSelection>();
			var dte = new Automation(typeof(DTE), typeof(_DTE));
			dte["get_Solution"] = a => solution.As<Solution>();
			dte["get_SelectedItems"] = a => selectedItems.As<SelectedItems>();
			dte["get_ActiveDocument"] = a => ActiveDocument == null ? null : document.As<Document>();
			dte["get_Documents"] = a => ActiveDocument == null ? new Document[0] : new[] { document.As<Document>() };
			// Each service is stored under the GUID that QueryService receives; the DTE is
			// registered under its own interface GUID.
			_services[typeof(DTE).GUID] = dte.As<DTE>();

			var vsProject = new Automation(PackageType("VSLangProj.VSProject"));
			vsProject["get_References"] = a => References();
			// Refresh rereads the file and drops unsaved edits. Cached items keep working because
			// they look up their element again on every call.
			vsProject["Refresh"] = a => { Reload(); return null; };
			_project["get_Name"] = a => Path.GetFileNameWithoutExtension(ProjectFile);
			_project["get_UniqueName"] = a => Path.GetFileName(ProjectFile);
			_project["get_FullName"] = a => ProjectFile;
			_project["get_FileName"] = a => ProjectFile;
			_project["get_Kind"] = a => "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}";
			_project["get_Saved"] = a => Saved;
			_project["Save"] = a => { Save(); return null; };
			_project["get_Object"] = a => vsProject.As<object>();
			// A null parent means the project's top-level items.
			_project["get_ProjectItems"] = a => Items(null);

			// The project's hierarchy: an item id is the index of its file in _itemIds; its build
			// properties are the item's metadata.
			var hierarchy = new Automation(typeof(IVsHierarchy), typeof(IVsBuildPropertyStorage));
			// a[0] is the item id, used as an index into _itemIds; a[1] is the metadata name and
			// a[2] the out value. An id of 2 reads metadata of the third file registered, and a
			// missing element returns E_FAIL.
			hierarchy["GetItemAttribute"] = a => { a[2] = Metadata(_itemIds[(int)(uint)a[0]], (string)a[1]); return a[2] == null ? E_FAIL : 0; };
			// Writes through SetMetadata, which marks the project unsaved.
			hierarchy["SetItemAttribute"] = a => { SetMetadata(_itemIds[(int)(uint)a[0]], (string)a[1], (string)a[2]); return 0; };
			_hierarchy = hierarchy.As<IVsHierarchy>();
			var monitorSelection = new Automation(typeof(IVsMonitorSelection));
			monitorSelection["GetCurrentSelection"] = a =>
			{
				// With nothing selected, both the hierarchy pointer and the item id show that
				// nothing is selected; otherwise the hierarchy is handed out as IUnknown with the
				// selected file's id.
				a[0] = SelectedFile == null ? IntPtr.Zero : Marshal.GetIUnknownForObject(_hierarchy);
				a[1] = SelectedFile == null ? 0xffffffff : ItemId(SelectedFile);
				// The remaining two outputs are left empty.
				a[2] = null;
				a[3] = IntPtr.Zero;
				return 0;
			};
			_services[typeof(SVsShellMonitorSelection).GUID] = monitorSelection.As<IVsMonitorSelection>();

			// Every file may be edited (nothing is under source control here).
			var queryEdit = new Automation(typeof(IVsQueryEditQuerySave2));
			// a[5] receives the verdict EditOK and a[6] zero further flags, whatever files are
			// asked about.
			queryEdit["QueryEditFiles"] = a => { a[5] = (uint)tagVSQueryEditResult.QER_EditOK; a[6] = 0u; return 0; };
			_services[typeof(SVsQueryEditQuerySave).GUID] = queryEdit.As<IVsQueryEditQuerySave2>();

			var panes = new Dictionary<Guid, IVsOutputWindowPane>();
			var outputWindow = new Automation(typeof(IVsOutputWindow));
			// An unknown GUID returns E_FAIL and a null pane, so the package must call CreatePane
			// first.
			outputWindow["GetPane"] = a => { IVsOutputWindowPane pane; panes.TryGetValue((Guid)a[0], out pane); a[1] = pane; return pane == null ? E_FAIL : 0; };
			// Creating a pane again under the same GUID replaces the earlier one and its partial
			// line.
			outputWindow["CreatePane"] = a => { panes[(Guid)a[0]] = OutputPane((string)a[1]); return 0; };
			_services[typeof(SVsOutputWindow).GUID] = outputWindow.As<IVsOutputWindow>();

			// The activity log of the shell's packages (what the SDK's package base writes).
			var activityLog = new Automation(typeof(IVsActivityLog));
			// Log entries are accepted and discarded.
			activityLog["LogEntry"] = a => 0;
			_services[typeof(SVsActivityLog).GUID] = activityLog.As<IVsActivityLog>();

			var statusBar = new Automation(typeof(IVsStatusbar));
			// Empty text, used to clear the bar, is not printed.
			statusBar["SetText"] = a => { if (!string.IsNullOrEmpty((string)a[0])) Console.WriteLine("[status bar] " + a[0]); return 0; };
			statusBar["Progress"] = a => 0;
			_services[typeof(SVsStatusbar).GUID] = statusBar.As<IVsStatusbar>();
		}

		public Project Project
		{
			get { return _project.As<Project>(); }
		}

		/// <summary>Creates the package and sites it, which runs its Initialize.</summary>
		public CodeSmithPackage Load()
		{
			var package = new CodeSmithPackage();
			// ThrowOnFailure turns a failing HRESULT from SetSite into an exception.
			ErrorHandler.ThrowOnFailure(((IVsPackage)package).SetSite(this));
			return package;
		}

		/// <summary>The buttons of the package's command table: command and text.</summary>
		public static List<KeyValuePair<CommandID, string>> Menu(CodeSmithPackage package)
		{
			var resource = (ProvideMenuResourceAttribute)Attribute.GetCustomAttribute(typeof(CodeSmithPackage), typeof(ProvideMenuResourceAttribute));
			var resources = new ResourceManager("CodeSmith.VisualStudio.Package.Properties.Resources", typeof(CodeSmithPackage).Assembly);
			// The command table is read as XML from the resource named by ResourceID; its
			// namespace is taken from the root element.
			XDocument table = XDocument.Load(new MemoryStream((byte[])resources.GetObject(resource.ResourceID.ToString())));
			XNamespace vsct = table.Root.Name.Namespace;
			var symbols = table.Descendants(vsct + "GuidSymbol");
			return table.Descendants(vsct + "Button").Select(button =>
			{
				// Guid and id symbols are matched by name; Single throws unless exactly one symbol
				// matches.
				XElement guid = symbols.Single(s => (string)s.Attribute("name") == (string)button.Attribute("guid"));
				XElement id = guid.Elements(vsct + "IDSymbol").Single(s => (string)s.Attribute("name") == (string)button.Attribute("id"));
				// int.Parse expects each IDSymbol value in decimal.
				var command = new CommandID(new Guid((string)guid.Attribute("value")), int.Parse((string)id.Attribute("value")));
				return new KeyValuePair<CommandID, string>(command, button.Descendants(vsct + "ButtonText").Single().Value);
			}).ToList();
		}

		/// <summary>
		/// A click on a menu item: the command's status is asked first, and a command that is
		/// visible and enabled is executed. Returns whether it was.
		/// </summary>
		public static bool Click(CodeSmithPackage package, CommandID command)
		{
			// The menu command service is reached through the package's managed service provider
			// and used as an OLE command target.
			var target = (IOleCommandTarget)((System.IServiceProvider)package).GetService(typeof(IMenuCommandService));
			Guid group = command.Guid;
			var status = new[] { new OLECMD { cmdID = (uint)command.ID } };
			ErrorHandler.ThrowOnFailure(target.QueryStatus(ref group, 1, status, IntPtr.Zero));
			var shown = (uint)(OLECMDF.OLECMDF_SUPPORTED | OLECMDF.OLECMDF_ENABLED);
			// Both SUPPORTED and ENABLED must be set and INVISIBLE clear: a status of
			// SUPPORTED|ENABLED|INVISIBLE is not executed.
			if ((status[0].cmdf & shown) != shown || (status[0].cmdf & (uint)OLECMDF.OLECMDF_INVISIBLE) != 0)
				return false;
			ErrorHandler.ThrowOnFailure(target.Exec(ref group, (uint)command.ID, 0, IntPtr.Zero, IntPtr.Zero));
			return true;
		}

		public int QueryService(ref Guid guidService, ref Guid riid, out IntPtr ppvObject)
		{
			object service;
			// riid is ignored: the service is always returned as its IUnknown, and a miss gives a
			// zero pointer with E_FAIL.
			ppvObject = _services.TryGetValue(guidService, out service) ? Marshal.GetIUnknownForObject(service) : IntPtr.Zero;
			return service == null ? E_FAIL : 0;
		}

		private IVsOutputWindowPane OutputPane(string name)
		{
			var pane = new Automation(typeof(IVsOutputWindowPane));
			// Each pane buffers text until a newline arrives, so output split across several calls
			// becomes whole lines.
			string line = "";
			pane["OutputString"] = a =>
			{
				line += (string)a[0];
				// Each pass removes one finished line: "a\r\nb" adds "a" to Output and keeps "b"
				// until the next newline.
				for (int end; (end = line.IndexOf('\n')) >= 0; line = line.Substring(end + 1))
				{
					Output.Add(line.Substring(0, end).TrimEnd('\r'));
					Console.WriteLine("[" + name + "] " + Output.Last());
				}
				return 0;
			};
			pane["Clear"] = a => 0;
			pane["Activate"] = a => 0;
			return pane.As<IVsOutputWindowPane>();
		}

		// The project file.

		public void Reload()
		{
			// Discards unsaved edits and marks the project saved.
			_document = XDocument.Load(ProjectFile);
			Saved = true;
		}

		public void Save()
		{
			_document.Save(ProjectFile);
			Saved = true;
		}

		private string FullPath(XElement item)
		{
			// Include is relative to the project folder and written with backslashes, which are
			// converted for the running system.
			return Path.GetFullPath(Path.Combine(Path.GetDirectoryName(ProjectFile), ((string)item.Attribute("Include")).Replace('\\', Path.DirectorySeparatorChar)));
		}

		private IEnumerable<XElement> Elements()
		{
			// Every non-Reference item that has an Include, from all item groups.
			return _document.Root.Elements(Ns + "ItemGroup").Elements().Where(e => e.Name.LocalName != "Reference" && e.Attribute("Include") != null);
		}

		private XElement Element(string path)
		{
			// Case-insensitive full-path match; returns null for a file not in the project.
			return Elements().FirstOrDefault(e => string.Equals(FullPath(e), Path.GetFullPath(path), StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>The file an item is nested under (DependentUpon, a file in its folder), or null.</summary>
		private string Parent(XElement item)
		{
			// DependentUpon holds a file name, which is resolved in the folder of the item itself.
			string parent = (string)item.Element(Ns + "DependentUpon");
			return parent == null ? null : Path.Combine(Path.GetDirectoryName(FullPath(item)), parent);
		}

		private uint ItemId(string path)
		{
			if (!_itemIds.Contains(path, StringComparer.OrdinalIgnoreCase))
				_itemIds.Add(path);
			// A new path is appended first, so the first file asked about gets id 0.
			return (uint)_itemIds.FindIndex(p => string.Equals(p, path, StringComparison.OrdinalIgnoreCase));
		}

		private string Metadata(string path, string name)
		{
			// The path must be in the project; missing metadata gives null.
			return (string)Element(path).Element(Ns + name);
		}

		private void SetMetadata(string path, string name, string value)
		{
			// Setting null removes the metadata element.
			Element(path).SetElementValue(Ns + name, value);
			Saved = false;
		}

		private XElement Add(string itemType, string path, string parent)
		{
			// New items go into the first item group that holds no references; a new group is
			// added if there is none.
			var group = _document.Root.Elements(Ns + "ItemGroup").FirstOrDefault(g => g.Element(Ns + "Reference") == null);
			if (group == null)
				_document.Root.Add(group = new XElement(Ns + "ItemGroup"));
			// The Include is the path relative to the project folder, with backslashes as in the
			// rest of the file.
			string include = CodeSmith.Core.IO.PathHelper.RelativePathTo(Path.GetDirectoryName(ProjectFile), Path.GetFullPath(path)).Replace('/', '\\');
			var item = new XElement(Ns + itemType, new XAttribute("Include", include));
			if (parent != null)
				item.Add(new XElement(Ns + "DependentUpon", Path.GetFileName(parent)));
			group.Add(item);
			Saved = false;
			return item;
		}

		private ProjectItem Item(string path)
		{
			// Normalized so the cache key matches every spelling of the same file.
			path = Path.GetFullPath(path);
			Automation item;
			if (_items.TryGetValue(path, out item))
				return item.As<ProjectItem>();

			// Each lambda captures the path and looks up the element again on every call, so it
			// follows renames, removals and Reload.
			_items[path] = item = new Automation(typeof(ProjectItem));
			item["get_Name"] = a => Path.GetFileName(path);
			item["get_Kind"] = a => "{6BB5F8EE-4483-11D3-8BCF-00C04F8EC28C}";
			item["get_FileNames"] = a => path;
			item["get_ContainingProject"] = a => Project;
			item["get_ProjectItems"] = a => Items(path);
			// The item's collection is its siblings: the items nested under the same parent.
			item["get_Collection"] = a => Items(Parent(Element(path)));
			item["get_Properties"] = a => Properties(path);
			// Removes only the element; the cached object and the item id stay.
			item["Remove"] = a => { Element(path).Remove(); Saved = false; return null; };
			return item.As<ProjectItem>();
		}

		/// <summary>The items nested under a file, or the project's top items (parent null).</summary>
		private ProjectItems Items(string parent)
		{
			// Recomputed on every call, so added and removed items show up at once; a null parent
			// matches items with no DependentUpon.
			Func<ProjectItem[]> children = () => Elements().Where(e => string.Equals(Parent(e), parent, StringComparison.OrdinalIgnoreCase)).Select(e => Item(FullPath(e))).ToArray();
			var items = new Automation(typeof(ProjectItems));
			items["GetEnumerator"] = a => children().GetEnumerator();
			items["get_Count"] = a => children().Length;
			items["get_Parent"] = a => parent == null ? (object)Project : Item(parent);
			items["AddFromFile"] = a =>
			{
				string file = (string)a[0];
				// Adds only files not yet listed, with the item type chosen from the file, nested
				// under this collection's parent.
				if (Element(file) == null)
					Add(MSBuildProjectUtility.GetDefaultItemType(file), file, parent);
				return Item(file);
			};
			return items.As<ProjectItems>();
		}

		/// <summary>
		/// An item's properties: its item type, its build action (0 None, 1 Compile, 2 Content,
		/// 3 EmbeddedResource) and, by name, its metadata.
		/// </summary>
		private Properties Properties(string path)
		{
			string[] actions = { "None", "Compile", "Content", "EmbeddedResource" };
			Func<string, Property> property = name =>
			{
				var p = new Automation(typeof(Property));
				p["get_Name"] = a => name;
				switch (name)
				{
					case "ItemType":
						p["get_Value"] = a => Element(path).Name.LocalName;
						p["set_Value"] = a => { Element(path).Name = Ns + (string)a[0]; Saved = false; return null; };
						break;
					case "BuildAction":
						// An item type outside the list, such as Page, gives index -1 and so 0
						// (None).
						p["get_Value"] = a => Math.Max(0, Array.IndexOf(actions, Element(path).Name.LocalName));
						// Setting a number renames the element: 1 makes it Compile.
						p["set_Value"] = a => { Element(path).Name = Ns + actions[Convert.ToInt32(a[0])]; Saved = false; return null; };
						break;
					default:
						p["get_Value"] = a => Metadata(path, name);
						p["set_Value"] = a => { SetMetadata(path, name, Convert.ToString(a[0])); return null; };
						break;
				}
				return p.As<Property>();
			};
			string[] names = { "ItemType", "BuildAction" };
			var properties = new Automation(typeof(Properties));
			properties["get_Count"] = a => names.Length;
			// A string asks for any property by name, including metadata; a number is a 1-based
			// index into names, so 2 gives BuildAction.
			properties["Item"] = a => property(a[0] is string ? (string)a[0] : names[Convert.ToInt32(a[0]) - 1]);
			return properties.As<Properties>();
		}

		/// <summary>
		/// VSLangProj's interfaces as the package holds them (Mono knows no type equivalence with
		/// the SDK's copies).
		/// </summary>
		private static Type PackageType(string name)
		{
			// The true argument makes a missing type throw instead of returning null.
			return typeof(CodeSmithPackage).Assembly.GetType(name, true);
		}

		/// <summary>The project's references; one added by path gets its HintPath.</summary>
		private object References()
		{
			Func<IEnumerable<XElement>> elements = () => _document.Root.Elements(Ns + "ItemGroup").Elements(Ns + "Reference");
			Func<XElement, object> reference = e =>
			{
				var r = new Automation(PackageType("VSLangProj.Reference"));
				// Only the part before the first comma: "Foo, Culture=neutral" gives "Foo".
				r["get_Name"] = a => ((string)e.Attribute("Include")).Split(',')[0];
				return r.As<object>();
			};
			var references = new Automation(PackageType("VSLangProj.References"));
			// A fresh list is built for every enumeration.
			references["GetEnumerator"] = a => elements().Select(reference).ToList().GetEnumerator();
			references["Add"] = a =>
			{
				string path = (string)a[0];
				// A rooted path or a .dll counts as a file: "C:\lib\Foo.dll" becomes Include "Foo"
				// with that HintPath, while "System.Data" is stored as given.
				bool isFile = Path.IsPathRooted(path) || path.EndsWith(".dll", StringComparison.OrdinalIgnoreCase);
				var element = new XElement(Ns + "Reference", new XAttribute("Include", isFile ? Path.GetFileNameWithoutExtension(path) : path));
				if (isFile)
					element.Add(new XElement(Ns + "HintPath", path));
				// The new reference joins the group of the first existing reference, or a new
				// group if the project has none.
				XElement group = elements().Select(e => e.Parent).FirstOrDefault();
				if (group == null)
					_document.Root.Add(group = new XElement(Ns + "ItemGroup"));
				group.Add(element);
				Saved = false;
				return reference(element);
			};
			return references.As<object>();
		}
	}
}
