/*
 * Holds the console's command-line options as public fields that the argument parser fills from
 * their attributes. Each `/property` value is raw text. The `Properties` getter turns all of them
 * into a single name/value table on first read, using `ParseString`. That table is then kept, so
 * later changes to `Property` are not seen.
 */
using System.Collections;
using System.Text;
using CodeSmith.Core.CommandLine;
using SmartAssembly.Attributes;

namespace MelnoRix
{
	[DoNotObfuscate]
	public class ConsoleArguments
	{
		/// <summary>
		/// Cache for the parsed `/property` pairs; stays null until `Properties` is first read.
		/// </summary>
		private Hashtable _properties = null;

		/// <summary>
		/// Arguments given without a switch name are collected here as the project or input files.
		/// </summary>
		[DefaultArgument(ArgumentType.MultipleUnique, LongName="file", HelpText="Project file(s) to be used for output generation or file to be upgraded with the /upgrade argument.")]
		public string[] Files;
		
		/// <summary>
		/// Each entry is unparsed `name=value` text; `Properties` splits it.
		/// </summary>
		[Argument(ArgumentType.MultipleUnique, ShortName="p",LongName="property", HelpText=@"Assign a property value from the command line /property:<name>=<value>. Only property types which support conversion to and from string can be used.")]
		public string[] Property;
		
		[Argument(ArgumentType.AtMostOnce, ShortName="u", LongName="upgrade", HelpText=@"Used to upgrade custom tool and batch format files from previous versions of CodeSmith to CodeSmith Project files.  This will upgrade the specified file and save it to the name specified here. /upgrade=<output>")]
		public string Upgrade;

		[Argument(ArgumentType.AtMostOnce, ShortName="v", LongName="verbose", HelpText=@"Display verbose messages.", IsToggle=true)]
		public bool Verbose;

		[Argument(ArgumentType.AtMostOnce, ShortName="", LongName="debug", HelpText=@"Emit debugging information (allows attaching a debugger to a running template).", IsToggle=true)]
		public bool Debug;

		/// <summary>
		/// `ExecuteBatchFile` also keeps temp files when `Debug` is set, whatever this field says.
		/// </summary>
		[Argument(ArgumentType.AtMostOnce, ShortName="", LongName="tempfiles", HelpText=@"Keep temporary files (if debug is on then tempfiles will also be on).", IsToggle=true)]
		public bool TempFiles;

		[Argument(ArgumentType.AtMostOnce, ShortName="", LongName="nologo", HelpText=@"Suppress generator copyright message.")]
		public bool NoLogo;

		[Argument(ArgumentType.AtMostOnce, ShortName="", LongName="resetall", HelpText=@"Reset all configuration, samples and maps to their defaults.")]
		public bool ResetAll;

		[Argument(ArgumentType.AtMostOnce, ShortName="", LongName="resetconfig", HelpText=@"Reset configuration information to the defaults.")]
		public bool ResetConfig;

		[Argument(ArgumentType.AtMostOnce, ShortName="", LongName="resetlicense", HelpText=@"Reset licensing information in case you are having licensing issues.")]
		public bool ResetLicense;

		[Argument(ArgumentType.AtMostOnce, ShortName="", LongName="resetsamples", HelpText=@"Reset samples to the newest default versions.")]
		public bool ResetSamples;

		[Argument(ArgumentType.AtMostOnce, ShortName="", LongName="resetmaps", HelpText=@"Reset maps to the newest default versions.")]
		public bool ResetMaps;

		[Argument(ArgumentType.AtMostOnce, ShortName="", LongName="clearcache", HelpText=@"Clears all cached template and property entries from the cache.")]
		public bool ClearCache;

		#region Public Properties

		/// <summary>
		/// Built lazily from `Property`, then reused on every later read.
		/// </summary>
		internal Hashtable Properties
		{
			get
			{
				if (_properties == null)
				{
					_properties = new Hashtable();
					// All `/p` values feed one shared table, so the same name given twice makes
					// `Hashtable.Add` throw `ArgumentException`.
					foreach (string property in this.Property)
						ParseString(property, _properties);
				}

				return _properties;
			}
		}

		#endregion

		#region Internal Methods

		/// <summary>
		/// Splits text into pairs on unquoted `;`, with the first unquoted `=` separating key from
		/// value. Example: `a=1;b="x;y"` adds a→"1" and b→"x;y", because the quotes hide the inner
		/// `;` and are themselves dropped.
		/// </summary>
		internal static void ParseString(string keyValue, Hashtable properties)
		{
			if (string.IsNullOrEmpty(keyValue)) return;

			bool inBraces = false;
			bool isKey = true;

			StringBuilder key = new StringBuilder();
			StringBuilder value = new StringBuilder();

			for(int i=0; i< keyValue.Length; i++)
			{
				char c = keyValue[i];
				// Control characters are dropped wherever they appear, even inside quotes.
				if (char.IsControl(c))
					continue;

				if (c == '\"')
				{
					// A doubled quote skips its second character and falls through, so one literal
					// `"` is appended. At the final position the peek falls back to a space, so
					// that quote just toggles quoting.
					var peekChar = i < keyValue.Length - 1 ? keyValue[i + 1] : ' ';
					if (peekChar == '\"')
						i++;
					else
					{
						inBraces = !inBraces;
						continue;
					}
				}

				// Only the first unquoted `=` switches to the value, so `a=b=c` gives key "a" and
				// value "b=c".
				if (c == '=' && (!inBraces) && isKey)
					isKey = false;
				else if (c == ';' && (!inBraces))
				{
					// This adds a pair even when both parts are empty, so `;;` adds an empty key
					// (the second would be a duplicate and throw).
					properties.Add(key.ToString(), value.ToString());
					key.Length = 0;
					value.Length = 0;
					isKey = true;
				}
				else if (isKey)
					key.Append(c);
				else
					value.Append(c);
			}

			// Stores the last pair when it has no trailing `;`; text ending in `;` adds nothing
			// more here.
			if (key.Length > 0 || value.Length > 0)
				properties.Add(key.ToString(), value.ToString());
		}

		#endregion Internal Methods
	}
}
