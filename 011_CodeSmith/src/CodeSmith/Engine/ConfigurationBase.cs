/*
 * Base for configuration sections that keep their values in the registry, under a subkey named by
 * each subclass's NamePrefix and optionally nested under another subkey. Typed GetValue and
 * SetValue overloads dispatch on T: DateTime, bool, byte[], int and long go to matching
 * RegistryUtil calls, and every other type is stored as a string and converted back with
 * TypeHelper.ChangeType. One family of readers falls back to a default value and writes it back.
 * The other runs a callback expected to store the value, then reads again. UpgradeFile finds an
 * older XML config file of a given name near the user configuration directory and deserializes it
 * when the stored version is older.
 */
using System;
using System.Linq;
using System.Text;
using System.IO;
using System.Xml;
using System.Xml.Serialization;
using CodeSmith.Core;
using CodeSmith.Core.Component;
using CodeSmith.Core.Helpers;
using CodeSmith.Core.Scripting;
using Microsoft.Win32;
using CodeSmith.Engine.Utility;
using System.ComponentModel;

namespace CodeSmith.Engine
{
	public abstract class ConfigurationBase : IDisposable
	{
		/// <summary>
		/// Example: subKey "Editor" with NamePrefix "ActiveSnippet" gives "Editor\ActiveSnippet".
		/// </summary>
		private const string KeyFormat = @"{0}\{1}";

		#region Abstract Members
		protected abstract string NamePrefix { get; }

		public abstract void Initialize();

		public abstract void LoadDefaults();

		public abstract void ResetDefaults();

		public abstract void Upgrade();
		#endregion

		#region Properties

		[XmlAttribute("version")]
		[Browsable(false)]
		public string ConfigurationVersion
		{
			// A stored value that is empty or has no dot is rejected. In that case "0.0.0" is
			// returned and written back, for example when the stored value is "7".
			get { return GetValue("Version", "0.0.0", s => !string.IsNullOrEmpty(s) && s.Contains(".")); }
			set { SetValue("Version", value); }
		}

		#endregion

		#region Protected Methods

		protected virtual void SetValue<T>(string name, T value)
		{
			SetValue(String.Empty, name, value);
		}

		/// <summary>
		/// Dispatch uses the static type T, not the runtime type, so an int passed as object takes
		/// the string path. A null value makes ToString throw, and the catch stores null through
		/// SetString.
		/// </summary>
		protected virtual void SetValue<T>(string subKey, string name, T value)
		{
			if (typeof(T) == typeof(DateTime))
			{
				RegistryUtil.SetDateTime(RegistryUtil.Key, GetName(subKey), name, Convert.ToDateTime(value));
			}
			else if (typeof(T) == typeof(Boolean))
			{
				RegistryUtil.SetBoolean(RegistryUtil.Key, GetName(subKey), name, Convert.ToBoolean(value));
			}
			else if (typeof(T) == typeof(byte[]))
			{
				RegistryUtil.SetBinary(RegistryUtil.Key, GetName(subKey), name, (value as byte[]));
			}
			else if (typeof(T) == typeof(Int32))
			{
				RegistryUtil.SetDWORD(RegistryUtil.Key, GetName(subKey), name, Convert.ToInt32(value));
			}
			else if (typeof(T) == typeof(Int64))
			{
				RegistryUtil.SetQWORD(RegistryUtil.Key, GetName(subKey), name, Convert.ToInt64(value));
			}
			else
			{
				try
				{
					RegistryUtil.SetString(RegistryUtil.Key, GetName(subKey), name, value.ToString());
				}
				catch (NullReferenceException)
				{
					RegistryUtil.SetString(RegistryUtil.Key, GetName(subKey), name, null);
				}
			}
		}

		/// <summary>
		/// Because the default here is default(T), a missing value is never written back.
		/// </summary>
		protected T GetValue<T>(string name)
		{
			return GetValue(name, default(T), null);
		}

