/*
 * Keeps a process-wide list of snippet mappings and answers lookups by alias and target file
 * extension, where each mapping ties an alias and its target extensions to a template file and
 * argument names. The single instance is built on first access through a nested holder whose
 * static constructor runs Initialize. Initialize makes sure the main Configuration exists,
 * upgrades when the stored version differs from the current short build, and seeds defaults when
 * the list is empty. LoadDefaults drops mappings that fail Validate. Then, for each language
 * folder under the samples directory, it replaces any mapping with the same alias and extension by
 * a fresh one. Find prefers an alias match whose extensions include the target's extension, and
 * FindSimilar lists mappings whose alias starts with a partial alias.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Xml.Serialization;
using System.IO;
using System.ComponentModel;

namespace CodeSmith.Engine
{
	public class ActiveSnippetConfiguration : ConfigurationBase
	{
		#region Static Memebers

		/// <summary>
		/// The holder's static constructor runs once, on the first read of InstanceHolder.Default,
		/// so construction and Initialize are deferred until Instance is first used.
		/// </summary>
		public static ActiveSnippetConfiguration Instance
		{
			get { return InstanceHolder.Default; }
		}

		private class InstanceHolder
		{
			internal static readonly ActiveSnippetConfiguration Default;
			static InstanceHolder()
			{
				Default = new ActiveSnippetConfiguration();
				// Initialize is called after the constructor has created _snippetMappings, which
				// Initialize and LoadDefaults read through SnippetMappings.
				Default.Initialize();
			}
		}

		#endregion

		/// <summary>
		/// Readonly: the setter copies items into this same collection instead of replacing it, so
		/// a reference obtained from the getter keeps seeing the current mappings.
		/// </summary>
		private readonly ActiveSnippetMappingCollection _snippetMappings;

		#region ctor

		public ActiveSnippetConfiguration()
		{
			_snippetMappings = new ActiveSnippetMappingCollection();
		}

		#endregion

		#region Public Members

		[XmlArray("activeSnippets")]
		[XmlArrayItem("activeSnippet", typeof (ActiveSnippetMapping))]
		public IList<ActiveSnippetMapping> SnippetMappings
		{
			get { return _snippetMappings; }
			set
			{
				// Assigning the collection to itself returns early; without this, Clear would
				// empty the source before the loop copies from it.
				if (_snippetMappings == value)
					return;

				_snippetMappings.Clear();

				// A null assignment leaves the list empty.
				if (value == null)
					return;

				foreach (ActiveSnippetMapping snippetMapping in value)
				{
					// Items already reported by Contains are skipped, so an entry repeated in
					// value is added once.
					if (!_snippetMappings.Contains(snippetMapping))
						_snippetMappings.Add(snippetMapping);
				}
			}
		}

		/// <summary>
		/// Falls back to the first alias match when no mapping lists the target's extension.
		/// </summary>
		public ActiveSnippetMapping Find(string alias, string targetExtension)
		{
			return Find(alias, targetExtension, false);
		}

		#endregion

		#region Private Members

		/// <summary>
		/// Example: with mappings cv(.cs) then cv(.vb), Find("CV", "Form1.vb") records cv(.cs) as
		/// firstMatch, rejects it on extension, and returns cv(.vb). For "x.ts", no mapping fits,
		/// so the result is cv(.cs), or null when exactMatchOnly is set.
		/// </summary>
		private ActiveSnippetMapping Find(string alias, string targetExtension, bool exactMatchOnly)
		{
			if (alias == null)
				throw new ArgumentNullException("alias");

			if (_snippetMappings == null || _snippetMappings.Count == 0)
				return null;

			// GetExtension reduces a file name or path to its dotted extension ("Form1.cs" gives
			// ".cs", and ".cs" stays ".cs"). A null target becomes empty, so the comparisons below
			// never see null.
			targetExtension = targetExtension == null ? string.Empty : Path.GetExtension(targetExtension);
			ActiveSnippetMapping firstMatch = null;

			foreach (ActiveSnippetMapping snippetMapping in _snippetMappings)
			{
				if (alias.Equals(snippetMapping.Alias, StringComparison.OrdinalIgnoreCase))
				{
					// The alias comparison ignores case. The first alias match is kept whether or
					// not its extension fits, which gives the fallback result.
					if (firstMatch == null)
						firstMatch = snippetMapping;

					if (!CheckTargetExtension(snippetMapping, targetExtension))
						continue;

					return snippetMapping;
				}
			}

			// The default seeding passes true here, so it only ever removes the mapping for that
			// exact alias and extension.
			if (exactMatchOnly)
				return null;

			return firstMatch;
		}

		/// <summary>
		/// An empty TargetExtensions never matches. Otherwise the value is split on ';', ',' or
		/// space, so ".cs; .vb" yields ".cs" and ".vb", and each piece is compared to the target
		/// case-insensitively.
		/// </summary>
		private static bool CheckTargetExtension(ActiveSnippetMapping activeSnippetMapping, string targetExtension)
		{
			if (string.IsNullOrEmpty(activeSnippetMapping.TargetExtensions))
				return false;

			var extensions = activeSnippetMapping.TargetExtensions.Split(new[] {';', ',', ' '}, StringSplitOptions.RemoveEmptyEntries);
			return Array.Exists(extensions, s => targetExtension.Equals(s.Trim(), StringComparison.OrdinalIgnoreCase));
		}

		/// <summary>
		/// Example with partial "bs" and ".cshtml": bsa is added; an exact "bs" that fits the
		/// extension then clears bsa and ends the scan with only bs. An exact match that does not
		/// fit is kept alongside the prefix matches.
		/// </summary>
		public IList<ActiveSnippetMapping> FindSimilar(string partialAlias, string targetExtension)
		{
			// In these cases the stored collection itself is returned, not a copy, so changes made
			// through the result change the configuration.
			if (_snippetMappings == null || _snippetMappings.Count == 0 || string.IsNullOrEmpty(partialAlias))
				return _snippetMappings;

			targetExtension = targetExtension == null ? string.Empty : Path.GetExtension(targetExtension);
			var snippetMappings = new BindingList<ActiveSnippetMapping>();

			foreach (ActiveSnippetMapping snippetMapping in _snippetMappings)
			{
				if (snippetMapping.Alias.Equals(partialAlias, StringComparison.OrdinalIgnoreCase))
				{
					if (CheckTargetExtension(snippetMapping, targetExtension))
					{
						snippetMappings.Clear();
						snippetMappings.Add(snippetMapping);
						break;
					}

					snippetMappings.Add(snippetMapping);
				}
				else if (snippetMapping.Alias.StartsWith(partialAlias, StringComparison.OrdinalIgnoreCase))
				{
					snippetMappings.Add(snippetMapping);
				}
			}

			return snippetMappings;
		}

		#endregion

		#region Overrides

		/// <summary>
		/// The base class uses this as the registry subkey name under which this section's Version
		/// is stored.
		/// </summary>
		protected override string NamePrefix { get { return "ActiveSnippet"; } }

		public override void Initialize()
		{
			// Reading Configuration.Instance forces the main configuration to exist before
			// LoadDefaults reads its CodeSmithSampleDirectory; EnsureInitialize itself does
			// nothing.
			Configuration.Instance.EnsureInitialize();
			// This is a plain string comparison with the current short build. Upgrade ends in
			// LoadDefaults, which stamps the version, so later starts skip this step.
			if (ConfigurationVersion != VersionCheck.GetShortBuild())
				Upgrade();

			// After an upgrade the list may already be filled. It stays empty only when no
			// template folder exists, and then seeding is tried again.
			if (SnippetMappings.Count == 0)
				LoadDefaults();
		}

		public override void LoadDefaults()
		{
			// ToArray materializes the invalid mappings first, so removing them does not modify
			// the collection while the Where query is still enumerating it.
			var removeList = SnippetMappings.Where(s => !s.Validate()).ToArray();
			foreach (ActiveSnippetMapping snippetMapping in removeList)
				SnippetMappings.Remove(snippetMapping);

			// The result has the form <SampleDirectory>\Templates\ActiveSnippets, with one
			// subfolder per language group below.
			string templateRootPath = Path.Combine(Path.Combine(Configuration.Instance.CodeSmithSampleDirectory, "Templates"), "ActiveSnippets");

			AddCSharpDefaults(Path.Combine(templateRootPath, "CSharp"));
			AddVbDefaults(Path.Combine(templateRootPath, "VisualBasic"));
			AddTypeScriptDefaults(Path.Combine(templateRootPath, "TypeScript"));
			// The HTML folder supplies the .cshtml mappings.
			AddCSharpWebDefaults(Path.Combine(templateRootPath, "HTML"));

			// The version is stamped only after every group has run, and it is written even when
			// no template folder existed.
			ConfigurationVersion = VersionCheck.GetShortBuild();
		}

		/// <summary>
		/// When the folder is missing, nothing is added. For each alias, the exact-match Find
		/// removes only the mapping for that alias with .cs, and a fresh one is appended, so edits
		/// to these defaults are overwritten while the same alias for other extensions is kept. The
		/// Arguments initializer adds names to the new mapping's own collection.
		/// </summary>
		private void AddCSharpDefaults(string templatePath)
		{
			if (!Directory.Exists(templatePath))
				return;

			SnippetMappings.Remove(Find("cv", ".cs", true));
			SnippetMappings.Add(new ActiveSnippetMapping
			                    	{
			                    		Alias = "cv",
			                    		TargetLanguage = "C#",
			                    		TargetExtensions = ".cs",
			                    		TemplateName = "CustomEvent",
			                    		TemplateFile = Path.Combine(templatePath, "CustomEvent.cst"),
			                    		Arguments = {"EventName", "Arguments"}
			                    	});

			SnippetMappings.Remove(Find("cx", ".cs", true));
			SnippetMappings.Add(new ActiveSnippetMapping
			                    	{
			                    		Alias = "cx",
			                    		TargetLanguage = "C#",
			                    		TargetExtensions = ".cs",
			                    		TemplateName = "CustomException",
			                    		TemplateFile = Path.Combine(templatePath, "CustomException.cst"),
			                    		Arguments = {"ClassName", "Arguments"}
			                    	});

			SnippetMappings.Remove(Find("te", ".cs", true));
			SnippetMappings.Add(new ActiveSnippetMapping
			                    	{
			                    		Alias = "te",
			                    		TargetLanguage = "C#",
			                    		TargetExtensions = ".cs",
			                    		TemplateName = "TableEnum",
			                    		TemplateFile = Path.Combine(templatePath, "TableEnum.cst"),
			                    		Arguments = {"SourceDatabase"}
			                    	});

			SnippetMappings.Remove(Find("tp", ".cs", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "tp",
									TargetLanguage = "C#",
									TargetExtensions = ".cs",
									TemplateName = "TableProperties",
									TemplateFile = Path.Combine(templatePath, "TableProperties.cst"),
									Arguments = { "SourceTable" }
								});
		}

		/// <summary>
		/// The VB group follows the same replace-then-add pattern, keyed on .vb. It therefore
		/// leaves the C# mappings for the same aliases in place.
		/// </summary>
		private void AddVbDefaults(string templatePath)
		{
			if (!Directory.Exists(templatePath))
				return;

			SnippetMappings.Remove(Find("cv", ".vb", true));
			SnippetMappings.Add(new ActiveSnippetMapping
			                    	{
			                    		Alias = "cv",
			                    		TargetLanguage = "VB",
			                    		TargetExtensions = ".vb",
			                    		TemplateName = "CustomEvent",
			                    		TemplateFile = Path.Combine(templatePath, "CustomEvent.cst"),
			                    		Arguments = {"EventName", "Arguments"}
			                    	});

			SnippetMappings.Remove(Find("cx", ".vb", true));
			SnippetMappings.Add(new ActiveSnippetMapping
			                    	{
			                    		Alias = "cx",
			                    		TargetLanguage = "VB",
			                    		TargetExtensions = ".vb",
			                    		TemplateName = "CustomException",
			                    		TemplateFile = Path.Combine(templatePath, "CustomException.cst"),
			                    		Arguments = {"ClassName", "Arguments"}
			                    	});

			SnippetMappings.Remove(Find("te", ".vb", true));
			SnippetMappings.Add(new ActiveSnippetMapping
			                    	{
			                    		Alias = "te",
			                    		TargetLanguage = "VB",
			                    		TargetExtensions = ".vb",
			                    		TemplateName = "TableEnum",
			                    		TemplateFile = Path.Combine(templatePath, "TableEnum.cst"),
			                    		Arguments = {"SourceDatabase"}
			                    	});

			SnippetMappings.Remove(Find("tp", ".vb", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "tp",
									TargetLanguage = "VB",
									TargetExtensions = ".vb",
									TemplateName = "TableProperties",
									TemplateFile = Path.Combine(templatePath, "TableProperties.cst"),
									Arguments = { "SourceTable" }
								});
		}

		/// <summary>
		/// A single TypeScript mapping is added, and only when the folder exists.
		/// </summary>
		private void AddTypeScriptDefaults(string templatePath)
		{
			if (!Directory.Exists(templatePath))
				return;

			SnippetMappings.Remove(Find("tsjtc", ".ts", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "tsjtc",
									TargetLanguage = "TypeScript",
									TargetExtensions = ".ts",
									TemplateName = "JsonToClasses",
									TemplateFile = Path.Combine(templatePath, "JsonToClasses.cst"),
									Arguments = { "ClassName", "Source" }
								});
		}
		/// <summary>
		/// These Bootstrap mappings are read from the HTML folder and keyed on .cshtml. Each one
		/// replaces only an earlier mapping with the same alias for .cshtml.
		/// </summary>
		private void AddCSharpWebDefaults(string templatePath)
		{
			if (!Directory.Exists(templatePath))
				return;

			SnippetMappings.Remove(Find("bsa", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bsa",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.Alert",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.Alert.cst"),
									Arguments = { "Title", "Message" }
								});

			SnippetMappings.Remove(Find("bsbc", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bsbc",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.Breadcrumbs",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.Breadcrumbs.cst"),
									Arguments = { "BreadCrumbs" }
								});

			SnippetMappings.Remove(Find("bsbd", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bsbd",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.ButtonDropdown",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.ButtonDropdown.cst"),
									Arguments = { "MenuItems", "IncludeDividers" }
								});

			SnippetMappings.Remove(Find("bsbg", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bsbg",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.ButtonGroup",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.ButtonGroup.cst"),
									Arguments = { "Buttons" }
								});

			SnippetMappings.Remove(Find("bsd", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bsd",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.Dropdown",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.Dropdown.cst"),
									Arguments = { "MenuItems", "IncludeDividers" }
								});

			SnippetMappings.Remove(Find("bsh", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bsh",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.Header",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.Header.cst"),
									Arguments = { "Header", "Content", "IncludeFooter" }
								});

			SnippetMappings.Remove(Find("bsj", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bsj",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.Jumbotron",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.Jumbotron.cst"),
									Arguments = { "Title", "Content" }
								});

			SnippetMappings.Remove(Find("bslg", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bslg",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.ListGroup",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.ListGroup.cst"),
									Arguments = { "ListGroupItems" }
								});

			SnippetMappings.Remove(Find("bsm", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bsm",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.Media",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.Media.cst"),
									Arguments = { "Source", "Title", "Description" }
								});

			SnippetMappings.Remove(Find("bspg", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bspg",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.Pagination",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.Pagination.cst"),
									Arguments = { "Start", "End" }
								});

			SnippetMappings.Remove(Find("bsp", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bsp",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.Progress",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.Progress.cst"),
									Arguments = { "PercentComplete" }
								});

			SnippetMappings.Remove(Find("bst", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bst",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.Tabs",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.Tabs.cst"),
									Arguments = { "Tabs" }
								});

			SnippetMappings.Remove(Find("bstb", ".cshtml", true));
			SnippetMappings.Add(new ActiveSnippetMapping
								{
									Alias = "bstb",
									TargetLanguage = "HTML",
									TargetExtensions = ".cshtml",
									TemplateName = "Bootstrap.Textbox",
									TemplateFile = Path.Combine(templatePath, "Bootstrap.Textbox.cst"),
									Arguments = { "ModelPropertyName", "IncludeHelpBlock" }
								});
		}

		/// <summary>
		/// This does not clear the list: mappings added by the user stay, and only invalid entries
		/// and the built-in aliases are replaced.
		/// </summary>
		public override void ResetDefaults()
		{
			LoadDefaults();
		}

		/// <summary>
		/// The deserialized Configuration is not used here. The call can delete an older
		/// CodeSmithStudio.config found in the user configuration directory, and LoadDefaults then
		/// refreshes the defaults and stamps the version.
		/// </summary>
		public override void Upgrade()
		{
			UpgradeFile<Configuration>("CodeSmithStudio.config");

			LoadDefaults();
		}

		#endregion
	}
}
