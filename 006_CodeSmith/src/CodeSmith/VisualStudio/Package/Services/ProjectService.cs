/*
 * Static helpers let the package inspect the Visual Studio selection, read and write MSBuild item
 * metadata, save open work, ask source control whether files may be edited, and add or remove the
 * CodeSmith targets import in a project file. Selection-based members start either from
 * GetFirstSelectedItem, which uses the automation model, or from
 * GetPropertyStorageForSelectedItem, which uses the shell selection service, and both yield a
 * result only for a single selected item. Metadata flows through IVsBuildPropertyStorage, and
 * ShouldIncludeOutputs and ShouldHideOutputs fall back to the public defaults when a value is
 * missing. The import methods edit the project XML on disk and compare Import paths with
 * CodeSmithSafeImport, which is computed once and cached, while CanEditFile uses one static flag
 * to refuse nested queries.
 */
namespace CodeSmith.VisualStudio.Package.Services
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.IO;
    using System.Runtime.InteropServices;
    using System.Security.Permissions;
    using System.Xml;
    using System.Xml.XPath;

    using CodeSmith.Engine;
    using CodeSmith.Engine.Diagnostics;
    using CodeSmith.Engine.Utility;

    using EnvDTE;

    using VSLangProj;

    using ErrorHandler = Microsoft.VisualStudio.ErrorHandler;
    using IVsBuildPropertyStorage = Microsoft.VisualStudio.Shell.Interop.IVsBuildPropertyStorage;
    using IVsHierarchy = Microsoft.VisualStudio.Shell.Interop.IVsHierarchy;
    using IVsMonitorSelection = Microsoft.VisualStudio.Shell.Interop.IVsMonitorSelection;
    using IVsMultiItemSelect = Microsoft.VisualStudio.Shell.Interop.IVsMultiItemSelect;
    using IVsQueryEditQuerySave2 = Microsoft.VisualStudio.Shell.Interop.IVsQueryEditQuerySave2;
    using IVsSolution = Microsoft.VisualStudio.Shell.Interop.IVsSolution;
    using IVsSolutionBuildManager2 = Microsoft.VisualStudio.Shell.Interop.IVsSolutionBuildManager2;
    using Marshal = System.Runtime.InteropServices.Marshal;
    using Package = Microsoft.VisualStudio.Shell.Package;
    using Path = System.IO.Path;
    using Project = EnvDTE.Project;
    using Property = EnvDTE.Property;
    using Registry = Microsoft.Win32.Registry;
    using RegistryKey = Microsoft.Win32.RegistryKey;
    using SelectedItem = EnvDTE.SelectedItem;
    using SVsMonitorSelection = Microsoft.VisualStudio.Shell.Interop.SVsShellMonitorSelection;
    using SVsQueryEditQuerySave = Microsoft.VisualStudio.Shell.Interop.SVsQueryEditQuerySave;
    using SVsSolution = Microsoft.VisualStudio.Shell.Interop.SVsSolution;
    using SVsSolutionBuildManager = Microsoft.VisualStudio.Shell.Interop.SVsSolutionBuildManager;
    using tagVSQueryEditResult = Microsoft.VisualStudio.Shell.Interop.tagVSQueryEditResult;
    using VSQEQS_FILE_ATTRIBUTE_DATA = Microsoft.VisualStudio.Shell.Interop.VSQEQS_FILE_ATTRIBUTE_DATA;

    /// <summary>
    /// Instance members are empty and all behaviour is static; ServiceFactory hands out one shared
    /// instance.
    /// </summary>
    public class ProjectService
    {
        #region Fields

        /// <summary>
        /// Set while CanEditFile waits on the query-edit service. Because it is static, it is
        /// shared by every caller, and any call that arrives while it is set returns false at once.
        /// </summary>
        private static bool _gettingCheckoutStatus;

        #endregion

        #region Constructors and Destructors

        public ProjectService()
        {
        }

        #endregion

        #region Public Properties

        /// <summary>
        /// Item metadata name read by ShouldIncludeOutputs; when the value is missing or is not a
        /// boolean, the default below applies.
        /// </summary>
        public const string IncludeOutputsMetadataName = "IncludeOutputs";

        public const bool IncludeOutputsMetadataDefault = true;

        /// <summary>
        /// Item metadata name read by ShouldHideOutputs; an unparsable or missing value falls back
        /// to the default below.
        /// </summary>
        public const string HideOutputsMetadataName = "HideOutputs";

        public const bool HideOutputsMetadataDefault = false;

        /// <summary>
        /// Item type value that marks a .csp file as taking part in generation; HasGenerateCspFile
        /// compares it ignoring case, and the import is kept while any other such file remains.
        /// </summary>
        public const string GenerateItemType = "Generate";

        /// <summary>
        /// File name that GetCodeSmithSafeImportPath combines into the default path under Program
        /// Files\MSBuild\CodeSmith.
        /// </summary>
        public const string CodeSmithTargets = "CodeSmith.targets";

        /// <summary>
        /// Cache for CodeSmithSafeImport; a null or empty value means it has not been computed yet.
        /// </summary>
        private static string _codeSmithSafeImport;

        public static string CodeSmithSafeImport
        {
            get
            {
                // Computed on first read and then reused; a null or empty result would be
                // recomputed on the next read.
                if (string.IsNullOrEmpty(ProjectService._codeSmithSafeImport))
                    ProjectService._codeSmithSafeImport = GetCodeSmithSafeImportPath();

                return ProjectService._codeSmithSafeImport;
            }
        }

        #endregion

        #region Public Methods

        public void Initialize()
        {
        }

        /// <summary>
        /// Returns true only for a non-null item that belongs to a project and whose name ends in
        /// .csp in any letter case, e.g. "Model.CSP". Project types that throw
        /// NotImplementedException from ContainingProject are logged and answered false.
        /// </summary>
        public static bool IsCspFile(ProjectItem item)
        {
            try
            {
                if (item == null || item.ContainingProject == null)
                    return false;
            }
            catch (NotImplementedException ex)
            {
                ServiceFactory.Logging.WriteError(ex, "The current Visual Studio project type hasn't implemented 'ContainingProject'. Please contact the creator of this Visual Studio project type for more information.", true);
                return false;
            }

            // Path.GetExtension includes the dot, so the comparison is against ".csp"; a name with
            // no extension gives an empty string and is rejected.
            string ext = Path.GetExtension(item.Name);
            if (string.IsNullOrEmpty(ext) || !ext.Equals(".csp", StringComparison.InvariantCultureIgnoreCase))
                return false;

            return true;
        }

        /// <summary>
        /// Reloads the project view only when the project's automation Object is a VSProject; other
        /// project types are left untouched. A NotImplementedException from ContainingProject is
        /// logged rather than rethrown.
        /// </summary>
        public static void RefreshProject(ProjectItem item)
        {
            try
            {
                var project = item.ContainingProject.Object as VSProject;
                if (project == null)
                    return;

                project.Refresh();
            }
            catch (NotImplementedException ex)
            {
                ServiceFactory.Logging.WriteError(ex, "The current Visual Studio project type hasn't implemented 'ContainingProject'. Please contact the creator of this Visual Studio project type for more information.", false);
            }
        }

        /// <summary>
        /// True when exactly one item is selected and it is a .csp file.
        /// </summary>
        public static bool IsSelectionCspFile()
        {
            ProjectItem item = GetFirstSelectedItem();
            if (item == null)
                return false;

            return IsCspFile(item);
        }

        /// <summary>
        /// True when the single selected item's project has one of the two Kind values below; no
        /// selection or several selected items give false.
        /// </summary>
        public static bool IsSelectionCsOrVbProject()
        {
            ProjectItem item = GetFirstSelectedItem();
            if (item == null)
                return false;
            try
            {
                return item.ContainingProject.Kind == "{FAE04EC0-301F-11D3-BF4B-00C04F79EFBC}" || //CSharp
                       item.ContainingProject.Kind == "{F184B08F-C81C-45F6-A57F-5ABD9991F28F}"; //VB.NET
            }
            catch (NotImplementedException ex)
            {
                ServiceFactory.Logging.WriteError(ex, "The current Visual Studio project type hasn't implemented 'ContainingProject'. Please contact the creator of this Visual Studio project type for more information.", false);
                return false;
            }
        }

        /// <summary>
        /// Compares the single selected item's Kind with a fixed kind GUID; false when not exactly
        /// one item is selected.
        /// </summary>
        public static bool IsSelectionSolutionItem()
        {
            ProjectItem item = GetFirstSelectedItem();
            if (item == null)
                return false;

            return item.Kind == "{66A26722-8FB5-11D2-AA7E-00C04F688DDE}";
        }

        /// <summary>
        /// Returns null when no solution is open or the selection count is anything but one.
        /// SelectedItems is 1-based, so Item(1) is the only selected entry. Its ProjectItem may be
        /// null for selections that are not project items, and callers treat that as no selection.
        /// </summary>
        public static ProjectItem GetFirstSelectedItem()
        {
            if (ServiceFactory.Application.Solution == null || ServiceFactory.Application.SelectedItems.Count != 1)
                return null;

            SelectedItem selectedItem = ServiceFactory.Application.SelectedItems.Item(1);
            ProjectItem item = selectedItem.ProjectItem;

            return item;
        }

        /// <summary>
        /// Reads a metadata value of the single selected item through its project's build property
        /// storage. Returns null when the selection yields no storage; any exception is logged and
        /// the value held at that point is returned.
        /// </summary>
        public static string GetSelectedItemMetadata(string name)
        {
            string value = null;
            try
            {
                IVsBuildPropertyStorage projectStorage;
                uint projectItemId;
                GetPropertyStorageForSelectedItem(out projectStorage, out projectItemId);
                if (projectStorage == null)
                    return null;

                projectStorage.GetItemAttribute(projectItemId, name, out value);
            }
            catch (Exception ex)
            {
                ServiceFactory.Logging.WriteError(ex);
            }

            return value;
        }

        /// <summary>
        /// Saves every modified document first and then every modified project in the solution.
        /// Items already saved, or whose Kind matches the GUID the code treats as untitled, are
        /// skipped. A failure on one item is sent as a crash report and the loop moves on to the
        /// next.
        /// </summary>
        public static void SaveAll()
        {
            foreach (Document document in ServiceFactory.Application.Documents)
            {
                bool isUntitled = document.Kind == "{54435603-DBB4-11D2-8724-00A0C9A8B90C}";

                if (document.Saved || isUntitled)
                    continue;

                try
                {
                    document.Save(document.FullName);
                }
                catch (Exception ex)
                {
                    string message = string.Format("{0}.SaveAll(): Project type '{1}' Could not be saved.", typeof(ProjectService).Name, document.Kind);
                    Insight.SendCrashReport(ex, message, new List<string> { "Package" });
                }
            }

            // Projects follow the same rule: each unsaved project that is not marked untitled is
            // saved to its own FullName, and errors are reported without stopping the loop.
            foreach (Project project in ServiceFactory.Application.Solution.Projects)
            {
                bool isUntitled = project.Kind == "{54435603-DBB4-11D2-8724-00A0C9A8B90C}";

                if (project.Saved || isUntitled)
                    continue;

                try
                {
                    project.Save(project.FullName);
                }
                catch (Exception ex)
                {
                    string message = string.Format("{0}.SaveAll(): Project type '{1}' Could not be saved.", typeof(ProjectService).Name, project.Kind);
                    Insight.SendCrashReport(ex, message, new List<string> { "Package" });
                }
            }
        }

        /// <summary>
        /// Writes a metadata value onto the single selected item. ThrowOnFailure turns a failing
        /// HRESULT into an exception, and that exception, like any other failure here, is logged
        /// instead of reaching the caller.
        /// </summary>
        public static void SetSelectedItemMetadata(string name, string value)
        {
            try
            {
                IVsBuildPropertyStorage projectStorage;
                uint projectItemId;
                GetPropertyStorageForSelectedItem(out projectStorage, out projectItemId);

                ErrorHandler.ThrowOnFailure(projectStorage.SetItemAttribute(projectItemId, name, value));
            }
            catch (Exception ex)
            {
                ServiceFactory.Logging.WriteError(ex);
            }
        }

        /// <summary>
        /// Writes metadata on a given item rather than on the selection. The shell finds the item's
        /// project by its UniqueName, the hierarchy must implement IVsBuildPropertyStorage, and the
        /// item id comes from the item's first file name. Returns quietly for a null item, a
        /// missing project or a hierarchy without property storage.
        /// </summary>
        public static void SetItemMetadata(ProjectItem item, string name, string value)
        {
            if (item == null)
                return;

            try
            {
                Project project = item.ContainingProject;
                if (project == null)
                    return;

                string uniqueName = project.UniqueName;
                var solution = (IVsSolution)Package.GetGlobalService(typeof(SVsSolution));
                IVsHierarchy projectHierarchy;
                solution.GetProjectOfUniqueName(uniqueName, out projectHierarchy);

                var projectStorage = projectHierarchy as IVsBuildPropertyStorage;
                if (projectStorage == null)
                    return;

                // get_FileNames is 1-based, so index 1 is the item's first file path;
                // ParseCanonicalName maps it to the hierarchy item id.
                string file = item.get_FileNames(1);

                uint projectItemId;
                projectHierarchy.ParseCanonicalName(file, out projectItemId);
                projectStorage.SetItemAttribute(projectItemId, name, value);
            }
            catch (NotImplementedException ex)
            {
                // Only this exception type is handled; any other failure propagates to the caller.
                ServiceFactory.Logging.WriteError(ex, "The current Visual Studio project type hasn't implemented 'ContainingProject'. Please contact the creator of this Visual Studio project type for more information.");
            }
        }

        /// <summary>
        /// Returns the selected item's IncludeOutputs metadata as a boolean, defaulting to true.
        /// Example: "False" gives false, while a missing value (null) or "no" fails to parse and
        /// gives the default true.
        /// </summary>
        public static bool ShouldIncludeOutputs()
        {
            bool includeOutputs = IncludeOutputsMetadataDefault;
            try
            {
                string includeOutputsMetadata = GetSelectedItemMetadata(IncludeOutputsMetadataName);

                // TryParse sets its out value to false on failure, so the default has to be
                // restored here; without this step, missing metadata would read as false.
                if (!bool.TryParse(includeOutputsMetadata, out includeOutputs))
                    includeOutputs = IncludeOutputsMetadataDefault;
            }
            catch (Exception ex)
            {
                ServiceFactory.Logging.WriteError(ex);
            }
            return includeOutputs;
        }

        /// <summary>
        /// Same scheme as ShouldIncludeOutputs, applied to HideOutputs with a default of false, so
        /// only a value that parses as true hides outputs.
        /// </summary>
        public static bool ShouldHideOutputs()
        {
            bool hideOutputs = HideOutputsMetadataDefault;
            try
            {
                string hideOutputsMetadata = GetSelectedItemMetadata(HideOutputsMetadataName);

                if (!bool.TryParse(hideOutputsMetadata, out hideOutputs))
                    hideOutputs = HideOutputsMetadataDefault;
            }
            catch (Exception ex)
            {
                ServiceFactory.Logging.WriteError(ex);
            }
            return hideOutputs;
        }

        /// <summary>
        /// Resolves the shell's current selection to a hierarchy and an item id. projectStorage is
        /// null in any of these cases: nothing is selected, several items are selected, the
        /// hierarchy pointer is null, the item id equals either sentinel tested below, or the
        /// hierarchy lacks IVsBuildPropertyStorage. Throws InvalidOperationException when the
        /// selection service is unavailable.
        /// </summary>
        private static void GetPropertyStorageForSelectedItem(out IVsBuildPropertyStorage projectStorage, out uint selectedItemId)
        {
            IVsHierarchy selectedHierarchy = null;
            IntPtr hierarchyPtr = IntPtr.Zero;
            IntPtr selectionContainerPtr = IntPtr.Zero;

            var monitorSelection = Package.GetGlobalService(typeof(SVsMonitorSelection)) as IVsMonitorSelection;
            if (monitorSelection == null)
                throw new InvalidOperationException();

            try
            {
                IVsMultiItemSelect multiItemSelect;
                // GetCurrentSelection returns COM pointers whose references belong to the caller,
                // so the finally block releases them on every path, including when ThrowOnFailure
                // throws.
                ErrorHandler.ThrowOnFailure(monitorSelection.GetCurrentSelection(out hierarchyPtr, out selectedItemId, out multiItemSelect, out selectionContainerPtr));

                // The item id is compared with two fixed sentinel values, and either one rules out
                // a usable single item.
                bool isNoSelection = selectedItemId == 0xffffffff;
                bool isMultiSelect = multiItemSelect != null;
                bool isHierarchyInvalid = hierarchyPtr == IntPtr.Zero;
                bool isBroken = selectedItemId == 0xfffffffd;

                if (!(isNoSelection || isMultiSelect || isHierarchyInvalid || isBroken))
                    selectedHierarchy = Marshal.GetObjectForIUnknown(hierarchyPtr) as IVsHierarchy;
            }
            finally
            {
                if (hierarchyPtr != IntPtr.Zero)
                    Marshal.Release(hierarchyPtr);

                if (selectionContainerPtr != IntPtr.Zero)
                    Marshal.Release(selectionContainerPtr);
            }

            projectStorage = selectedHierarchy as IVsBuildPropertyStorage;
        }

        /// <summary>
        /// Single-path overload that wraps the path in a one-element array.
        /// </summary>
        public static bool CanEditFile(string file)
        {
	        return CanEditFile(new[] { file });
        }

		/// <summary>
		/// Asks the shell's query-edit service whether all the given files may be edited, which can
		/// involve a source-control checkout. Returns true only when the call succeeds and the
		/// verdict is QER_EditOK. Any other verdict, a failing HRESULT, or a call made while
		/// another query is running gives false.
		/// </summary>
		public static bool CanEditFile(string[] files)
		{
            if (_gettingCheckoutStatus)
                return false;

			try
			{
				_gettingCheckoutStatus = true;
				var queryEditQuerySave = (IVsQueryEditQuerySave2)Package.GetGlobalService(typeof(SVsQueryEditQuerySave));
				uint verdict;
				uint morInfo;
				// Each attribute array gets one zeroed entry per file; for example, two files give
				// two-element arrays.
				var rgf = new uint[files.Length];
				var rgfqef = new VSQEQS_FILE_ATTRIBUTE_DATA[files.Length];

				int hr = queryEditQuerySave.QueryEditFiles(0, files.Length, files, rgf, rgfqef, out verdict, out morInfo);
				if (ErrorHandler.Succeeded(hr) && verdict == (uint)tagVSQueryEditResult.QER_EditOK)
					return true;
			}
            finally
            {
                // Cleared in finally so that an exception from the service cannot leave every
                // later call returning false.
                _gettingCheckoutStatus = false;
            }

			return false;
		}

        /// <summary>
        /// Ensures that the project file of the item's project imports CodeSmithSafeImport. Returns
        /// true when the import was already present or has just been added, and false only for a
        /// null item or project. The file is read and written with XmlDocument directly, and the
        /// project is refreshed afterwards so Visual Studio reloads the change.
        /// </summary>
        public static bool AddCodeSmithImportIfNeeded(ProjectItem project)
        {
            if (project == null || project.ContainingProject == null)
                return false;

            string projectPath = project.ContainingProject.FullName;
            var doc = new XmlDocument();
            // With a null resolver, the loader fetches no external resource that the project file
            // refers to.
            doc.XmlResolver = null;
            doc.Load(projectPath);
            XPathNavigator projectNav = doc.CreateNavigator();
            var ns = new XmlNamespaceManager(projectNav.NameTable);
            // MSBuild project elements live in this namespace, so every XPath step needs the d
            // prefix; an unprefixed name would match nothing.
            ns.AddNamespace("d", "http://schemas.microsoft.com/developer/msbuild/2003");

            string xpath = "/d:Project/d:Import/@Project";
            XPathExpression expr = XPathExpression.Compile(xpath, ns);
            XPathNodeIterator iterator = projectNav.Select(expr);
            while (iterator.MoveNext())
            {
                // The comparison is ordinal and ignores case, so an Import written in different
                // letter case counts as present and no duplicate is added.
                if (iterator.Current != null && CodeSmithSafeImport.Equals(iterator.Current.Value, StringComparison.OrdinalIgnoreCase))
                    return true;
            }

            // The navigator starts at the document root; this step moves it onto the Project
            // element so the new Import becomes that element's last child.
            projectNav.MoveToChild("Project", "http://schemas.microsoft.com/developer/msbuild/2003");

            using (XmlWriter writer = projectNav.AppendChild())
            {
                writer.WriteStartElement("Import");
                writer.WriteAttributeString("Project", CodeSmithSafeImport);
                writer.WriteEndElement();
            }

            // The document was loaded without preserving whitespace, so Indent re-creates the
            // layout of the whole file when it is saved; NewLineHandling.None leaves line breaks
            // inside content unchanged.
            var settings = new XmlWriterSettings { Indent = true, NewLineHandling = NewLineHandling.None };
            using (XmlWriter writer = XmlWriter.Create(projectPath, settings))
            {
                doc.Save(writer);
            }

            RefreshProject(project);

            return true;
        }

        /// <summary>
        /// Scans the 1-based Properties collection for the property named ItemType. Returns null
        /// for a null or empty collection, and returns null with an error trace when no such
        /// property exists.
        /// </summary>
        public static Property GetItemTypeProperty(Properties properties)
        {
            if (properties == null || properties.Count == 0)
                return null;

            for (int i = 1; i <= properties.Count; i++)
            {
                if (properties.Item(i).Name == "ItemType")
                    return properties.Item(i);
            }

            Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceError, "This project type is not supported, please contact CodeSmith Generator Support for more information.");
            return null;
        }

        /// <summary>
        /// Removes the Import of CodeSmithSafeImport from the item's project file once no other
        /// .csp file in that project has the Generate item type. Returns true only when a matching
        /// import was removed and the file rewritten. Returns false for a null item or project,
        /// when another generating file remains, or when no matching import exists.
        /// </summary>
        public static bool RemoveCodeSmithImportIfNeeded(ProjectItem project)
        {
            if (project == null || project.ContainingProject == null)
                return false;

            // The import stays while any other .csp file in the project still has the Generate
            // item type; items inside folders are scanned as well.
            if (HasGenerateCspFile(project.ContainingProject.ProjectItems, project))
                return false;

            // no other file dependant on import 
            var doc = new XmlDocument();
            doc.XmlResolver = null;
            doc.Load(project.ContainingProject.FullName);
            XPathNavigator projectNav = doc.CreateNavigator();
            var ns = new XmlNamespaceManager(projectNav.NameTable);
            ns.AddNamespace("d", "http://schemas.microsoft.com/developer/msbuild/2003");

            // This path works on XmlNode objects, so a matching Import element can be detached
            // from its parent.
            XmlNodeList nodeList = doc.SelectNodes("/d:Project/d:Import", ns);
            bool success = false;
            if (nodeList != null)
            {
                foreach (XmlNode node in nodeList)
                {
                    // An attribute of any name that holds the import path counts as a match. The
                    // break stops the attribute scan after the first match, because the node has
                    // already been removed.
                    foreach (XmlAttribute attribute in node.Attributes)
                    {
                        if (CodeSmithSafeImport.Equals(attribute.Value, StringComparison.OrdinalIgnoreCase) && node.ParentNode != null)
                        {
                            node.ParentNode.RemoveChild(node);
                            success = true;
                            break;
                        }
                    }
                }
            }

            // When nothing was removed, nothing is written back, and the file on disk stays
            // untouched.
            if (!success)
                return false;

            var settings = new XmlWriterSettings {
                                                     Indent = true,
                                                     NewLineHandling = NewLineHandling.None
                                                 };
            // The file is overwritten in place with the same formatting settings that
            // AddCodeSmithImportIfNeeded uses.
            using (XmlWriter writer = XmlWriter.Create(project.ContainingProject.FullName, settings))
            {
                doc.Save(writer);

                return true;
            }
        }

        #endregion

        #region Private Methods

        /// <summary>
        /// Depth-first search of a ProjectItems tree, descending into each item's children, for a
        /// .csp item other than exclude whose ItemType equals Generate ignoring case. It stops at
        /// the first match; a null collection ends that branch with false.
        /// </summary>
        private static bool HasGenerateCspFile(ProjectItems items, ProjectItem exclude)
        {
            if (items == null)
                return false;

            foreach (ProjectItem item in items)
            {
                // GetItemTypeProperty writes an error trace for every item without an ItemType
                // property, so scanning a large tree can emit many trace lines.
                Property itemTypeProperty = GetItemTypeProperty(item.Properties);
                // exclude is compared by reference, so it is skipped only when the collection
                // returns the same object that was passed in.
                if (item != exclude && itemTypeProperty != null && IsCspFile(item) && GenerateItemType.Equals(itemTypeProperty.Value.ToString(), StringComparison.InvariantCultureIgnoreCase))
                    return true;

                if (HasGenerateCspFile(item.ProjectItems, exclude))
                    return true;
            }

            return false;
        }
        
        /// <summary>
        /// Builds the import path that is written into project files. The default is Program
        /// Files\MSBuild\CodeSmith\CodeSmith.targets, and a CodeSmith value under the SafeImports
        /// registry key read below overrides it. The Program Files MSBuild prefix is then replaced,
        /// so C:\Program Files\MSBuild\CodeSmith\CodeSmith.targets becomes
        /// $(MSBuildExtensionsPath)\CodeSmith\CodeSmith.targets, while a path outside that folder
        /// is returned unchanged.
        /// </summary>
        private static string GetCodeSmithSafeImportPath()
        {
            string programFilesMSBuild = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "MSBuild");
            string codeSmithTargets = Path.Combine(Path.Combine(programFilesMSBuild, "CodeSmith"), CodeSmithTargets);
            string result = codeSmithTargets;

            try
            {
                using (RegistryKey HKLM = Registry.LocalMachine.OpenSubKey("SOFTWARE"))
                {
                    if (HKLM != null)
                    {
                        // The default is passed as the fallback, and ?? also covers a null return,
                        // so result stays non-null.
                        result = RegistryUtil.GetString(HKLM, @"Microsoft\VisualStudio\10.0\MSBuild\SafeImports", "CodeSmith", codeSmithTargets) ?? codeSmithTargets;
                        HKLM.Close();
                    }
                }
            }
            catch (Exception ex)
            {
                // Registry errors are logged, and the default path computed above is kept.
                ServiceFactory.Logging.WriteError(ex, new List<string>{"GetCodeSmithSafeImportPath"});
            }

            return result.Replace(programFilesMSBuild, "$(MSBuildExtensionsPath)");
        }

        #endregion
    }
}
