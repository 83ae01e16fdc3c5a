/*
 * Builds the client's settings by layering several sources onto one Configuration object: assembly
 * attributes first, then the application's config section, then a settings file in isolated
 * storage. Each later source overwrites keys that an earlier one set. Defaults then fill only what
 * is still empty, and the queue path is expanded last. Any failure is logged and reported as a
 * false result instead of being thrown.
 */
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.IsolatedStorage;
using System.Linq;
using System.Reflection;
using System.Threading;
using System.Xml;
using CodeSmith.Core.Helpers;
using CodeSmith.Core.IO;
using CodeSmith.Core.Reflection;
using CodeSmith.Insight.Api.Logging;
using CodeSmith.Insight.Model;
using Configuration = CodeSmith.Insight.Client.Configuration.Configuration;

namespace CodeSmith.Insight.Client.Configuration
{
	internal static class ConfigurationReader
	{
		#region Configuration

		/// <summary>
		/// Returns true only if every step finishes. The order matters: each source overwrites the
		/// previous one's values, and ReadDefaults must follow all of them so it only fills gaps.
		/// IsDirty is cleared after all writes, so the object starts out unmodified once loading
		/// ends.
		/// </summary>
		public static bool Read(Configuration configuration)
		{
			try
			{
				ReadAttributes(configuration);
				ReadApplicationConfiguration(configuration);
				ReadSavedConfiguration(configuration);
				ReadDefaults(configuration);
				ExpandPaths(configuration);
				configuration.IsDirty = false;
				return true;
			}
			catch(Exception ex)
			{
				Logger.Error(typeof(ConfigurationReader), ex, "Error reading configuration.");
			}

			return false;
		}

		private static void ReadAttributes(Configuration configuration)
		{
			ReadAttribute(configuration);

			List<InsightSettingAttribute> settingAttributes = new List<InsightSettingAttribute>();
			GetSettingAttributes(settingAttributes);

			// Setting attributes are applied after the main attribute. When two share a name, the
			// one from the later assembly in GetAssemblies order wins.
			foreach (InsightSettingAttribute attribute in settingAttributes)
				if (!string.IsNullOrEmpty(attribute.Name))
					configuration[attribute.Name] = attribute.Value;
		}

		/// <summary>
		/// Tries the root assembly first, then falls back to the first assembly in GetAssemblies
		/// order that carries the attribute. The five values are copied as they are, even when
		/// empty, because nothing has been set before this step.
		/// </summary>
		private static void ReadAttribute(Configuration configuration)
		{
			InsightAttribute attribute = null;
			var assembly = AssemblyHelper.GetRootAssembly();
			if (assembly != null)
				attribute = GetAttribute(assembly);

			if (attribute == null)
			{
				var assemblies = AssemblyHelper.GetAssemblies();

				foreach (Assembly item in assemblies)
				{
					assembly = item;
					attribute = GetAttribute(assembly);
					if (attribute != null) break;
				}
			}

			if (attribute == null) return;

			if (assembly != null)
				Logger.Info(typeof(ConfigurationReader), "Found insight attribute in assembly '{0}'", assembly.FullName);

			configuration.ApiKey = attribute.ApiKey;
			configuration.QueuePath = attribute.QueuePath;
			configuration.ServerUrl = attribute.ServerUrl;
			configuration.EnableLogging = attribute.EnableLogging;
			configuration.LogPath = attribute.LogPath;
		}

		private static void GetSettingAttributes(ICollection<InsightSettingAttribute> settingAttributes)
		{
			var assemblies = AssemblyHelper.GetAssemblies();

			foreach (Assembly assembly in assemblies)
			{
				if (null == assembly) return;
				object[] attributes = assembly.GetCustomAttributes(typeof(InsightSettingAttribute), false);
				foreach (InsightSettingAttribute attribute in attributes.OfType<InsightSettingAttribute>())
				{
					settingAttributes.Add(attribute);
				}
			}
		}

		/// <summary>
		/// Returns null for a null assembly or one without the attribute. Only the first instance
		/// is used, and inherited attributes are not considered.
		/// </summary>
		private static InsightAttribute GetAttribute(Assembly assembly)
		{
			if (null == assembly) return null;
			object[] attributes = assembly.GetCustomAttributes(typeof(InsightAttribute), false);

			if (attributes.Length > 0)
				return attributes[0] as InsightAttribute;

			return null;
		}

		/// <summary>
		/// Non-empty strings in the section replace earlier values, but EnableLogging is always
		/// taken from the section, so it replaces whatever the attribute set. A configuration error
		/// is logged, and the values applied up to that point stay in place.
		/// </summary>
		private static void ReadApplicationConfiguration(Configuration configuration)
		{
			try
			{
				var section = GetApplicationConfiguration();
				if (section == null) return;

				if (!string.IsNullOrEmpty(section.ApiKey))
					configuration.ApiKey = section.ApiKey;

				if (!string.IsNullOrEmpty(section.QueuePath))
					configuration.QueuePath = section.QueuePath;

				if (!string.IsNullOrEmpty(section.ServerUrl))
					configuration.ServerUrl = section.ServerUrl;

				configuration.EnableLogging = section.EnableLogging;

				if (!string.IsNullOrEmpty(section.LogPath))
					configuration.LogPath = section.LogPath;

				if (section.Settings == null) return;

				foreach (NameValueConfigurationElement setting in section.Settings)
				{
					if(!string.IsNullOrEmpty(setting.Name))
						configuration[setting.Name] = setting.Value;
				}
			}
			catch (ConfigurationErrorsException ex)
			{
				Logger.Error(typeof (ConfigurationReader), ex, "Error getting InsightSection: " + ex.Message);
			}
		}