		protected virtual T GetValue<T>(string name, T defaultValue)
		{
			return GetValue(String.Empty, name, defaultValue, null);
		}

		protected virtual T GetValue<T>(string name, T defaultValue, Func<T, bool> expression)
		{
			return GetValue(String.Empty, name, defaultValue, expression);
		}

		protected virtual T GetValue<T>(string subKey, string name, T defaultValue)
		{
			return GetValue(subKey, name, defaultValue, null);
		}

		/// <summary>
		/// The typed branches ignore expression. For other types, the conversion happens outside
		/// the try, so only exceptions thrown by the predicate are swallowed; a missing value, a
		/// rejected value or a throwing predicate all fall through to the default.
		/// </summary>
		protected virtual T GetValue<T>(string subKey, string name, T defaultValue, Func<T, bool> expression)
		{
			if (typeof(T) == typeof(DateTime))
				return TypeHelper.ChangeType<T>(RegistryUtil.GetDateTime(RegistryUtil.Key, GetName(subKey), name, Convert.ToDateTime(defaultValue)));

			if (typeof(T) == typeof(Boolean))
				return TypeHelper.ChangeType<T>(RegistryUtil.GetBoolean(RegistryUtil.Key, GetName(subKey), name, Convert.ToBoolean(defaultValue)));

			if (typeof(T) == typeof(byte[]))
				return TypeHelper.ChangeType<T>(RegistryUtil.GetBinary(RegistryUtil.Key, GetName(subKey), name, defaultValue as byte[]));

			if (typeof(T) == typeof(Int32))
				return TypeHelper.ChangeType<T>(RegistryUtil.GetDWORD(RegistryUtil.Key, GetName(subKey), name, Convert.ToInt32(defaultValue)));

			if (typeof(T) == typeof(Int64))
				return TypeHelper.ChangeType<T>(RegistryUtil.GetQWORD(RegistryUtil.Key, GetName(subKey), name, Convert.ToInt64(defaultValue)));

			object returnValue;
			if (TryGetValue(subKey, name, out returnValue))
			{
				T castValue = TypeHelper.ChangeType<T>(returnValue);

				try
				{
					return expression == null || expression(castValue) ? castValue : defaultValue;
				}
				catch (Exception)
				{
				}
			}

			// The default is written back only when it differs from default(T). A rejected stored
			// value is therefore overwritten, while a null string default leaves the registry
			// unchanged.
			if (!Equals(defaultValue, default(T)))
				SetValue(subKey, name, defaultValue);

			return defaultValue;
		}

		/// <summary>
		/// An absent value is detected only as a null string result.
		/// </summary>
		private bool TryGetValue(string subKey, string name, out object returnValue)
		{
			returnValue = RegistryUtil.GetString(RegistryUtil.Key, GetName(subKey), name);
			return returnValue != null;
		}

		protected virtual T GetValue<T>(string name, Action defaultMethod)
		{
			return GetValue<T>(String.Empty, name, defaultMethod);
		}

		protected virtual T GetValue<T>(string name, Action defaultMethod, Func<T, bool> expression)
		{
			return GetValue(String.Empty, name, defaultMethod, expression);
		}

		protected virtual T GetValue<T>(string subKey, string name, Action defaultMethod)
		{
			return GetValue<T>(subKey, name, defaultMethod, null);
		}

