/*
 * Holds the client's settings for talking to the Insight server, reading most values by key from
 * the ConfigurationBase store with a typed default, and sets up NLog logging. Create installs a
 * debug-output logger, fills a new instance through ConfigurationReader under a shared lock, then
 * adds a rolling file log when logging is enabled. ApplyResponse merges a new server reply's
 * values and rules into the instance and saves them through ConfigurationWriter under the same
 * lock, so reading and saving never overlap within the process.
 */
namespace CodeSmith.Insight.Client.Configuration
{
	using System;
	using System.Collections.Generic;
	using System.Linq;

	using CodeSmith.Core.Extensions;
	using CodeSmith.Core.Security;
	using CodeSmith.Insight.Model;

	using NLog;
	using NLog.Common;
	using NLog.Config;
	using NLog.Layouts;
	using NLog.Targets;

	public class Configuration : ConfigurationBase
	{
		/// <summary>
		/// Static, so every instance shares it; it guards both ConfigurationReader.Read in Create
		/// and ConfigurationWriter.Save in ApplyResponse.
		/// </summary>
		private static readonly object _saveLock = new object();
		internal const string FileName = "Server.config";

		private readonly List<ConfigurationRule> _rules = new List<ConfigurationRule>();

		private string _storeId;
		private string _authorizationHash;

		private Configuration()
		{
		}

		public string StoreId
		{
			get
			{
				// Derived from the first eight characters of ApiKey and cached; a key shorter than
				// eight characters makes Substring throw. With no ApiKey, "Insight" is returned
				// but not cached, so an ApiKey set later still takes effect.
				if (_storeId.IsNullOrEmpty() && this.ApiKey != null)
					_storeId = this.ApiKey.Substring(0, 8);

				return _storeId ?? "Insight";
			}
		}

		public int ProjectId { get { return GetInt32("ProjectId", 0); } }
		public string ServerUrl { get; internal set; }
		public string QueuePath { get; internal set; }
		public string ApiKey { get; internal set; }
		public bool EnableLogging { get; internal set; }
		public string LogPath { get; internal set; }

		public string AuthorizationHash
		{
			get
			{
				// Computed once from ServerUrl then ApiKey and cached; later changes to either do
				// not refresh it.
				if (string.IsNullOrEmpty(_authorizationHash))
				{
					HashBuilder hashBuilder = new HashBuilder();
					hashBuilder.Append(this.ServerUrl);
					hashBuilder.Append(this.ApiKey);
					_authorizationHash = hashBuilder.ToString();
				}

				return _authorizationHash;
			}
		}

		public bool IncludePrivateInformation { get; set; }

		public bool EnableAddScreenShot { get { return GetBoolean("EnableAddScreenShot", false); } }
		public bool EnableAddLoadedModules { get { return GetBoolean("EnableAddLoadedModules", true); } }
		public bool EnableAddRequestInfo { get { return GetBoolean("EnableAddRequestInfo", false); } }
		public bool EnableAddMachineInfo { get { return GetBoolean("EnableAddMachineInfo", true); } }
		public bool EnableAddUsageStats { get { return GetBoolean("EnableAddUsageStats", true); } }

		public int RecentHistoryLogLimit { get { return GetInt32("RecentHistoryLogLimit", 0); } }
		public int RetryCount { get { return GetInt32("RetryCount", 10); } }

		public string SupportEmail { get { return GetString("SupportEmail", string.Empty); } }

		public TimeSpan ConfigurationCacheDuration
		{
			get
			{
				// The stored value is in seconds; the default of one day is 86400 seconds.
				string key = "ConfigurationCacheSeconds";
				TimeSpan defaultDuration = TimeSpan.FromDays(1);
				double value = GetDouble(key, defaultDuration.TotalSeconds);
				return TimeSpan.FromSeconds(value);
			}
		}

		public TimeSpan ErrorSleepDuration
		{
			get
			{
				// The default of one hour is 3600 seconds.
				string key = "ErrorSleepSeconds";
				TimeSpan defaultDuration = TimeSpan.FromHours(1);
				double value = GetDouble(key, defaultDuration.TotalSeconds);
				return TimeSpan.FromSeconds(value);
			}
		}

		public ICollection<string> UserNamespaces { get { return GetStringCollection("UserNamespaces", string.Empty); } }
		/// <summary>
		/// Parsed by GetStringCollection, so a stored value replaces this whole default list rather
		/// than adding to it.
		/// </summary>
		public ICollection<string> UserCommonMethods { get { return GetStringCollection("UserCommonMethods", "DataContext.SubmitChanges,Entities.SaveChanges"); } }
		public ICollection<string> WrappedExceptionTypes { get { return GetStringCollection("WrappedExceptionTypes", "System.Web.HttpUnhandledException"); } }

		/// <summary>
		/// A read-only view over the live list, so callers see later UpdateRules changes but cannot
		/// edit the rules themselves.
		/// </summary>
		public ICollection<ConfigurationRule> Rules { get { return this._rules.AsReadOnly(); } }

