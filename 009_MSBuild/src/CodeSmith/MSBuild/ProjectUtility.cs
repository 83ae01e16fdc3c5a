/*
 * Reads and changes an in-memory MSBuild project: loading it, reading boolean item metadata,
 * finding items by full path, adding generated files with optional DependentUpon nesting, adding
 * assembly references without duplicates, and checking for an import. AddItemToProject and
 * AddReference mark the project dirty and leave saving to the caller.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CodeSmith.Core.IO;
using CodeSmith.Engine;
using CodeSmith.Engine.Utility;
using Microsoft.Build.Evaluation;
using Project = Microsoft.Build.Evaluation.Project;

namespace CodeSmith.MSBuild
{
	internal class ProjectUtility
	{
		/// <summary>
		/// Prefers a project already loaded in the global collection for this full path, so edits
		/// act on that same instance; otherwise a new Project is loaded from disk.
		/// </summary>
		public static Project GetLoadedProject(string path)
		{
			path = Path.GetFullPath(path);

			var project = ProjectCollection
				.GlobalProjectCollection
				.GetLoadedProjects(path)
				.FirstOrDefault();

			project = project ?? new Project(path);

			return project;
		}

		/// <summary>
		/// A null item gives false even when the default is true; metadata that is unset or not
		/// parsable falls back to defaultState, and Boolean.TryParse accepts true or false in any
		/// letter case.
		/// </summary>
		public static bool IsMetadataFlagOn(Microsoft.Build.Framework.ITaskItem item, string metadataName, bool defaultState)
		{
			if (item == null)
				return false;

			string toggle =  item.GetMetadata(metadataName);
			
			bool includeOutput;
			if (Boolean.TryParse(toggle, out includeOutput))
				return includeOutput;

			return defaultState;
		}

		public static bool ShouldHideOutputs(Microsoft.Build.Framework.ITaskItem item)
		{
			return IsMetadataFlagOn(item, "HideOutputs", false);
		}

		public static bool ShouldIncludeOutputs(Microsoft.Build.Framework.ITaskItem item)
		{
			return IsMetadataFlagOn(item, "IncludeOutputs", true);
		}

		public static bool IsGenerateType(ProjectItem item)
		{
			if (item == null)
				return false;
			
			return "Generate".Equals(item.ItemType);
		}

		public static bool TryFindItemInProject(Project project, string fullPathItemName, out ProjectItem item)
		{
			item = null;
			if (project == null || fullPathItemName == null)
				return false;

			string projectDirectory = project.DirectoryPath;

			foreach (var i in project.AllEvaluatedItems)
			{
				// Items are matched by their include joined to the project directory, with parent-folder
				// steps resolved, compared case-insensitively; wildcard or rooted includes may not match.
				string path = Path.Combine(projectDirectory, i.EvaluatedInclude);
				if (path.Contains(".."))
					path = Path.GetFullPath(path);
				bool contains = fullPathItemName.Equals(path, StringComparison.OrdinalIgnoreCase);

				if (!contains)
					continue;

				item = i;
				return true;
			}

			return false;
		}

		public static void AddItemsToProject(Project project, IList<string> files)
		{
			AddItemsToProject(project, null, files);
		}

		public static void AddItemsToProject(Project project, string parentItem, IList<string> files)
		{
			foreach (string file in files)
			{
				AddItemToProject(project, parentItem, file);
			}
		}

		public static ProjectItem AddItemToProject(Project project, string file)
		{
			return AddItemToProject(project, null, file);
		}

		/// <summary>
		/// Returns the item only when it was newly added; an existing item returns null, although
		/// its DependentUpon is still updated.
		/// </summary>
		public static ProjectItem AddItemToProject(Project project, string parentFile, string file)
		{
			string fullPathItemName = Path.GetFullPath(file);
			string projectDirectory = project.DirectoryPath;
			// The include is stored relative to the project folder, and the item type is chosen
			// from the file name.
			string projectItemName = PathHelper.RelativePathTo(projectDirectory, fullPathItemName);
			ProjectItem item;

			bool exists = TryFindItemInProject(project, fullPathItemName, out item);
			if (!exists)
			{
				string itemType = MSBuildProjectUtility.GetDefaultItemType(projectItemName);
				item = project.AddItem(itemType, projectItemName).FirstOrDefault();
				project.MarkDirty();
			}

			// Example: file C:\p\Gen\A.cs with parent C:\p\Gen\A.cst gets DependentUpon A.cst; a
			// parent in C:\p, or no parent, removes any DependentUpon instead.
			if (!String.IsNullOrEmpty(parentFile))
			{
				string fullPathParentName = Path.GetDirectoryName(fullPathItemName);
				string parentDirectory = Path.GetDirectoryName(Path.GetFullPath(parentFile)) ?? string.Empty;
				bool setParent = parentDirectory.Equals(fullPathParentName, StringComparison.OrdinalIgnoreCase);

				if (setParent && item != null)
					item.SetMetadataValue("DependentUpon", Path.GetFileName(parentFile));
				else if (item != null && item.HasMetadata("DependentUpon"))
					item.RemoveMetadata("DependentUpon");
			}
			else if (item != null && item.HasMetadata("DependentUpon"))
				item.RemoveMetadata("DependentUpon");

			// Reevaluating makes a newly added item visible to later TryFindItemInProject lookups
			// in the same run.
			project.ReevaluateIfNecessary();

			return exists ? null : item;
		}

		/// <summary>
		/// A rooted path or a .dll name is added as the bare file name, with HintPath set to the
		/// given text and Private set to false; any other text is added as is. Example:
		/// C:\libs\Foo.dll adds Foo with HintPath C:\libs\Foo.dll. Returns null when a matching
		/// reference already exists.
		/// </summary>
		public static ProjectItem AddReference(Project project, string reference)
		{
			if (String.IsNullOrEmpty(reference))
				throw new ArgumentException("refernceName can not be null");

			if (project == null)
				throw new ArgumentException("project can not be null");

			if (HasReference(project, reference))
				return null;

			bool isPath = Path.IsPathRooted(reference) || String.Equals(".dll", Path.GetExtension(reference), StringComparison.OrdinalIgnoreCase);
			var name = isPath ? Path.GetFileNameWithoutExtension(reference) : reference;

			var item = project
				.AddItem("Reference", name)
				.SingleOrDefault();
			
			if (isPath && item != null)
			{
				item.SetMetadataValue("Private", Boolean.FalseString);
				item.SetMetadataValue("HintPath", reference);
			}

			project.MarkDirty();

			return item;
		}

		/// <summary>
		/// Compares lower-cased simple names, and any text after a comma in an include is cut off,
		/// so Foo, Culture=neutral matches both Foo.dll and C:\libs\foo.dll; a blank name never
		/// matches.
		/// </summary>
		private static bool HasReference(Project project, string reference)
		{
			var itemCollection = project.GetItems("Reference");

			var list = new List<string>(itemCollection.Count + 1);

			foreach (var item in itemCollection)
			{
				string itemName = item.EvaluatedInclude.ToLower();
				if (itemName.Contains(","))
					itemName = itemName.Substring(0, itemName.IndexOf(","));

				if (!list.Contains(itemName))
					list.Add(itemName);
			}

			bool isPath = Path.IsPathRooted(reference) || String.Equals(".dll", Path.GetExtension(reference), StringComparison.OrdinalIgnoreCase);
			var name = isPath ? Path.GetFileNameWithoutExtension(reference) : reference;

			return !String.IsNullOrWhiteSpace(name) && list.Contains(name.ToLower());
		}

		public static void ChangeItemType(ProjectItem item, string newItemType)
		{
			item.ItemType = newItemType;
		}

		/// <summary>
		/// Returns false when any import resolves to the configured safe import path, or to a file
		/// with the targets name checked below, ignoring case; true means the import is still
		/// needed, and the project itself is not changed.
		/// </summary>
		public static bool AddCodeSmithImportIfNeeded(Project project)
		{
			foreach (var import in project.Imports)
			{
				string projectName = import.ImportedProject.FullPath;

				if (projectName.Equals(MSBuildProjectUtility.CodeSmithSafeImport, StringComparison.OrdinalIgnoreCase))
					return false;

				if ("CodeSmith.targets".Equals(Path.GetFileName(projectName), StringComparison.OrdinalIgnoreCase))
					return false;
			}

			return true;
		}
	}
}
