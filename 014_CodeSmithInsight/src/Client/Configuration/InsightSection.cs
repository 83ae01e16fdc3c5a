using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.IO.IsolatedStorage;

namespace CodeSmith.Insight.Client.Configuration
{
	/// <summary>
	/// The "codesmith.insight" section of the application's config file.
	/// </summary>
	public class InsightSection : ConfigurationSection
	{
		[ConfigurationProperty("apiKey")]
		public string ApiKey { get { return (string)this["apiKey"]; } }

		[ConfigurationProperty("serverUrl")]
		public string ServerUrl { get { return (string)this["serverUrl"]; } }

		[ConfigurationProperty("queuePath")]
		public string QueuePath { get { return (string)this["queuePath"]; } }

		[ConfigurationProperty("enableLogging", DefaultValue = false)]
		public bool EnableLogging { get { return (bool)this["enableLogging"]; } }

		[ConfigurationProperty("logPath")]
		public string LogPath { get { return (string)this["logPath"]; } }

		[ConfigurationProperty("settings")]
		public NameValueConfigurationCollection Settings { get { return (NameValueConfigurationCollection)this["settings"]; } }

		[ConfigurationProperty("customFields")]
		public NameValueConfigurationCollection CustomFields { get { return (NameValueConfigurationCollection)this["customFields"]; } }

		[ConfigurationProperty("tags")]
		public StringConfigurationCollection Tags { get { return (StringConfigurationCollection)this["tags"]; } }
	}

	public class NameValueConfigurationElement : StringConfigurationElement
	{
		[ConfigurationProperty("value")]
		public string Value
		{
			get { return (string)base["value"]; }
			set { base["value"] = value; }
		}
	}

	/// <summary>
	/// &lt;add name="..." value="..." /&gt; entries, enumerated as elements.
	/// </summary>
	public class NameValueConfigurationCollection : StringConfigurationCollection
	{
		protected override ConfigurationElement CreateNewElement()
		{
			return new NameValueConfigurationElement();
		}

		public new IEnumerator<NameValueConfigurationElement> GetEnumerator()
		{
			for (int i = 0; i < Count; i++)
				yield return (NameValueConfigurationElement)BaseGet(i);
		}
	}

	/// <summary>
	/// Assembly-level client settings, overridden by the config file's section.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class InsightAttribute : Attribute
	{
		public InsightAttribute(string apiKey)
		{
			ApiKey = apiKey;
		}

		public string ApiKey { get; private set; }
		public string ServerUrl { get; set; }
		public string QueuePath { get; set; }
		public bool EnableLogging { get; set; }
		public string LogPath { get; set; }
	}

	/// <summary>
	/// One named client setting given on an assembly.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly, AllowMultiple = true)]
	public sealed class InsightSettingAttribute : Attribute
	{
		public InsightSettingAttribute(string name, string value)
		{
			Name = name;
			Value = value;
		}

		public string Name { get; private set; }
		public string Value { get; private set; }
	}

	/// <summary>
	/// A folder of the user's isolated storage, named after the store id, for the client's own
	/// files (the saved server configuration, the local storage).
	/// </summary>
	internal class WorkingStorageDirectory : IDisposable
	{
		private readonly IsolatedStorageFile _storage = IsolatedStorageFile.GetUserStoreForAssembly();
		private readonly string _directory;

		public WorkingStorageDirectory(string name)
		{
			_directory = name;
			if (!_storage.DirectoryExists(name))
				_storage.CreateDirectory(name);
		}

		/// <summary>
		/// A missing file is created empty.
		/// </summary>
		public IsolatedStorageFileStream ReadOnlyStream(string fileName)
		{
			return new IsolatedStorageFileStream(Path.Combine(_directory, fileName), FileMode.OpenOrCreate, FileAccess.Read, FileShare.ReadWrite, _storage);
		}

		public IsolatedStorageFileStream ReadWriteStream(string fileName)
		{
			return new IsolatedStorageFileStream(Path.Combine(_directory, fileName), FileMode.OpenOrCreate, FileAccess.ReadWrite, FileShare.Read, _storage);
		}

		public void Dispose()
		{
			_storage.Dispose();
		}
	}
}
