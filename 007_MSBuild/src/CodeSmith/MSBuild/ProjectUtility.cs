/*
 * Edits an MSBuild BuildEngine project. It reads the IncludeOutputs and HideOutputs flags from
 * Generate items and finds items by full path. It adds generated files as Compile or None items
 * with optional DependentUpon nesting, adds references unless a matching name exists, and adds the
 * CodeSmith targets import. Adding an item or reference marks the project dirty, which is what
 * Execute checks before saving. Reading EvaluatedItems or EvaluatedProperties after an edit makes
 * the engine re-evaluate, so later lookups see the change.
 */
using System;
using System.Collections.Generic;
using System.IO;
using CodeSmith.Engine.Utility;
using Microsoft.Build.BuildEngine;
using Microsoft.Win32;
using Project = Microsoft.Build.BuildEngine.Project;

namespace CodeSmith.MSBuild
{
	public class ProjectUtility
	{
		public const string IncludeOutputsMetadataName = "IncludeOutputs";
		public const bool IncludeOutputsMetadataDefault = true;

		public const string HideOutputsMetadataName = "HideOutputs";
		public const bool HideOutputsMetadataDefault = false;

		public const string GenerateItemType = "Generate";

		public const string CodeSmithTargets = "CodeSmith.targets";

		/// <summary>
		/// Computed on first use; an empty result would be recomputed on the next read.
		/// </summary>
		private static string _codeSmithSafeImport;
		public static string CodeSmithSafeImport
		{
			get
			{
				if (string.IsNullOrEmpty(_codeSmithSafeImport))
				{
					_codeSmithSafeImport = GetCodeSmithSafeImportPath();
				}

				return _codeSmithSafeImport;
			}
		}

		public static Project GetLoadedProject(string path)
		{
			Microsoft.Build.BuildEngine.Engine engine = Microsoft.Build.BuildEngine.Engine.GlobalEngine;

			return engine.GetLoadedProject(path);
		}

		public static string GetDefaultItemType(string item)
		{
			// Lower-casing lets ".CS" match too: "Gen\Foo.cs" gives Compile, "Foo.xml" gives None.
			string ext = Path.GetExtension(item).ToLower();
			switch (ext)
			{
				case ".cs":
				case ".vb":
					return "Compile";
				default:
					return "None";
			}
		}

		public static bool IsMetadataFlagOn(BuildItem item, string metadataName, bool defaultState)
		{
			// A null item reports false even when the default is true. Missing or unparseable
			// metadata such as "yes" falls back to defaultState, while "True" or "false" parse
			// regardless of case.
			if (item == null)
				return false;

			string value = item.GetMetadata(metadataName);

			bool boolValue;
			if (bool.TryParse(value, out boolValue))
				return boolValue;

			return defaultState;
		}

		public static bool ShouldHideOutputs(BuildItem item)
		{
			return IsMetadataFlagOn(item, HideOutputsMetadataName, HideOutputsMetadataDefault);
		}

		public static bool ShouldIncludeOutputs(BuildItem item)
		{
			return IsMetadataFlagOn(item, IncludeOutputsMetadataName, IncludeOutputsMetadataDefault);
		}

		public static bool IsGenerateType(BuildItem item)
		{
			if (item == null)
				return false;

			return GenerateItemType.Equals(item.Name);
		}

		public static bool TryFindItemInProject(Project project, string fullPathItemName, out BuildItem item)
		{
			return TryFindItemInProject(project, fullPathItemName, null, out item);
		}