		/// <summary>
		/// Yields null when the section is missing, is of another type, or throws while loading.
		/// </summary>
		public static InsightSection GetApplicationConfiguration()
		{
			try
			{
				return ConfigurationManager.GetSection("codesmith.insight") as InsightSection;
			}
			catch (Exception ex)
			{
				Logger.Error(typeof (ConfigurationReader), ex, "Error getting InsightSection: " + ex.Message);
			}

			return null;
		}

		/// <summary>
		/// Makes at most two attempts to read the settings file, sleeping 100 ms after an
		/// IOException. The method returns after the first successful read; if both attempts fail,
		/// the configuration keeps its earlier values. Other exceptions end the attempts and are
		/// only logged.
		/// </summary>
		private static void ReadSavedConfiguration(Configuration configuration)
		{
			try
			{
				for (int i = 0; i < 2; i++)
				{
					using (var storageDirectory = new WorkingStorageDirectory(configuration.StoreId))
					{
						IsolatedStorageFileStream isoStream = null;

						try
						{
							isoStream = storageDirectory.ReadOnlyStream("Server.config");
							ReadStream(isoStream, configuration);
							return;
						}
						catch (IOException ex)
						{
							Logger.Error(typeof(ConfigurationReader), ex, "Error while reading settings from the configuration file: {0}", ex.Message);
							Thread.Sleep(100);
						}
						finally
						{
							// Runs on every attempt, including the one that returns on success.
							if (isoStream != null)
								isoStream.Close();
						}
					}
				}
			}
			catch (Exception ex)
			{
				Logger.Error(typeof(ConfigurationReader), ex, "Error while reading settings from the configuration file: {0}", ex.Message);
			}
		}

		/// <summary>
		/// Scans the XML for configuration and rule elements at any depth and skips every other
		/// node. A configuration element named A with text 1 sets configuration["A"] to "1". An
		/// element without a name is still consumed, then ignored.
		/// </summary>
		private static void ReadStream(Stream stream, Configuration configuration)
		{
			// Length will be 0 if the file is a new file
			if (stream.Length == 0) return;

			var rules = new List<ConfigurationRule>();

			using (var reader = XmlReader.Create(stream))
			{
				while (!reader.EOF)
				{
					if (reader.NodeType != XmlNodeType.Element || (reader.Name != "configuration" && reader.Name != "rule"))
					{
						reader.Read();
						continue;
					}

					switch (reader.Name)
					{
						case "configuration":
							var name = reader.GetAttribute("name");
							// This moves the reader past the element. The loop then continues
							// from the node it lands on.
							var value = reader.ReadElementContentAsString();

							if (string.IsNullOrEmpty(name)) continue;
							
							configuration[name] = value;
							break;
						case "rule":
							var ruleName = reader.GetAttribute("name");
							var ruleSet = reader.ReadElementContentAsString();

							// A rule without a name is dropped after its content has been read, so
							// the reader has already moved on.
							if (string.IsNullOrEmpty(ruleName)) continue;

							var rule = new ConfigurationRule
							{
								Name = ruleName,
								RuleSet = ruleSet
							};

							rules.Add(rule);
							break;
					}
				}
			}

			// Called with the collected list even when it is empty, but not for an empty file,
			// which returned early above.
			configuration.UpdateRules(rules);
		}

		/// <summary>
		/// Runs after every source, so a queue path from any of them is expanded exactly once.
		/// </summary>
		private static void ExpandPaths(Configuration configuration)
		{
			if (!string.IsNullOrEmpty(configuration.QueuePath))
				configuration.QueuePath = PathHelper.ExpandPath(configuration.QueuePath);
		}

		/// <summary>
		/// Runs after all sources, so a value is supplied only where none set one. A server URL
		/// beginning with the second host prefix, compared case-insensitively, is replaced with the
		/// default host. IgnoredStatusCodes gets its default only when no source defined the key at
		/// all, even as an empty value.
		/// </summary>
		private static void ReadDefaults(Configuration configuration)
		{
			if (string.IsNullOrEmpty(configuration.ServerUrl))
				configuration.ServerUrl = "http://app.report-host.example";

			if (configuration.ServerUrl.StartsWith("http://service.report-host.example", StringComparison.OrdinalIgnoreCase))
				configuration.ServerUrl = "http://app.report-host.example";

			if (!configuration.ContainsKey("IgnoredStatusCodes"))
				configuration["IgnoredStatusCodes"] = "404";
		}
		#endregion
	}
}