		/// <summary>
		/// On a miss, defaultMethod is expected to store the value, and the value is then read
		/// again. A null callback yields default(T) and writes nothing.
		/// </summary>
		protected virtual T GetValue<T>(string subKey, string name, Action defaultMethod, Func<T, bool> expression)
		{
			if (typeof(T) == typeof(DateTime))
				return TypeHelper.ChangeType<T>(RegistryUtil.GetDateTime(RegistryUtil.Key, GetName(subKey), name));

			if (typeof(T) == typeof(Boolean))
				return TypeHelper.ChangeType<T>(RegistryUtil.GetBoolean(RegistryUtil.Key, GetName(subKey), name));

			if (typeof(T) == typeof(byte[]))
				return TypeHelper.ChangeType<T>(RegistryUtil.GetBinary(RegistryUtil.Key, GetName(subKey), name));

			if (typeof(T) == typeof(Int32))
				return TypeHelper.ChangeType<T>(RegistryUtil.GetDWORD(RegistryUtil.Key, GetName(subKey), name));

			if (typeof(T) == typeof(Int64))
				return TypeHelper.ChangeType<T>(RegistryUtil.GetQWORD(RegistryUtil.Key, GetName(subKey), name));

			object returnValue;
			if (TryGetValue(subKey, name, out returnValue))
			{
				T castValue = TypeHelper.ChangeType<T>(returnValue);
				try
				{
					if (expression == null || expression(castValue))
						return castValue;
				}
				catch (Exception)
				{
				}
			}

			if (defaultMethod == null)
				return default(T);

			defaultMethod();

			// The second read is not checked against expression.
			if (TryGetValue(subKey, name, out returnValue))
				return TypeHelper.ChangeType<T>(returnValue);

			return default(T);
		}

		private string GetName(string name)
		{
			if (String.IsNullOrEmpty(name))
				return NamePrefix;

			return string.Format(KeyFormat, name, NamePrefix);
		}

		/// <summary>
		/// Invalid version strings make the Version constructor throw, which the catch logs and
		/// turns into null. Example: if the current build is 8.0.3, a stored 8.0.0 passes the first
		/// check but the second returns null because major and minor are both not lower.
		/// </summary>
		protected T UpgradeFile<T>(string fileName) where T : class
		{
			try
			{
				var configVersion = new Version(this.ConfigurationVersion);
				var currentVersion = new Version(VersionCheck.GetShortBuild());
				if (configVersion.CompareTo(currentVersion) >= 0)
					return null;

				if (configVersion.Major >= VersionCheck.GetCurrentVersion().Major && configVersion.Minor >= VersionCheck.GetCurrentVersion().Minor)
					return null;

				FileInfo[] configs = GetConfigurationFiles(fileName);
				if (configs != null && configs.Length > 0)
				{
					// After the descending sort, the first file is the one whose full path sorts
					// highest.
					FileInfo config = configs[0];

					var xs = new XmlSerializer(typeof(T));

					T configuration;
					using (XmlReader reader = XmlReader.Create(config.FullName))
						configuration = xs.Deserialize(reader) as T;

					// Only a copy sitting directly in the user configuration directory is deleted;
					// copies in other folders remain.
					if (string.Equals(Configuration.UserConfigurationDirectory, config.DirectoryName, StringComparison.OrdinalIgnoreCase))
						config.Delete();

					return configuration;
				}
			}
			catch (Exception ex)
			{
                // Any failure is logged, and the method then returns null.
                string message = $"UpgradeFile<{typeof (T)}>('{fileName}') Exception Message: {ex}";
			    Logger.Log.Error(ex, message);
			}

			return null;
		}

		private FileInfo[] GetConfigurationFiles(string fileName)
		{
			// The search starts at the parent of the user configuration directory and recurses, so
			// sibling folders are included. The name is reduced to its file-name part first.
			DirectoryInfo parent = Directory.GetParent(Configuration.UserConfigurationDirectory);

			fileName = Path.GetFileName(fileName);

			if (parent == null || string.IsNullOrWhiteSpace(fileName))
				return new FileInfo[] {};

			FileInfo[] directories = parent.GetFiles(fileName, SearchOption.AllDirectories);
			if (directories.Length == 0)
				return new FileInfo[] {};

			// Sorted by full path in descending order, so for example a file under a folder named
			// 8.0 comes before one under 7.0.
			Array.Sort(directories, (fileInfo1, fileInfo2) => fileInfo2.FullName.CompareTo(fileInfo1.FullName));

			return directories;
		}

		public void EnsureInitialize()
		{
			// noop. used so configurations are loaded at start
		}

		public virtual void Dispose()
		{
		}
		#endregion
	}
}