		public static bool TryFindItemInProject(Project project, string fullPathItemName, string itemType, out BuildItem item)
		{
			item = null;

			if (project == null || fullPathItemName == null)
				return false;


			BuildItemGroup evaluatedItems;
			if (string.IsNullOrEmpty(itemType))
			{
				evaluatedItems = project.EvaluatedItems;
			}
			else
			{
				evaluatedItems = project.GetEvaluatedItemsByName(itemType);
			}

			string path = Path.GetDirectoryName(project.FullFileName);

			bool found = false;

			// Each spec is resolved against the project folder and compared case-insensitively.
			// For C:\p\a.csproj, "Gen\X.cs" becomes C:\p\Gen\X.cs, and a rooted spec stays as is
			// because Path.Combine returns it unchanged. The first match wins.
			foreach (BuildItem buildItem in evaluatedItems)
			{
				string itemName = Path.GetFullPath(Path.Combine(path, buildItem.FinalItemSpec));
				found = fullPathItemName.Equals(itemName, StringComparison.OrdinalIgnoreCase);
				if (found)
				{
					item = buildItem;
					break;
				}
			}
			return found;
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

		public static BuildItem AddItemToProject(Project project, string file)
		{
			return AddItemToProject(project, null, file);
		}

		public static BuildItem AddItemToProject(Project project, string parentFile, string file)
		{
			// this is an absolute path
			file = Path.GetFullPath(file);

			string projectFileLocation = Path.GetDirectoryName(project.FullFileName);

			// make output file relative to the project
			string relativePath = PathUtil.RelativePathTo(projectFileLocation, file);
			string itemType = GetDefaultItemType(relativePath);

			BuildItem buildItem;

			// The lookup is limited to the type chosen from the extension, so an existing entry of
			// another type is not reused.
			bool existingItem = TryFindItemInProject(project, file, itemType, out buildItem);

			if (!existingItem)
			{
				buildItem = project.AddNewItem(itemType, relativePath);
				project.MarkProjectAsDirty();
			}

			if (!string.IsNullOrEmpty(parentFile))
			{
				string fullpathFile = Path.GetDirectoryName(file);

				string fullpathParent = Path.GetDirectoryName(Path.GetFullPath(parentFile));

				// Nesting applies only when parent and file share a folder. Parent C:\p\T.cst with
				// file C:\p\T.cs gets DependentUpon "T.cst", while a file in C:\p\Gen loses any
				// DependentUpon it had.
				bool hasJoinableName = fullpathParent.Equals(fullpathFile, StringComparison.OrdinalIgnoreCase);
				if (hasJoinableName)
				{
					buildItem.SetMetadata("DependentUpon", Path.GetFileName(parentFile));
				}
				else if (buildItem.HasMetadata("DependentUpon"))
				{
					buildItem.RemoveMetadata("DependentUpon");
				}
			}
			else if (buildItem.HasMetadata("DependentUpon"))
			{
				buildItem.RemoveMetadata("DependentUpon");
			}

			// Re-evaluates the project so the new item is visible to the next TryFindItemInProject
			// call.
			var i = project.EvaluatedItems;

			return buildItem;
		}

		public static bool AddReference(Project project, string reference)
		{
			if (string.IsNullOrEmpty(reference))
				throw new ArgumentException("refernceName can not be null");

			if (project == null)
				throw new ArgumentException("project can not be null");

			if (!HasReference(project, reference))
			{
				// A rooted path or .dll name counts as a file: C:\lib\Foo.dll becomes Reference
				// "Foo" with HintPath C:\lib\Foo.dll and Private False, while System.Data is added
				// as given.
				var isFile = Path.IsPathRooted(reference)
				             || string.Equals(".dll", Path.GetExtension(reference), StringComparison.OrdinalIgnoreCase);

				string refName = isFile ? Path.GetFileNameWithoutExtension(reference) : reference;

				BuildItem item = project.AddNewItem("Reference", refName);
				if (isFile)
				{
					item.SetMetadata("Private", bool.FalseString);
					item.SetMetadata("HintPath", reference);
				}

				project.MarkProjectAsDirty();
				return true;
			}

			return false;
		}

		private static bool HasReference(Project project, string reference)
		{
			List<BuildItem> items = new List<BuildItem>(project.GetEvaluatedItemsByName("Reference").ToArray());

			var references = new List<string>(items.Count + 1);
			foreach (BuildItem buildItem in items)
			{
				// Text from the first comma on is dropped and the name lower-cased, so
				// "System.Data, Version=..." matches "system.data"; the checked reference is
				// reduced the same way as in AddReference.
				string reference1 = buildItem.FinalItemSpec.ToLower();
				if (reference1.Contains(","))
					reference1 = reference1.Substring(0, reference1.IndexOf(","));

				if (!references.Contains(reference1))
					references.Add(reference1);
			}

			var isFile = Path.IsPathRooted(reference)
			             || string.Equals(".dll", Path.GetExtension(reference), StringComparison.OrdinalIgnoreCase);

			string refName = isFile ? Path.GetFileNameWithoutExtension(reference) : reference;
			if (references.Contains(refName.ToLower()))
				return true;

			return false;
		}

		public static void ChangeItemType(BuildItem item, string newItemType)
		{
			item.Name = newItemType;
		}

		public static bool AddCodeSmithImportIfNeeded(Project project)
		{
			foreach (Import import in project.Imports)
			{
				// Counts as present if it equals the computed path or is any file named
				// CodeSmith.targets, wherever it lives.
				if (import.ProjectPath.Equals(CodeSmithSafeImport, StringComparison.OrdinalIgnoreCase))
					return false;

				if (CodeSmithTargets.Equals(Path.GetFileName(import.ProjectPath), StringComparison.OrdinalIgnoreCase))
					return false;
			}

			project.AddNewImport(CodeSmithSafeImport, null);
			var t1 = project.EvaluatedProperties;
			var t2 = project.EvaluatedItems;

			return true;
		}

		private static string GetCodeSmithSafeImportPath()
		{
			string defaultRoot = "$(MSBuildExtensionsPath)";
			string programFilesMSBuild = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.ProgramFiles), "MSBuild");
			string importFile = Path.Combine(Path.Combine(programFilesMSBuild, "CodeSmith"), CodeSmithTargets);

			// Registry.GetValue returns importFile when the value is absent and null when the key
			// is absent; the ?? covers the second case.
			string safeImport = (Registry.GetValue(@"HKEY_LOCAL_MACHINE\SOFTWARE\Microsoft\VisualStudio\8.0\MSBuild\SafeImports", "CodeSmith", importFile) ?? importFile).ToString();
			// Writes the Program Files MSBuild folder as $(MSBuildExtensionsPath), e.g.
			// ...\MSBuild\CodeSmith\CodeSmith.targets becomes
			// $(MSBuildExtensionsPath)\CodeSmith\CodeSmith.targets; the match is case-sensitive.
			safeImport = safeImport.Replace(programFilesMSBuild, defaultRoot);

			return safeImport;
		}
	}
}