		internal void UpdateRules(IEnumerable<ConfigurationRule> rules)
		{
			// Replaces rather than appends; a null sequence leaves the rule list empty.
			this._rules.Clear();

			if (rules != null)
				_rules.AddRange(rules);

			OnPropertyChanged("Rules");
			IsDirty = true;
		}

		private ICollection<string> GetStringCollection(string name, string defaultValue)
		{
			string value = this.GetString(name, defaultValue);

			if (string.IsNullOrEmpty(value))
				return new List<string>().AsReadOnly();

			// Example: "a, b;;c" splits to "a", " b", "c" and trims to a, b, c. An entry of only
			// spaces survives the split and becomes an empty string after trimming.
			string[] items = value.Split(new[] { ",", ";", Environment.NewLine }, StringSplitOptions.RemoveEmptyEntries);

			for (int i = 0; i < items.Length; i++)
				items[i] = items[i].Trim();

			var list = new List<string>(items);

			return list.AsReadOnly();
		}

		internal void ApplyResponse(ConfigurationResponse response)
		{
			// A reply that is not new leaves settings, rules and the saved store untouched.
			if (!response.IsNew)
				return;

			// Missing parts become empty collections, so Merge and Save get non-null inputs and an
			// empty rule set clears the current rules.
			IDictionary<string, string> configuration = response.Configuration ?? new ConfigurationDictionary();
			ICollection<ConfigurationRule> newRules = response.Rules ?? new ConfigurationRuleCollection();

			this.Merge(configuration);
			this.UpdateRules(newRules);

			// Saves the values received from the server, not the merged set held by this instance.
			lock (_saveLock)
				ConfigurationWriter.Save(this.StoreId, configuration, newRules);
		}

		public void Merge(IDictionary<string, string> dictionary)
		{
			// Each key overwrites any existing value; keys absent from the dictionary keep their
			// old values.
			foreach (var item in dictionary)
				this[item.Key] = item.Value;
		}

		internal static Configuration Create()
		{
			// Runs first so a debug-output logger exists while the configuration is being read.
			PreInitializeLogging();

			Configuration configuration = new Configuration();

			lock (_saveLock)
				ConfigurationReader.Read(configuration);

			InitializeLogging(configuration);

			return configuration;
		}

		internal static void PreInitializeLogging()
		{
			// Leaves any NLog configuration already in place alone.
			if (LogManager.Configuration != null)
				return;

			try
			{
				var loggingConfiguration = new LoggingConfiguration();

				var consoleTarget = new OutputDebugStringTarget { Layout = "${logger:shortName=true} ${message} ${exception:format=tostring}" };
				loggingConfiguration.AddTarget("output", consoleTarget);

				LoggingRule consoleRule = new LoggingRule("*", LogLevel.Debug, consoleTarget);
				loggingConfiguration.LoggingRules.Add(consoleRule);

				LogManager.Configuration = loggingConfiguration;
			}
			catch { }
		}

		internal static void InitializeLogging(Configuration configuration)
		{
			if (!configuration.EnableLogging)
				return;

			LoggingConfiguration loggingConfiguration = LogManager.Configuration ?? new LoggingConfiguration();

			// Returns if a file target already exists, so repeated calls do not add a second file
			// log.
			bool hasFileTarget = loggingConfiguration.AllTargets.Any(c => c is FileTarget);
			if (hasFileTarget)
				return;

			// Falls back from LogPath to QueuePath to the NLog ${basedir} layout.
			string logPath = configuration.LogPath;
			if (logPath.IsNullOrEmpty())
				logPath = configuration.QueuePath;
			if (logPath.IsNullOrEmpty())
				logPath = "${basedir}";

			if (!logPath.IsNullOrEmpty())
			{
				// Example: "C:\Logs\" becomes "C:/Logs", giving the file "C:/Logs/insight.log".
				logPath = logPath.Replace('\\', '/');
				if (logPath.EndsWith("/"))
					logPath = logPath.Substring(0, logPath.Length - 1);
			}

			FileTarget fileTarget = new FileTarget();
			fileTarget.FileName = logPath + "/insight.log";
			fileTarget.Layout = "${longdate} ${threadid:padding=4} ${level:uppercase=true:padding=5} ${logger} ${message} ${exception:format=tostring}";
			// Rolls the log daily with rolling numbering and keeps at most two archive files.
			fileTarget.ArchiveEvery = FileArchivePeriod.Day;
			fileTarget.ArchiveFileName = logPath + "/insight.{#}.log";
			fileTarget.ArchiveNumbering = ArchiveNumberingMode.Rolling;
			fileTarget.MaxArchiveFiles = 2;
			fileTarget.ConcurrentWrites = true;
			fileTarget.AutoFlush = true;

			loggingConfiguration.AddTarget("file", fileTarget);

			// Info and above go to the file, while the debug-output rule still takes Debug
			// messages.
			LoggingRule fileRule = new LoggingRule("*", LogLevel.Info, fileTarget);
			loggingConfiguration.LoggingRules.Add(fileRule);

			// Reassigning the configuration makes NLog apply the added target.
			LogManager.Configuration = loggingConfiguration;
		}
	}
}
