/*
 * Holds the engine's settings as a lazily created single instance whose properties read and write
 * named values through the base class, with several paths and version markers kept in the
 * registry. The first read of Instance builds the object and runs Initialize. Initialize calls
 * Upgrade when the stored configuration version differs from the running build, and LoadDefaults
 * when settings are missing. LoadDefaults fills only values that are empty, and many getters pass
 * LoadDefaults to GetValue, so a static flag stops it from running inside itself. Static members
 * also resolve the per-user and shared configuration folders, and locate, extract or remove
 * license files; instance members also keep generated-line statistics.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Configuration;
using System.Drawing.Design;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Xml;
using System.Windows.Forms.Design;
using System.ComponentModel.Design;
using System.Xml.Serialization;
using CodeSmith.Engine.Design;
using ZaltaVex.Licensing.v5;
using CodeSmith.Engine.Utility;
using Microsoft.Win32;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Serialized to XML under this root element. The XmlElement and XmlArray attributes on the
	/// properties name the child elements, while values at run time go through the base class's
	/// named-value accessors.
	/// </summary>
	[XmlRoot("codeSmith")]
	public class Configuration : CachedConfiguration
	{
		/// <summary>
		/// Shared by every instance and set for the span of LoadDefaults, so a getter that hands
		/// LoadDefaults to GetValue while it is running returns without starting a second pass. It
		/// is volatile so each read sees the latest write from any thread.
		/// </summary>
		private static volatile bool _isLoadingDefaults;
		/// <summary>
		/// Caches the resolved per-user folder for the process; once it is non-empty, the getter
		/// returns it without touching the registry or the disk.
		/// </summary>
		private static string _userConfigurationDirectory;
		/// <summary>
		/// Same caching role for the shared, machine-wide configuration folder.
		/// </summary>
		private static string _applicationConfigurationDirectory;

		#region Static Properties

		/// <summary>
		/// Gets the user configuration directory.
		/// </summary>
		/// <value>The user configuration directory.</value>
		public static string UserConfigurationDirectory
		{
			get
			{
				if (!string.IsNullOrEmpty(_userConfigurationDirectory))
					return _userConfigurationDirectory;

				// RegistryUtil.Key can be null, in which case the registry value is skipped and
				// the folder is derived from special folders.
				using (RegistryKey key = RegistryUtil.Key)
				{
					if (key != null)
					{
						string userConfigurationDirectory = RegistryUtil.GetString(key, "Engine", "UserConfigurationDirectory");
						// A registered path is used only if that folder already exists; otherwise
						// the default location below is computed and written back, replacing the
						// stale value.
						if (!string.IsNullOrEmpty(userConfigurationDirectory) && Directory.Exists(userConfigurationDirectory))
						{
							_userConfigurationDirectory = userConfigurationDirectory;

							if (!Directory.Exists(_userConfigurationDirectory))
								Directory.CreateDirectory(_userConfigurationDirectory);

							return _userConfigurationDirectory;
						}						
					}
				}

				// The default base is the per-user local application data folder; when that comes
				// back blank, the all-users application data folder is used instead.
				string path = Environment.GetFolderPath(Environment.SpecialFolder.LocalApplicationData);
				if (String.IsNullOrEmpty(path.Trim()))
					path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);

				// The subfolder name includes the running version number, so each version gets its
				// own folder and settings of different versions stay apart.
				string directory = string.Format(@"CodeSmith\v{0}", VersionCheck.GetVersionNumber());
				_userConfigurationDirectory = Path.Combine(path, directory);

				if (!Directory.Exists(_userConfigurationDirectory))
					Directory.CreateDirectory(_userConfigurationDirectory);

				// Assigning through the private setter records the computed path in the registry,
				// so later runs read it back at the check above as long as the folder still
				// exists.
				UserConfigurationDirectory = _userConfigurationDirectory;

				return _userConfigurationDirectory;
			}
			// Only persists to the registry and leaves the cached field alone, which is why the
			// getter sets the field itself before calling this.
			private set
			{
				using (RegistryKey key = RegistryUtil.Key)
				{
					if (key != null)
						RegistryUtil.SetString(key, "Engine", "UserConfigurationDirectory", value);
				}
			}
		}

		/// <summary>
		/// Gets the application configuration directory.
		/// </summary>
		/// <value>The application configuration directory.</value>
		public static string ApplicationConfigurationDirectory
		{
			get
			{
				if (!string.IsNullOrEmpty(_applicationConfigurationDirectory))
					return _applicationConfigurationDirectory;

				using (RegistryKey key = RegistryUtil.Key)
				{
					if (key != null)
					{
						string userConfigurationDirectory = RegistryUtil.GetString(key, "Engine", "ApplicationConfigurationDirectory");
						// Unlike the per-user folder, a registered shared folder is accepted even
						// when it does not exist yet, and it is created on the spot.
						if (!string.IsNullOrEmpty(userConfigurationDirectory))
						{
							_applicationConfigurationDirectory = userConfigurationDirectory;

							if (!Directory.Exists(_applicationConfigurationDirectory))
								Directory.CreateDirectory(_applicationConfigurationDirectory);

							return _applicationConfigurationDirectory;
						}
					}
				}

				string directory = string.Format(@"CodeSmith\v{0}", VersionCheck.GetVersionNumber());

				// The default shared folder sits under the all-users application data folder,
				// again split by version number.
				string path = Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData);
				_applicationConfigurationDirectory = Path.Combine(path, directory);

				if (!Directory.Exists(_applicationConfigurationDirectory))
					Directory.CreateDirectory(_applicationConfigurationDirectory);

				// Persists the computed default back to the registry through the private setter.
				ApplicationConfigurationDirectory = _applicationConfigurationDirectory;

				return _applicationConfigurationDirectory;
			}
			private set
			{
				using (RegistryKey key = RegistryUtil.Key)
				{
					if (key != null)
						RegistryUtil.SetString(key, "Engine", "ApplicationConfigurationDirectory", value);
				}
			}
		}

		#endregion

		#region Private Members

		/// <summary>
		/// These three collections are fixed instances, and their setters copy items in rather than
		/// replacing the reference. Code that kept a collection from the getter therefore goes on
		/// seeing the current contents.
		/// </summary>
		private readonly MergeStrategyAliasCollection _mergeStrategyAliases = new MergeStrategyAliasCollection();
		private readonly LanguageRegionDefinitionCollection _languageRegionDefinitions = new LanguageRegionDefinitionCollection();
		private readonly PropertyDesignerMapCollection _propertyDesignerMaps = new PropertyDesignerMapCollection();
		/// <summary>
		/// Null until the ConditionalCompilation getter or setter first builds it from the stored
		/// delimited string.
		/// </summary>
		private DelimitedStringCollection _conditionalCompilation;
		/// <summary>
		/// Empty means not yet resolved; the CodeSmithBaseSampleDirectory getter fills it from the
		/// registry or a default.
		/// </summary>
		private string _baseSampleDirectory = string.Empty;
		/// <summary>
		/// Cache for GetApplicationDirectory; empty means not yet resolved.
		/// </summary>
		private string _applicationDirectory = string.Empty;

		#endregion

		#region Constructors

		/// <summary>
		/// Protected, so callers get an instance through the Instance property, which also runs
		/// Initialize.
		/// </summary>
		protected Configuration() { }

		#endregion

		#region Public Methods

		/// <summary>
		/// Gets the name prefix.
		/// </summary>
		/// <value>The name prefix.</value>
		protected override string NamePrefix
		{
			// Registry names are grouped under this prefix. Initialize and UpgradeRegistry count
			// values under it to tell whether any engine settings are stored.
			get { return "Engine"; }
		}

		/// <summary>
		/// Initializes the Configuration object.
		/// </summary>
		public override void Initialize()
		{
			bool isEmpty;
			using (RegistryKey key = RegistryUtil.Key)
			{
				// A missing registry key means nothing was ever stored, so the key is created and
				// the configuration is treated as empty.
				if (key == null)
				{
					RegistryUtil.CreateCodeSmithKey();
					isEmpty = true;
				}
				else
					isEmpty = (RegistryUtil.Count(key, NamePrefix) == 0);
			}

			// Even with registry values present, the configuration counts as empty when any of the
			// three default-filled collections has no items, so a partly written store is filled
			// again.
			if (!isEmpty)
				isEmpty = (MergeStrategyAliases.Count == 0 || LanguageRegionDefinitions.Count == 0 || PropertyDesignerMaps.Count == 0);

			// A version mismatch takes priority and the empty check is not acted on here. Upgrade
			// calls LoadDefaults only when the major or minor version changed.
			if (ConfigurationVersion != VersionCheck.GetShortBuild())
			{
				Upgrade();
			}
			else if (isEmpty)
			{
				LoadDefaults();
			}
		}

		/// <summary>
		/// Loads the configuration defaults.
		/// </summary>
		public override void LoadDefaults()
		{
			// Re-entry guard: the path getters and ConditionalCompilation hand LoadDefaults to
			// GetValue, and LoadDefaults reads those same properties.
			if (_isLoadingDefaults)
				return;

			_isLoadingDefaults = true;

			// Writes empty values to the registry names read by the two directory getters. Those
			// getters skip an empty registry value and then recompute and store the default. The
			// static caches are not cleared here, so paths this process has already resolved stay
			// in use.
			ApplicationConfigurationDirectory = string.Empty;
			UserConfigurationDirectory = string.Empty;

			// InsertRegion
			MergeStrategyAlias alias = new MergeStrategyAlias("InsertRegion", "CodeSmith.Engine.InsertRegionMergeStrategy,CodeSmith.Engine");
			// Each default is added only when the collection does not already contain it, so
			// repeated runs create no duplicates and entries the user added are kept.
			if (!MergeStrategyAliases.Contains(alias)) MergeStrategyAliases.Add(alias);

			// InsertClass
			alias = new MergeStrategyAlias("InsertClass", "CodeSmith.Engine.InsertClassMergeStrategy,CodeSmith.InsertClassMergeStrategy");
			if (!MergeStrategyAliases.Contains(alias)) MergeStrategyAliases.Add(alias);

			// PreserveRegions
			alias = new MergeStrategyAlias("PreserveRegions", "CodeSmith.Engine.PreserveRegionsMergeStrategy,CodeSmith.Engine");
			if (!MergeStrategyAliases.Contains(alias)) MergeStrategyAliases.Add(alias);

			// C#
			LanguageRegionDefinition region = new LanguageRegionDefinition();
			region.LanguageKeys.Add("C#");
			region.LanguageKeys.Add("CSharp");
			region.LanguageKeys.Add("CS");
			// Matches a line of optional spaces or tabs followed by #region; a name after
			// whitespace is captured up to the line end. Example: "    #region Fields\r\n"
			// captures the name Fields.
			region.RegionStartRegex = @"^[ \t]*#region(?:[ \t]+(?<name>[^\r\n]*))?\r?\n";
			region.RegionEndRegex = @"^[ \t]*#endregion.*\r?\n";
			if (!LanguageRegionDefinitions.Contains(region)) LanguageRegionDefinitions.Add(region);

			// VB.NET
			region = new LanguageRegionDefinition();
			region.LanguageKeys.Add("VB");
			region.LanguageKeys.Add("VB.NET");
			region.LanguageKeys.Add("VisualBasic");
			// VB regions quote their name, so only the text between the double quotes is captured,
			// and the keyword match ignores case. Example: #Region "Fields" captures Fields.
			region.RegionStartRegex = @"^[ \t]*#(?i:region)(?:[ \t]+""(?<name>[^\r\n""]*)"")?.*\r?\n";
			region.RegionEndRegex = @"^[ \t]*#(?i:end region).*\r?\n";
			if (!LanguageRegionDefinitions.Contains(region)) LanguageRegionDefinitions.Add(region);

			// T-SQL
			region = new LanguageRegionDefinition();
			region.LanguageKeys.Add("SQL");
			region.LanguageKeys.Add("T-SQL");
			// SQL regions are line comments. The # after -- is optional, and the end marker
			// accepts both endregion and end region. The name group takes everything after the
			// keyword, including any leading space.
			region.RegionStartRegex = @"^[ \t]*--#?(?i:region)(?<name>[^\r\n]*)?\r?\n";
			region.RegionEndRegex = @"^[ \t]*--#?(?i:end ?region).*\r?\n";
			if (!LanguageRegionDefinitions.Contains(region)) LanguageRegionDefinitions.Add(region);

			// XML/HTML
			region = new LanguageRegionDefinition();
			region.LanguageKeys.Add("XML");
			region.LanguageKeys.Add("HTML");
			// XML and HTML regions are comments on a line of their own. The lazy name group stops
			// before the trailing whitespace and the closing -->. Example: <!-- region Header -->
			// captures Header.
			region.RegionStartRegex = @"^[ \t]*<!--\s*(?i:region)\s*(?<name>.*?)?\s*-->[ \t]*\r?\n";
			region.RegionEndRegex = @"^[ \t]*<!--\s*(?i:end ?region).*?-->[ \t]*\r?\n";
			if (!LanguageRegionDefinitions.Contains(region)) LanguageRegionDefinitions.Add(region);

			// JavaScript
			region = new LanguageRegionDefinition();
			region.LanguageKeys.Add("JS");
			region.LanguageKeys.Add("JavaScript");
			region.LanguageKeys.Add("TypeScript");
			// Script regions use // comments; as with SQL, the captured name keeps any leading
			// space after the keyword.
			region.RegionStartRegex = @"^[ \t]*//\s*?(?i:region)(?<name>[^\r\n]*)?\r?\n";
			region.RegionEndRegex = @"^[ \t]*//\s*?(?i:end ?region).*\r?\n";
			if (!LanguageRegionDefinitions.Contains(region)) LanguageRegionDefinitions.Add(region);

			// Maps the schema type, by full and by short name, to a file picker editor and a
			// schema serializer, both referenced by their type full name.
			PropertyDesignerMap map = new PropertyDesignerMap();
			map.DataTypes.Add("System.Xml.Schema.XmlSchema");
			map.DataTypes.Add("XmlSchema");
			map.EditorType = typeof(XmlSchemaFilePicker).FullName;
			map.SerializerType = typeof(XmlSchemaSerializer).FullName;
			if (!PropertyDesignerMaps.Contains(map)) PropertyDesignerMaps.Add(map);
			
			DelimitedStringCollection defines = new DelimitedStringCollection();
			// Reads the stored define list, or the five-item default when nothing is stored, and
			// adds to ConditionalCompilation each default define the list lacks. When the stored
			// value lacks only CodeSmith80, only that one is added.
			defines.AddDelimited(GetValue<string>("ConditionalCompilation", "CodeSmith40|CodeSmith50|CodeSmith60|CodeSmith70|CodeSmith80"));
			if (!defines.Contains("CodeSmith40")) ConditionalCompilation.Add("CodeSmith40");
			if (!defines.Contains("CodeSmith50")) ConditionalCompilation.Add("CodeSmith50");
			if (!defines.Contains("CodeSmith60")) ConditionalCompilation.Add("CodeSmith60");
			if (!defines.Contains("CodeSmith70")) ConditionalCompilation.Add("CodeSmith70");
			if (!defines.Contains("CodeSmith80")) ConditionalCompilation.Add("CodeSmith80");

			// Each path default below is written only when no value is stored, so folders the user
			// chose survive. Upgrade blanks these first when the major or minor version changes,
			// so they are recomputed.
			if (String.IsNullOrEmpty(GetValue<string>("CodeSmithSampleDirectory")))
				CodeSmithSampleDirectory = Path.Combine(Path.Combine(CodeSmithBaseSampleDirectory, "Samples"), string.Format("v{0}", VersionCheck.GetVersionNumber()));

			if (String.IsNullOrEmpty(GetValue<string>("CodeSmithTemplatesDirectory")))
				CodeSmithTemplatesDirectory = Path.Combine(CodeSmithBaseSampleDirectory, "Templates");

			if (String.IsNullOrEmpty(GetValue<string>("CodeSmithMapsDirectory")))
				CodeSmithMapsDirectory = Path.Combine(CodeSmithBaseSampleDirectory, "Maps");

			if (String.IsNullOrEmpty(GetValue<string>("CodeSmithDataDirectory")))
				CodeSmithDataDirectory = Path.Combine(CodeSmithSampleDirectory, "Data");

			if (String.IsNullOrEmpty(GetValue<string>("TemplateCacheDirectory")))
				TemplateCacheDirectory = Path.Combine(UserConfigurationDirectory, "TemplateCache");

			if (String.IsNullOrEmpty(GetValue<string>("PropertySetCacheDirectory")))
				PropertySetCacheDirectory = Path.Combine(UserConfigurationDirectory, "PropertySetCache");

			if (String.IsNullOrEmpty(GetValue<string>("ProbingPath")))
				ProbingPath = "bin;AddIns;SchemaProviders";

			// Turned on only when no value is stored, so a user's choice survives every
			// LoadDefaults run, including the one after a major or minor upgrade.
			if (String.IsNullOrEmpty(GetValue<string>("CustomerExperienceImprovementProgram")))
				CustomerExperienceImprovementProgramEnabled = true;

			// Cleared at the end so later calls run the defaults again.
			_isLoadingDefaults = false;
		}

		/// <summary>
		/// Resets the configuration defaults.
		/// </summary>
		public override void ResetDefaults() { }

		/// <summary>
		/// Called when the configuration is loaded for the first time after an upgrade from a previous version.
		/// </summary>
		public override void Upgrade()
		{
			// Tries first to copy settings from an older version's registry key. Only when there
			// was nothing to copy is the older XML configuration file imported instead.
			if (!UpgradeRegistry())
				UpgradeFile<Configuration>("CodeSmithEngine.config");

			// A stored version that cannot be parsed leaves currentVersion null, which is handled
			// below as a full upgrade.
			Version currentVersion = null;
			try { currentVersion = new Version(ConfigurationVersion); }
			catch (ArgumentException) { }
			Version newVersion = new Version(VersionCheck.GetShortBuild());

			// upgrade version number
			ConfigurationVersion = VersionCheck.GetShortBuild();

			// Worked example: a stored 7.1 against a running 7.1 keeps all paths. A stored 7.1
			// against 8.0, or an unreadable stored version, blanks the six path settings and
			// reruns LoadDefaults, which finds them empty and recomputes them for the new version.
			if (!(currentVersion != null && currentVersion.Major == newVersion.Major && currentVersion.Minor == newVersion.Minor))
			{
				TemplateCacheDirectory = string.Empty;
				PropertySetCacheDirectory = string.Empty;
				CodeSmithSampleDirectory = string.Empty;
				CodeSmithTemplatesDirectory = string.Empty;
				CodeSmithMapsDirectory = string.Empty;
				CodeSmithDataDirectory = string.Empty;
				LoadDefaults();
			}
		}

		private bool UpgradeRegistry()
		{
			Version currentVersion = null;
			try { currentVersion = new Version(ConfigurationVersion); }
			catch (ArgumentException) { }

			// Nothing to migrate when the stored version is already at least the current one;
			// major and minor are each compared on their own.
			if (currentVersion != null && (currentVersion.Major >= VersionCheck.GetCurrentVersion().Major && currentVersion.Minor >= VersionCheck.GetCurrentVersion().Minor))
				return true;

			using (RegistryKey rootKey = RegistryUtil.RootKey)
			{
				List<Version> versions = new List<Version>();

				// Scans the version-named subkeys under the root key for older versions that hold
				// engine settings.
				foreach (string subKey in RegistryUtil.SubKeys(rootKey, string.Empty))
				{
					if (string.IsNullOrEmpty(subKey)) continue;

					// Keeps names 4 to 7 characters long or starting with v, such as "v7.0" or
					// "7.0.1"; other names are skipped before parsing.
					if (!((subKey.Length >= 4 && subKey.Length <= 7) || subKey.StartsWith("v"))) continue;

					Version version = null;
					// The leading v is stripped so "v7.0" parses as version 7.0; names that do not
					// parse are skipped.
					try { version = new Version(subKey.TrimStart('v')); }
					catch (ArgumentException) { }

					if (version == null) continue;
					// Keys for the current or a later version are never used as a source.
					if (version.Major >= VersionCheck.GetCurrentVersion().Major && version.Minor >= VersionCheck.GetCurrentVersion().Minor) continue;

					// A key with no values under the engine prefix has nothing to migrate and is
					// skipped.
					using (RegistryKey key = RegistryUtil.CreateSubKey(rootKey, subKey))
					{
						if (RegistryUtil.Count(key, NamePrefix) == 0)
							continue;

						key.Close();
					}

					versions.Add(version);
				}

				if (versions.Count != 0)
				{
					// Sorts newest first. Example: with v6.5 and v7.0 found and a running version
					// of 8.0, v7.0 is copied to v8.0.
					versions.Sort((x, y) => y.CompareTo(x));
					// Source and target key names use only major and minor, so a key found as
					// "7.0.1" is copied from v7.0.
					string sourceKey = string.Format("v{0}.{1}", versions[0].Major, versions[0].Minor);
					string targetKey = string.Format("v{0}.{1}", VersionCheck.GetCurrentVersion().Major, VersionCheck.GetCurrentVersion().Minor);

					RegistryUtil.CopySubKey(rootKey, sourceKey, targetKey);
					return true;
				}
			}

			// False tells Upgrade to fall back to importing the configuration file.
			return false;
		}

		#endregion

		#region Statistics Configuration

		/// <summary>
		/// Gets or sets a value indicating whether to track lines generated.
		/// </summary>
		/// <value><c>true</c> to track lines generated; otherwise, <c>false</c>.</value>
		[XmlElement("trackLinesGenerated")]
		[Description("Gets or sets a value indicating whether to track lines generated.")]
		[DefaultValue(true)]
		[Category("Statistics")]
		public bool TrackLinesGenerated
		{
			// Read through the base class's cached accessor with true as the default; the two cost
			// settings below use plain GetValue.
			get { return GetCachedValue<bool>("TrackLinesGenerated", true); }
			set { SetValue<bool>("TrackLinesGenerated", value); }
		}

		/// <summary>
		/// Gets or sets the number of lines generated.
		/// </summary>
		/// <value>The number of lines generated.</value>
		[XmlElement("linesGenerated")]
		[Description("Gets or sets a value indicating whether to track lines generated.")]
		[Category("Statistics")]
		[ReadOnly(true)]
		public Int64 LinesGenerated
		{
			// Running total that UpdateLinesGenerated adds to; it is 64-bit so it keeps
			// accumulating across many generations.
			get { return GetCachedValue<Int64>("LinesGenerated", 0); }
			set { SetValue<Int64>("LinesGenerated", value); }
		}

		/// <summary>
		/// Gets or sets the average lines per hour.
		/// </summary>
		/// <value>The average lines per hour.</value>
		[XmlElement("averageLinesPerHour")]
		[Description("Gets or sets the average lines per hour.")]
		[DefaultValue(50)]
		[Category("Statistics")]
		public int AverageLinesPerHour
		{
			// Divisor in GetHoursSaved; a value of zero makes GetHoursSaved return zero.
			get { return GetValue("AverageLinesPerHour", 50); }
			set { SetValue("AverageLinesPerHour", value); }
		}

		/// <summary>
		/// Gets or sets the average cost per hour.
		/// </summary>
		/// <value>The average cost per hour.</value>
		[XmlElement("averageCostPerHour")]
		[Description("Gets or sets the average cost per hour.")]
		[DefaultValue(60)]
		[Category("Statistics")]
		public decimal AverageCostPerHour
		{
			// Multiplier applied to the hours from GetHoursSaved.
			get { return GetValue("AverageCostPerHour", 60.0m); }
			set { SetValue("AverageCostPerHour", value); }
		}

		/// <summary>
		/// Updates the lines generated.
		/// </summary>
		/// <param name="generatedCode">The generated code.</param>
		public void UpdateLinesGenerated(string generatedCode)
		{
			// With tracking off, the stored total is left untouched.
			if (!TrackLinesGenerated)
				return;

			int totalLines = 0;
			// Stays true while the current line has held only whitespace, so blank lines and lines
			// of only spaces are not counted.
			bool whiteSpace = true;

			for (int i = 0; i < generatedCode.Length; i++)
			{
				// A line is counted when its terminator is reached and it held something other
				// than whitespace. In \r\n the \n follows a \r and is skipped, so each Windows
				// line ending counts once.
				if (generatedCode[i] == '\r' || generatedCode[i] == '\n')
				{
					if (i > 0 && generatedCode[i - 1] != '\r' && whiteSpace == false)
					{
						totalLines++;
					}
					whiteSpace = true;
				}
				// Runs after the terminator check. Because \r and \n are whitespace, the
				// terminator leaves the flag true for the next line.
				if (!Char.IsWhiteSpace(generatedCode[i])) whiteSpace = false;
			}
			// Worked example: "ab\r\n\r\ncd\n" adds 2, since the empty middle line is not counted.
			// Text without a final line break does not count its last line, so "x" adds 0.
			this.LinesGenerated += totalLines;
		}

		/// <summary>
		/// Gets the hours saved.
		/// </summary>
		/// <returns></returns>
		public decimal GetHoursSaved()
		{
			// Guards the division. Example: 500 lines at 50 lines per hour gives 10 hours.
			if (AverageLinesPerHour == 0) return 0;
			return ((decimal)LinesGenerated / (decimal)AverageLinesPerHour);

		}

		/// <summary>
		/// Gets the money saved.
		/// </summary>
		/// <returns></returns>
		public decimal GetMoneySaved()
		{
			// Example: 10 hours at the default rate of 60 per hour gives 600.
			return this.GetHoursSaved() * AverageCostPerHour;
		}

		#endregion

		/// <summary>
		/// Looks for the GUI assembly in the bin subfolder of the application folder first, then in
		/// the folder itself, and returns an empty string when neither exists.
		/// </summary>
		public string GetIconResourcePath()
		{
			string path = Path.Combine(ApplicationDirectory, "bin\\CodeSmith.Gui.dll");
			if (File.Exists(path))
				return path;
			path = Path.Combine(ApplicationDirectory, "CodeSmith.Gui.dll");
			return File.Exists(path) ? path : string.Empty;
		}

		#region General Configuration

		/// <summary>
		/// Gets the directory path where the CodeSmith binaries are located.
		/// </summary>
		/// <value>The directory path.</value>
		[Description("Gets or sets the application directory.")]
		[XmlElement("applicationDirectory")]
		[Category("Paths")]
		[Browsable(false)]
		[Editor(typeof (FolderNameEditor), typeof (UITypeEditor))]
		public string ApplicationDirectory
		{
			get
			{
				// Resolved once and then cached; it throws when no folder can be found.
				return GetApplicationDirectory();
			}
		}

		/// <summary>
		/// Gets or sets the merge strategy aliase list.
		/// </summary>
		/// <value>The merge strategy aliases.</value>
		[XmlArray("mergeStrategyAliasList")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlArrayItem("alias", typeof (MergeStrategyAlias))]
		[Editor(typeof (CollectionEditor), typeof (UITypeEditor))]
		[Category("Merge")]
		public MergeStrategyAliasCollection MergeStrategyAliases
		{
			get { return _mergeStrategyAliases; }
			set
			{
				// A null or empty assignment is ignored and the existing aliases are kept, unlike
				// the other two collection setters, which clear on null.
				if (value == null || value.Count == 0)
					return;

				// Assigning the collection to itself would otherwise clear it and then copy
				// nothing from the now-empty source.
				if (ReferenceEquals(_mergeStrategyAliases, value))
					return;

				_mergeStrategyAliases.Clear();

				foreach (MergeStrategyAlias mergeStrategyAlias in value)
					_mergeStrategyAliases.Add(mergeStrategyAlias);
			}
		}

		/// <summary>
		/// Gets or sets the language region list.
		/// </summary>
		/// <value>The language regions.</value>
		[XmlArray("languageRegionDefinitionList")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlArrayItem("languageRegionDefinitions", typeof (LanguageRegionDefinition))]
		[Editor(typeof (CollectionEditor), typeof (UITypeEditor))]
		[Category("Merge")]
		public LanguageRegionDefinitionCollection LanguageRegionDefinitions
		{
			get { return _languageRegionDefinitions; }
			set
			{
				// Same self-assignment guard: clearing first and then copying from the same
				// instance would leave it empty.
				if (ReferenceEquals(_languageRegionDefinitions, value))
					return;

				_languageRegionDefinitions.Clear();

				// Null clears the list and stops there.
				if (value == null)
					return;

				foreach (LanguageRegionDefinition languageRegionDefinition in value)
					_languageRegionDefinitions.Add(languageRegionDefinition);
			}
		}

		/// <summary>
		/// Gets or sets the property designer map list.
		/// </summary>
		/// <value>The property designer maps.</value>
		[XmlArray("propertyDesignerMapList")]
		[DesignerSerializationVisibility(DesignerSerializationVisibility.Content)]
		[XmlArrayItem("popertyDesignerMap", typeof (PropertyDesignerMap))]
		[Editor(typeof (CollectionEditor), typeof (UITypeEditor))]
		[Category("Property")]
		public PropertyDesignerMapCollection PropertyDesignerMaps
		{
			get { return _propertyDesignerMaps; }
			set
			{
				// Same pattern as above: assigning the collection to itself does nothing, and null
				// leaves the list empty.
				if (ReferenceEquals(_propertyDesignerMaps, value))
					return;

				_propertyDesignerMaps.Clear();

				if (value == null)
					return;

				foreach (PropertyDesignerMap propertyDesignerMap in value)
					_propertyDesignerMaps.Add(propertyDesignerMap);
			}
		}

		/// <summary>
		/// Gets or sets the conditional compilation statements for the compiler.
		/// </summary>
		/// <value>The conditional compilation statements.</value>
		[XmlArray("conditionalCompilation")]
		[XmlArrayItem("define", typeof (string))]
		[Description("Gets the conditional compilation statements for the compiler.")]
		[Category("Compile")]
		public DelimitedStringCollection ConditionalCompilation
		{
			get
			{
				// Built on first read from the stored delimited string; LoadDefaults and a
				// non-empty check are passed to the base GetValue along with the name.
				if (_conditionalCompilation == null)
					_conditionalCompilation = new DelimitedStringCollection(GetValue<string>("ConditionalCompilation", LoadDefaults, v => !string.IsNullOrEmpty(v)));

				return _conditionalCompilation;
			}
			set
			{
				if (ReferenceEquals(_conditionalCompilation, value))
					return;

				// The setter may run before any read, so the backing collection is created here
				// when needed.
				if (_conditionalCompilation == null)
					_conditionalCompilation = new DelimitedStringCollection();

				_conditionalCompilation.Clear();

				if (value == null)
					return;

				foreach (string s in value)
					_conditionalCompilation.Add(s);

				// Persists the copied list as one delimited string under the same name the getter
				// reads.
				SetValue("ConditionalCompilation", _conditionalCompilation.ToString());
			}
		}

		private string GetApplicationDirectory()
		{
			if (!string.IsNullOrEmpty(_applicationDirectory))
				return _applicationDirectory;

			Assembly configurationAssembly = typeof (Configuration).Assembly; 
			// When the assembly comes from the global assembly cache, its own folder is not used
			// and the registry lookup below decides.
			if (!configurationAssembly.GlobalAssemblyCache)
			{
				// The code base URI is turned into a local path, and its folder is passed to
				// ResolveApplicationDirectory, which may walk up two levels to find cs.exe.
				if (configurationAssembly.Location != null)
					_applicationDirectory = ResolveApplicationDirectory(Path.GetDirectoryName(new Uri(configurationAssembly.EscapedCodeBase).LocalPath));
			}

			// ResolveApplicationDirectory returns its input when it finds no cs.exe, so any
			// non-empty result here ends the search, even without cs.exe.
			if (!string.IsNullOrEmpty(_applicationDirectory))
				return _applicationDirectory;

			using (RegistryKey key = RegistryUtil.Key)
			{
				// Fallback: the installer's registered folder, accepted only when it exists and
				// contains cs.exe.
				bool exists = key != null && RegistryUtil.Exists(key, "Installer");
				if (exists)
				{
					string registeredDirectory = RegistryUtil.GetString(key, "Installer", "ApplicationDirectory");
					if (!string.IsNullOrEmpty(registeredDirectory) && Directory.Exists(registeredDirectory) && File.Exists(Path.Combine(registeredDirectory, "cs.exe")))
						return _applicationDirectory = registeredDirectory;
				}

				// Reached when the registry key is missing or the registered folder fails the
				// checks, so the ApplicationDirectory getter passes this exception on.
				throw new ApplicationException("Unable to resolve application directory");
			}
		}

		/// <summary>
		/// Checks the given folder, then its parent, then its grandparent for cs.exe, and returns
		/// the first folder that has it.
		/// </summary>
		private string ResolveApplicationDirectory(string path)
		{
			if (string.IsNullOrWhiteSpace(path))
				return path;

			// is this the application directory
			string exe = Path.Combine(path, "cs.exe");
			if (File.Exists(exe))
				return path;

			// FileInfo on a folder path gives that folder's parent as Directory. Example: for
			// C:\App\bin, Directory is C:\App, so an install with cs.exe in C:\App resolves to
			// C:\App.
			FileInfo directoryInfo = new FileInfo(path);
			// A root path has no parent, so the input is returned unchanged.
			if (directoryInfo.Directory == null)
				return path;

			// is this the bin folder
			exe = Path.Combine(directoryInfo.Directory.FullName, "cs.exe");
			if (File.Exists(exe))
				return directoryInfo.Directory.FullName;

			// is this the custom project folder
			if (directoryInfo.Directory.Parent != null)
			{
				// Two levels up, for an assembly loaded from a folder nested two deep inside the
				// install folder.
				exe = Path.Combine(directoryInfo.Directory.Parent.FullName, "cs.exe");
				if (File.Exists(exe))
					return directoryInfo.Directory.Parent.FullName.Trim();
			}

			// we do not know the application directory
			return path;
		}

		/// <summary>
		/// Gets or sets the CodeSmith base sample directory.
		/// </summary>
		/// <value>The base sample directory.</value>
		[Description("Gets or sets the CodeSmith base sample directory.")]
		[Category("Paths")]
		[Browsable(false)]
		[Editor(typeof (FolderNameEditor), typeof (UITypeEditor))]
		public string CodeSmithBaseSampleDirectory
		{
			get
			{
				if (!string.IsNullOrEmpty(_baseSampleDirectory))
					return _baseSampleDirectory;

				using (RegistryKey rootKey = RegistryUtil.RootKey)
				{
					if (rootKey != null)
					{
						// The base sample folder is stored at the registry root under an empty
						// subkey name, not under the engine prefix.
						string sampleDirectory = RegistryUtil.GetString(rootKey, string.Empty, "SampleDirectory");
						if (!string.IsNullOrEmpty(sampleDirectory))
							_baseSampleDirectory = sampleDirectory;
					}
				}

				if (String.IsNullOrEmpty(_baseSampleDirectory))
					CodeSmithBaseSampleDirectory = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"CodeSmith Generator");
				
				return _baseSampleDirectory;
			}

			set
			{
				if (_baseSampleDirectory == value)
					return;

				// An empty assignment resets to the default folder under the user's documents
				// folder rather than storing an empty path.
				_baseSampleDirectory = String.IsNullOrEmpty(value) ? Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.Personal), @"CodeSmith Generator") : value;

				using (RegistryKey rootKey = RegistryUtil.RootKey)
				{
					if (rootKey != null)
						RegistryUtil.SetString(rootKey, string.Empty, "SampleDirectory", _baseSampleDirectory);
				}
			}
		}

		/// <summary>
		/// Gets or sets the CodeSmith sample directory.
		/// </summary>
		/// <value>The sample directory.</value>
		[Description("Gets or sets the CodeSmith sample directory.")]
		[XmlElement("codeSmithSampleDirectory")]
		[Category("Paths")]
		[Editor(typeof (FolderNameEditor), typeof (UITypeEditor))]
		public string CodeSmithSampleDirectory
		{
			// Like the other path settings below, this passes LoadDefaults and a non-empty check
			// to GetValue along with the name.
			get { return GetValue<string>("CodeSmithSampleDirectory", LoadDefaults, v => !string.IsNullOrEmpty(v)); }
			set { SetValue("CodeSmithSampleDirectory", value); }
		}

		/// <summary>
		/// Gets or sets the maps directory.
		/// </summary>
		/// <value>The maps directory.</value>
		[Description("Gets or sets the maps directory.")]
		[XmlElement("codeSmithMapsDirectory")]
		[Category("Paths")]
		[Editor(typeof (FolderNameEditor), typeof (UITypeEditor))]
		public string CodeSmithMapsDirectory
		{
			get { return GetValue<string>("CodeSmithMapsDirectory", LoadDefaults, v => !string.IsNullOrEmpty(v)); }
			set { SetValue("CodeSmithMapsDirectory", value); }
		}

		/// <summary>
		/// Gets or sets the templates directory.
		/// </summary>
		/// <value>The templates directory.</value>
		[Description("Gets or sets the templates directory.")]
		[XmlElement("codeSmithTemplatesDirectory")]
		[Category("Paths")]
		[Editor(typeof (FolderNameEditor), typeof (UITypeEditor))]
		public string CodeSmithTemplatesDirectory
		{
			get { return GetValue<string>("CodeSmithTemplatesDirectory", LoadDefaults, v => !string.IsNullOrEmpty(v)); }
			set { SetValue("CodeSmithTemplatesDirectory", value); }
		}

		/// <summary>
		/// Gets or sets the data directory.
		/// </summary>
		/// <value>The data directory.</value>
		[Description("Gets or sets the data directory.")]
		[XmlElement("codeSmithDataDirectory")]
		[Category("Paths")]
		[Editor(typeof (FolderNameEditor), typeof (UITypeEditor))]
		public string CodeSmithDataDirectory
		{
			get { return GetValue<string>("CodeSmithDataDirectory", LoadDefaults, v => !string.IsNullOrEmpty(v)); }
			set { SetValue("CodeSmithDataDirectory", value); }
		}

		/// <summary>
		/// Gets or sets the template cache directory.
		/// </summary>
		/// <value>The template cache directory.</value>
		[Description("Gets or sets the template cache directory.")]
		[XmlElement("templateCacheDirectory")]
		[Category("Paths")]
		[Editor(typeof (FolderNameEditor), typeof (UITypeEditor))]
		public string TemplateCacheDirectory
		{
			get { return GetValue<string>("TemplateCacheDirectory", LoadDefaults, v => !string.IsNullOrEmpty(v)); }
			set { SetValue("TemplateCacheDirectory", value); }
		}

		/// <summary>
		/// Gets or sets the property set cache directory.
		/// </summary>
		/// <value>The property set cache directory.</value>
		[Description("Gets or sets the property set cache directory.")]
		[XmlElement("propertySetCacheDirectory")]
		[Category("Paths")]
		[Editor(typeof (FolderNameEditor), typeof (UITypeEditor))]
		public string PropertySetCacheDirectory
		{
			get { return GetValue<string>("PropertySetCacheDirectory", LoadDefaults, v => !string.IsNullOrEmpty(v)); }
			set { SetValue("PropertySetCacheDirectory", value); }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the Customer Experience Improvement Program is enabled.
		/// </summary>
		/// <value>The Customer Experience Improvement Program enabled.</value>
		[Description("Controls whether the Customer Experience Improvement Program is enabled.")]
		[DefaultValue(true)]
		[Category("Logging")]
		[Browsable(false)]
		public bool CustomerExperienceImprovementProgramEnabled
		{
			// Uses the same stored name that LoadDefaults checks, and LoadDefaults sets it to true
			// when nothing is stored.
			get { return GetValue<bool>("CustomerExperienceImprovementProgram", LoadDefaults); }
			set { SetValue("CustomerExperienceImprovementProgram", value); }
		}


		/// <summary>
		/// Gets or sets the assembly probing path.
		/// </summary>
		/// <value>The assembly probing path.</value>
		[Description("Gets or sets the semicolon delimited list of assembly probing paths. The path is relative to ApplicationDirectory.")]
		[XmlElement("probingPath")]
		[Category("Paths")]
		[Editor(typeof (FolderNameEditor), typeof (UITypeEditor))]
		public string ProbingPath
		{
			get { return GetValue<string>("ProbingPath", LoadDefaults); }
			set { SetValue("ProbingPath", value); }
		}

		#endregion

		#region Licensing Support

		/// <summary>
		/// File names used in the per-user configuration folder; the embedded license gets its own
		/// name, apart from the regular one.
		/// </summary>
		public const string LICENSE_FILE = "CodeSmith80.lic";
		public const string EMBEDDED_LICENSE_FILE = "CodeSmith80.embedded.lic";

		/// <summary>
		/// Set by SetLicenseAssembly; once true, IsEmbeddedEntryAssembly returns true whatever the
		/// entry assembly's name is.
		/// </summary>
		private static bool _hasEmbeddedLicense;

		private static bool ExtractEmbeddedLicense(string filePath, Assembly assembly)
		{
			// Needs both a target path and an assembly; without either it returns false and writes
			// nothing.
			if (!string.IsNullOrEmpty(filePath) && assembly != null)
			{
				if (assembly.FullName == null)
					return false;

				// Takes the simple name, the part of the full name before the first comma, and
				// looks for a resource named {simple name}.{LICENSE_FILE}.
				string name = assembly.FullName.Substring(0, assembly.FullName.IndexOf(','));
				try
				{
					string resource = string.Format("{0}.{1}", name, LICENSE_FILE);

					using (Stream stream = assembly.GetManifestResourceStream(resource))
					{
						// if it doesn't exist, it is possible that it is named incorrectly
						if (stream != null)
						{
							// When the resource is found, its bytes are written over any file
							// already at filePath.
							byte[] buffer = new byte[stream.Length];
							stream.Read(buffer, 0, buffer.Length);
							File.WriteAllBytes(filePath, buffer);
						}
					}
				}
				catch (Exception)
				{
					// Any failure while reading or writing reports false; a missing resource still
					// returns true below.
					return false;
				}
				return true;
			}
			return false;
		}

		public static void SetLicenseAssembly(Assembly assembly)
		{
			// The extraction target is the per-user configuration folder, which its getter creates
			// if needed.
			string filePath = Path.Combine(UserConfigurationDirectory, EMBEDDED_LICENSE_FILE);
			_hasEmbeddedLicense = ExtractEmbeddedLicense(filePath, assembly);
		}

		public static string GetLicenseDirectory()
		{
			// Always returns the per-user configuration folder; the steps below only make sure a
			// license file is present in it.
			string userDirectory = UserConfigurationDirectory;
			string embeddedLicensePath = Path.Combine(userDirectory, EMBEDDED_LICENSE_FILE);

			// Embedded license
			if (IsEmbeddedEntryAssembly)
			{
				// An extracted license already on disk is reused; otherwise the entry assembly's
				// resource is extracted again and checked.
				if (File.Exists(embeddedLicensePath))
					return userDirectory;

				// force license update
				ExtractEmbeddedLicense(embeddedLicensePath, Assembly.GetEntryAssembly());

				if (File.Exists(embeddedLicensePath))
					return userDirectory;
			}
			else
			{
				// A host that is not an embedding host removes a leftover embedded license file.
				if (File.Exists(embeddedLicensePath))
					File.Delete(embeddedLicensePath);
			}

			string userLicensePath = Path.Combine(userDirectory, LICENSE_FILE);
			if (File.Exists(userLicensePath))
				return userDirectory;

			// copy license files found in sibling directories
			try
			{
				// Copies regular license files found anywhere under the parent folder, which
				// includes other versions' folders, into this folder without overwriting existing
				// files.
				DirectoryInfo userDirectoryInfo = new DirectoryInfo(userDirectory);
				DirectoryInfo parentDirectoryInfo = userDirectoryInfo.Parent;

				foreach (var licenseFile in parentDirectoryInfo.GetFiles(LICENSE_FILE, SearchOption.AllDirectories))
				{
					string destFile = Path.Combine(userDirectoryInfo.FullName, licenseFile.Name);
					if (licenseFile.Directory != userDirectoryInfo && !File.Exists(destFile))
						licenseFile.CopyTo(destFile);
				}
			}
			catch { }

			// if its still not there, get it from the resources
			if (!File.Exists(userLicensePath))
			{
				// Last resort: the license bundled as a resource of this assembly is written to
				// the per-user folder.
				using (Stream stream = Assembly.GetExecutingAssembly().GetManifestResourceStream(string.Format("CodeSmith.Engine.{0}.embed", LICENSE_FILE)))
				{
					byte[] buffer = new byte[stream.Length];
					stream.Read(buffer, 0, buffer.Length);
					File.WriteAllBytes(userLicensePath, buffer);
				}
			}

			return userDirectory;
		}

		public static bool DeleteLicenseFiles()
		{
			// Starts true and turns false when any stray file cannot be deleted or the folder scan
			// fails.
			bool deleted = true;

			// remove any registered license
			try
			{
				// Each step has its own try, so a failure to deactivate does not stop the file
				// removal that follows. Errors other than the two license exceptions are written
				// to standard error.
				CodeSmithLicense.Deactivate(false);
			}
			catch (SecureLicenseException)
			{
				// no license at this location to deactivate, continue
			}
			catch (NoLicenseException)
			{
				// no license at this location to deactivate, continue
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.ToString());
			}

			// regardless of the above, remove the license file
			try
			{
				CodeSmithLicense.DeleteLicenseFile();
			}
			catch (SecureLicenseException)
			{
				// no license at this location, continue
			}
			catch (NoLicenseException)
			{
				// no license at this location, continue
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.ToString());
			}

			// remove any stray license files
			try
			{
				// GetLicenseDirectory can itself write a license file from resources when none is
				// present, and this loop then removes that file along with the others.
				string[] files = Directory.GetFiles(GetLicenseDirectory(), "*.lic");
				foreach (string file in files)
				{
					try
					{
						// Attributes are reset first so that a read-only license file can still be
						// deleted.
						File.SetAttributes(file, FileAttributes.Normal);
						File.Delete(file);
					}
					catch (Exception ex)
					{
						deleted = false;
						Console.Error.WriteLine(ex.ToString());
					}
				}

				// Also removes license files from the application folder; resolving that folder
				// can throw, which the outer catch turns into false.
				string[] files1 = Directory.GetFiles(Instance.ApplicationDirectory, "*.lic");
				foreach (string file in files1)
				{
					try
					{
						File.Delete(file);
					}
					catch (Exception ex)
					{
						deleted = false;
						Console.Error.WriteLine(ex.ToString());
					}
				}

				return deleted;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.ToString());
				return false;
			}
		}

		private static bool IsEmbeddedEntryAssembly
		{
			get
			{
				// A license assembly set through SetLicenseAssembly takes precedence over the name
				// check.
				if (_hasEmbeddedLicense)
					return true;

				string assemblyName = EntryAssemblyName;

				// Otherwise the entry assembly counts as an embedding host when its name is not
				// empty, does not start with the product prefix and is none of the four tool names
				// listed. Example: an entry assembly named MyTool gives true, and one named cs
				// gives false.
				return (
					!assemblyName.StartsWith("CodeSmith") &&
					assemblyName != "TemplateEditor" &&
					assemblyName != "cs" &&
					assemblyName != "csxsd" &&
					assemblyName != "csconfig" &&
					!string.IsNullOrEmpty(assemblyName)
					);
			}
		}

		private static string EntryAssemblyName
		{
			get
			{
				// GetEntryAssembly returns null when the process was not started from a managed
				// executable; the empty name then makes IsEmbeddedEntryAssembly false.
				if (Assembly.GetEntryAssembly() != null)
				{
					string fullName = Assembly.GetEntryAssembly().FullName;
					if (!string.IsNullOrEmpty(fullName))
						return fullName.Substring(0, fullName.IndexOf(','));
				}

				return string.Empty;
			}
		}

		#endregion

		/// <summary>
		/// Gets the instance.
		/// </summary>
		/// <value>The instance.</value>
		public static Configuration Instance
		{
			// The first read runs Nested's static constructor, which builds and initializes the
			// single instance.
			get { return Nested.Current; }
		}

		/// <summary>
		/// The runtime runs the static constructor once per app domain, on first use of Current,
		/// and serializes it across threads, so Initialize also runs once.
		/// </summary>
		private class Nested
		{
			internal static readonly Configuration Current;
			static Nested()
			{
				Current = new Configuration();
				// If Initialize throws here, the type initializer fails, and every later read of
				// Instance throws as well.
				Current.Initialize();
			}
		}
	}
}
