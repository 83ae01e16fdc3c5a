/*
 * Static helpers that read, write, copy, delete, count and search registry values and subkeys
 * under a key the caller passes in. A null key or a missing required name throws
 * ArgumentException. Other failures are reported through the shared static Message property
 * instead of being thrown: a failing call sets it to a text, and a successful one resets it to
 * null. The typed getters build on GetString: GetDWORD and GetQWORD parse its text, and GetBoolean
 * and GetDateTime use those. The setters mirror this, with SetBoolean going through SetDWORD and
 * SetDateTime through SetQWORD. Message is a single static, so it holds only the outcome of the
 * most recent call from any caller.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;

using Microsoft.Win32;

namespace CodeSmith.Engine.Utility
{
	/// <summary>
	/// Utility class to make manipulating the registry easier and safer.
	/// </summary>
	public static class RegistryUtil
	{
		/// <summary>
		/// Set by nearly every method: a failure text on failure, null on success. Read it
		/// immediately after the call, because the next call overwrites it.
		/// </summary>
		public static string Message { get; internal set; }

		/// <summary>
		/// Each access opens a new writable handle under HKEY_CURRENT_USER, which the caller must
		/// dispose. It is null if the key does not exist.
		/// </summary>
		public static RegistryKey RootKey
		{
			get { return Registry.CurrentUser.OpenSubKey("Software\\CodeSmith", true); }
		}

		/// <summary>
		/// Same as RootKey, but for the per-version subkey built from
		/// VersionCheck.GetVersionNumber(). CreateCodeSmithKey creates this key when it is missing.
		/// </summary>
		public static RegistryKey Key
		{
			get { return Registry.CurrentUser.OpenSubKey("Software\\CodeSmith\\v" + VersionCheck.GetVersionNumber(), true); }
		}

		#region Get...

		/// <summary>
		/// subKey may be empty but not null, while name must be non-empty. The value is returned
		/// through ToString, so a DWORD of 5 comes back as "5", which is what lets GetDWORD and
		/// GetQWORD parse it.
		/// </summary>
		public static string GetString(RegistryKey hiveKey, string subKey, string name, string defaultValue)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null || String.IsNullOrEmpty(name))
				throw new ArgumentException("SubKey or Name is missing a value.");

			object value;
			try
			{
				using (RegistryKey key = hiveKey.OpenSubKey(subKey))
				{
					if (key == null)
					{
						Message = "Cannot open the specified sub-key.";
						return defaultValue;
					}

					value = key.GetValue(name);
					if (value == null)
					{
						Message = "Cannot open the specified name.";
						return defaultValue;
					}

					key.Close();
				}
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return defaultValue;
			}

			Message = null;
			return value.ToString();
		}

		public static string GetString(RegistryKey hiveKey, string subKey, string name)
		{
			return GetString(hiveKey, subKey, name, null);
		}

		/// <summary>
		/// Calls GetString with a null default, so a missing value and unparsable text both end in
		/// defaultValue. For example, a string value "abc" fails TryParse and returns the default.
		/// A QWORD above Int32.MaxValue also fails to parse.
		/// </summary>
		public static int GetDWORD(RegistryKey hiveKey, string subKey, string name, int defaultValue)
		{
			string val = GetString(hiveKey, subKey, name);
			if (String.IsNullOrEmpty(val))
				return defaultValue;

			int parsedResult;
			if (Int32.TryParse(val, out parsedResult))
				return parsedResult;

			return defaultValue;
		}

		public static int GetDWORD(RegistryKey hiveKey, string subKey, string name)
		{
			return GetDWORD(hiveKey, subKey, name, 0);
		}

		/// <summary>
		/// Reads a QWORD through its decimal text from GetString. This is how GetDateTime reads the
		/// values that SetDateTime writes.
		/// </summary>
		public static long GetQWORD(RegistryKey hiveKey, string subKey, string name, long defaultValue)
		{
			string val = GetString(hiveKey, subKey, name);
			if (String.IsNullOrEmpty(val))
				return defaultValue;

			long parsedResult;
			if (Int64.TryParse(val, out parsedResult))
				return parsedResult;

			return defaultValue;
		}

		public static long GetQWORD(RegistryKey hiveKey, string subKey, string name)
		{
			return GetQWORD(hiveKey, subKey, name, 0);
		}

		/// <summary>
		/// Only exactly 1 counts as true, so a stored 2 gives false. The default is passed down as
		/// 1 or 0, so a missing value with defaultValue true comes back as 1 and therefore true.
		/// </summary>
		public static bool GetBoolean(RegistryKey hiveKey, string subKey, string name, bool defaultValue)
		{
			int value = GetDWORD(hiveKey, subKey, name, defaultValue ? 1 : 0);
			return (value == 1);
		}

		public static bool GetBoolean(RegistryKey hiveKey, string subKey, string name)
		{
			return GetBoolean(hiveKey, subKey, name, false);
		}

		/// <summary>
		/// Same open-and-read path as GetString, but the raw object is kept. If the stored value is
		/// not binary, for example a string, the 'as' cast yields null while Message is still reset
		/// to null.
		/// </summary>
		public static byte[] GetBinary(RegistryKey hiveKey, string subKey, string name, byte[] defaultValue)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null || String.IsNullOrEmpty(name))
				throw new ArgumentException("SubKey or Name is missing a value.");

			object value;
			try
			{
				using (RegistryKey key = hiveKey.OpenSubKey(subKey))
				{
					if (key == null)
					{
						Message = "Cannot open the specified sub-key.";
						return defaultValue;
					}

					value = key.GetValue(name);
					if (value == null)
					{
						Message = "Cannot open the specified value.";
						return defaultValue;
					}

					key.Close();
				}
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return defaultValue;
			}

			Message = null;
			return value as byte[];
		}

		public static byte[] GetBinary(RegistryKey hiveKey, string subKey, string name)
		{
			return GetBinary(hiveKey, subKey, name, null);
		}

		/// <summary>
		/// DateTime.ToBinary packs ticks and Kind into one long, which is stored as a QWORD. A
		/// missing value therefore decodes back to defaultValue exactly.
		/// </summary>
		public static DateTime GetDateTime(RegistryKey hiveKey, string subKey, string name, DateTime defaultValue)
		{
			var value = GetQWORD(hiveKey, subKey, name, defaultValue.ToBinary());

			return DateTime.FromBinary(value);
		}

		public static DateTime GetDateTime(RegistryKey hiveKey, string subKey, string name)
		{
			return GetDateTime(hiveKey, subKey, name, DateTime.MinValue);
		}

		/// <summary>
		/// Returns the CLR type the registry API gives for the value: string for REG_SZ, int for
		/// DWORD, long for QWORD and byte[] for binary. It returns null when the key or value
		/// cannot be read.
		/// </summary>
		public static Type GetValueType(RegistryKey hiveKey, string subKey, string name)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null || String.IsNullOrEmpty(name))
				throw new ArgumentException("SubKey or Name is missing a value.");

			object result;
			try
			{
				using (RegistryKey key = hiveKey.OpenSubKey(subKey))
				{
					if (key == null)
					{
						Message = "Cannot open the specified sub-key.";
						return null;
					}

					result = key.GetValue(name);
					if (result == null)
					{
						Message = "Cannot retrieve the type of the specified value.";
						return null;
					}

					key.Close();
				}
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return null;
			}

			Message = null;
			return result.GetType();
		}

		#endregion

		#region Set...

		/// <summary>
		/// A missing subkey path is created. An empty subKey writes directly on hiveKey, and a null
		/// value is stored as an empty string.
		/// </summary>
		public static void SetString(RegistryKey hiveKey, string subKey, string name, string value)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null || String.IsNullOrEmpty(name))
				throw new ArgumentException("SubKey, Name is missing a value.");

			if (value == null)
				value = String.Empty;

			try
			{
				RegistryKey key = hiveKey;
				if (!String.IsNullOrEmpty(subKey))
					key = hiveKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

				if (key == null)
				{
					Message = "Cannot create or open the specified sub-key.";
					return;
				}

				key.SetValue(name, value, RegistryValueKind.String);
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return;
			}

			Message = null;
		}

		/// <summary>
		/// Writes value as a 32-bit DWORD; an empty subKey targets hiveKey itself.
		/// </summary>
		public static void SetDWORD(RegistryKey hiveKey, string subKey, string name, int value)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null || String.IsNullOrEmpty(name))
				throw new ArgumentException("SubKey or Name is missing a value.");

			try
			{
				RegistryKey key = hiveKey;
				if (!String.IsNullOrEmpty(subKey))
					key = hiveKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

				if (key == null)
				{
					Message = "Cannot create or open the specified sub-key.";
					return;
				}

				key.SetValue(name, value, RegistryValueKind.DWord);
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return;
			}

			Message = null;
		}

		/// <summary>
		/// Writes value as a 64-bit QWORD. SetDateTime relies on this to store DateTime.ToBinary
		/// output.
		/// </summary>
		public static void SetQWORD(RegistryKey hiveKey, string subKey, string name, long value)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null || String.IsNullOrEmpty(name))
				throw new ArgumentException("SubKey or Name is missing a value.");

			try
			{
				RegistryKey key = hiveKey;
				if (!String.IsNullOrEmpty(subKey))
					key = hiveKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

				if (key == null)
				{
					Message = "Cannot create or open the specified sub-key.";
					return;
				}

				key.SetValue(name, value, RegistryValueKind.QWord);
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return;
			}

			Message = null;
		}

		/// <summary>
		/// Stores true as 1 and false as 0, which matches GetBoolean's test for exactly 1.
		/// </summary>
		public static void SetBoolean(RegistryKey hiveKey, string subKey, string name, bool value)
		{
			SetDWORD(hiveKey, subKey, name, value ? 1 : 0);
		}

		/// <summary>
		/// A null array is stored as an empty binary value.
		/// </summary>
		public static void SetBinary(RegistryKey hiveKey, string subKey, string name, byte[] value)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null || String.IsNullOrEmpty(name))
				throw new ArgumentException("SubKey or Name is missing a value.");

			if (value == null)
				value = new byte[0];

			try
			{
				RegistryKey key = hiveKey;
				if (!String.IsNullOrEmpty(subKey))
					key = hiveKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

				if (key == null)
				{
					Message = "Cannot create or open the specified sub-key.";
					return;
				}

				key.SetValue(name, value, RegistryValueKind.Binary);
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return;
			}

			Message = null;
		}

		public static void SetDateTime(RegistryKey hiveKey, string subKey, string name, DateTime value)
		{
			SetQWORD(hiveKey, subKey, name, value.ToBinary());
		}

		#endregion

		#region Key related methods: Create, Delete, Rename, Copy, Count

		/// <summary>
		/// The returned key is open for read and write, and the caller owns it. It is null on
		/// failure, with the reason in Message.
		/// </summary>
		public static RegistryKey CreateSubKey(RegistryKey hiveKey, string subKey)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (String.IsNullOrEmpty(subKey))
				throw new ArgumentException("SubKey is missing a value.");

			RegistryKey result;
			try
			{
				result = hiveKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

				if (result == null)
				{
                    Message = "Cannot create the specified sub-key.";
					return null;
				}
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return null;
			}

			Message = null;
			return result;
		}

		/// <summary>
		/// Removes subKey and everything beneath it. A subkey that does not exist makes the
		/// registry API throw, which ends up in Message.
		/// </summary>
		public static void DeleteSubKeyTree(RegistryKey hiveKey, string subKey)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (String.IsNullOrEmpty(subKey))
				throw new ArgumentException("SubKey is missing a value.");

			try
			{
				hiveKey.DeleteSubKeyTree(subKey);
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return;
			}

			Message = null;
		}

		/// <summary>
		/// The subkey is opened writable so the value can be removed. A value that does not exist
		/// makes DeleteValue throw, which is reported through Message.
		/// </summary>
		public static void DeleteValue(RegistryKey hiveKey, string subKey, string name)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null || String.IsNullOrEmpty(name))
				throw new ArgumentException("SubKey or Name is missing a value.");

			try
			{
				using (RegistryKey key = hiveKey.OpenSubKey(subKey, true))
				{
					if (key == null)
					{
						Message = "Cannot open the specified sub-key.";
						return;
					}

					key.DeleteValue(name);

					key.Close();
				}
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return;
			}

			Message = null;
		}

		public static RegistryKey RenameSubKey(RegistryKey hiveKey, string subKey, string destinationSubKey)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null || destinationSubKey == null)
				throw new ArgumentException("SubKey or NewSubKey is missing a value.");

			// The source tree is deleted only when the copy succeeded, so a failed copy keeps the
			// original.
			RegistryKey result = CopySubKey(hiveKey, subKey, destinationSubKey);
			if (result != null)
				DeleteSubKeyTree(hiveKey, subKey);

			return result;
		}

		/// <summary>
		/// Returns an open handle to the destination key on success. It returns null when the
		/// source cannot be opened or copying throws.
		/// </summary>
		public static RegistryKey CopySubKey(RegistryKey hiveKey, string subKey, string destinationSubKey)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null || destinationSubKey == null)
				throw new ArgumentException("SubKey or NewSubKey is missing a value.");

            RegistryKey destinationHiveKey = CreateSubKey(hiveKey, destinationSubKey);

			try
			{
				using (RegistryKey key = hiveKey.OpenSubKey(subKey, true))
				{
					if (key == null)
					{
						Message = "Cannot open the specified sub-key.";
						return null;
					}

					// The recursive copy receives its own destination handle from a second
					// CreateSubKey call and closes it when done. destinationHiveKey stays open for
					// the caller.
					CopyHiveKeyRecursively(key, CreateSubKey(hiveKey, destinationSubKey));

					key.Close();
				}
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return null;
			}

			Message = null;
			return destinationHiveKey;
		}

		/// <summary>
		/// Copies every value with its original kind, for example keeping a DWORD a DWORD, then
		/// repeats for each child key. It closes destinationHiveKey at the end, so the caller's
		/// handle is consumed.
		/// </summary>
		private static void CopyHiveKeyRecursively(RegistryKey hiveKey, RegistryKey destinationHiveKey)
		{
			foreach (string valueName in hiveKey.GetValueNames())
			{
				object valueData = hiveKey.GetValue(valueName);
				RegistryValueKind valueKind = hiveKey.GetValueKind(valueName);
				destinationHiveKey.SetValue(valueName, valueData, valueKind);
			}

			foreach (string subKeyName in hiveKey.GetSubKeyNames())
			{
				// Children of the source are opened through CreateSubKey, which opens them
				// writable, and the matching destination child is created with the same name.
				using (RegistryKey sourceSubKey = CreateSubKey(hiveKey, subKeyName))
				using (RegistryKey destSubKey = CreateSubKey(destinationHiveKey, subKeyName))
				{
					CopyHiveKeyRecursively(sourceSubKey, destSubKey);
					destSubKey.Close();
					sourceSubKey.Close();
				}
			}

			destinationHiveKey.Close();
		}

		public static int Count(RegistryKey hiveKey, string subKey)
		{
			return Count(hiveKey, subKey, false);
		}

		/// <summary>
		/// useSubKeyCount selects SubKeyCount instead of ValueCount. A missing subkey returns 0,
		/// and if the registry throws, result stays 0.
		/// </summary>
		public static int Count(RegistryKey hiveKey, string subKey, bool useSubKeyCount)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null)
				throw new ArgumentException("SubKey is missing a value.");

			int result = 0;

			try
			{
				using (RegistryKey key = hiveKey.OpenSubKey(subKey))
				{
					if (key == null)
					{
						Message = "Cannot open the specified sub-key.";
						return 0;
					}

					result = (useSubKeyCount) ? key.SubKeyCount : key.ValueCount;

					key.Close();
				}
			}
			catch (Exception ex)
			{
				Message = ex.Message;
			}

			Message = null;
			return result;
		}

		#endregion

		#region Exists

		public static bool Exists(RegistryKey hiveKey)
		{
			return Exists(hiveKey, String.Empty);
		}

		public static bool Exists(RegistryKey hiveKey, string subKey)
		{
			return Exists(hiveKey, subKey, String.Empty);
		}

		/// <summary>
		/// A null hiveKey or subKey returns false instead of throwing. An empty name checks only
		/// that the subkey opens, while a non-empty name also requires that value to exist.
		/// </summary>
		public static bool Exists(RegistryKey hiveKey, string subKey, string name)
		{
			if (hiveKey == null || subKey == null)
				return false;

			try
			{
				using (RegistryKey key = hiveKey.OpenSubKey(subKey))
				{
					if (key == null)
					{
						Message = "Cannot open the specified sub-key.";
						return false;
					}

					if (!String.IsNullOrEmpty(name))
					{
						object value = key.GetValue(name);
						if (value == null)
						{
							Message = "Cannot open the specified name.";
							return false;
						}
					}

					key.Close();
				}
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return false;
			}

			Message = null;
			return true;
		}

		#endregion

		#region Find

		/// <summary>
		/// Checks the named value on subKey itself, then on each direct child that has values,
		/// comparing its text with value as an ordinal, case-sensitive string. The result is the
		/// matching path relative to hiveKey, or null. For example, a match in child "B" under "A"
		/// returns "A\B". With no null check on hiveKey, a null key fails inside the try and is
		/// reported through Message.
		/// </summary>
		public static string Find(RegistryKey hiveKey, string subKey, string name, string value)
		{
			if (String.IsNullOrEmpty(name))
				throw new ArgumentException("Name is missing a value.");

			try
			{
				using (RegistryKey key = hiveKey.OpenSubKey(subKey))
				{
					if (key == null)
					{
						Message = "Cannot open the specified sub-key.";
						return null;
					}

					var valueNames = new List<string>(key.GetValueNames());

					if (valueNames.Contains(name))
					{
						var keyValue = key.GetValue(name, "NOTFOUND");
						if (keyValue != null && value == keyValue.ToString())
							return subKey;
					}

					foreach (string subKeyName in key.GetSubKeyNames())
					{
						// Each child is opened relative to key, and only one level below subKey
						// is searched.
						using (RegistryKey k = key.OpenSubKey(subKeyName))
						{
							if (k == null || k.ValueCount == 0)
								continue;

							valueNames = new List<string>(k.GetValueNames());
							if (valueNames.Contains(name))
							{
								var keyValue = k.GetValue(name, "NOTFOUND");
								if (keyValue != null && value == keyValue.ToString())
									return String.IsNullOrEmpty(subKey) ? subKeyName : subKey + "\\" + subKeyName;
							}

							k.Close();
						}
					}

					key.Close();
				}
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return null;
			}

			Message = null;
			return null;
		}

		#endregion

		#region Keys, SubKeys, and NextSubKey

		/// <summary>
		/// Returns the value names stored in subKey, not the child key names; SubKeys returns
		/// those.
		/// </summary>
		public static IList<string> Keys(RegistryKey hiveKey, string subKey)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null)
				throw new ArgumentException("SubKey or Name is missing a value.");

			List<string> result;
			try
			{
				using (RegistryKey key = hiveKey.OpenSubKey(subKey))
				{
					if (key == null)
					{
						Message = "Cannot open the specified sub-key.";
						return null;
					}

					result = new List<string>(key.GetValueNames());

					key.Close();
				}
			}
			catch (Exception ex)
			{
                Message = ex.Message;
				return null;
			}

			Message = null;
			return result;
		}

		/// <summary>
		/// Returns the names of subKey's direct children, or null if it cannot be opened.
		/// NextSubKey depends on this list.
		/// </summary>
		public static IList<string> SubKeys(RegistryKey hiveKey, string subKey)
		{
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null)
				throw new ArgumentException("SubKey or Name is missing a value.");

			List<string> result;
			try
			{
				using (RegistryKey key = hiveKey.OpenSubKey(subKey))
				{
					if (key == null)
					{
						Message = "Cannot open the specified sub-key.";
						return null;
					}

					result = new List<string>(key.GetSubKeyNames());

					key.Close();
				}
			}
			catch (Exception ex)
			{
				Message = ex.Message;
				return null;
			}

			Message = null;
			return result;
		}

		/// <summary>
		/// Finds the smallest non-negative number not yet used as a child key name of hiveKey. For
		/// example, children "0", "1", "3" and "x" give the numbers 0, 1 and 3, and the loop
		/// returns "2".
		/// </summary>
		public static string NextSubKey(RegistryKey hiveKey)
		{
			// grab the subkeys
			var subKeys = SubKeys(hiveKey, String.Empty);
			var intSubKeys = new List<int>(subKeys.Count);

			// only the sub keys with integer names are taken into account
			int result;
			foreach (string key in subKeys)
			{
				if (Int32.TryParse(key, out result))
					intSubKeys.Add(result);
			}

			if (intSubKeys.Count <= 0)
				return "0";

			// now start at 0 and iterate up to the length of the list till you find a missing value in the list
			for (int i = 0; i <= intSubKeys.Count; i++)
			{
				if (!intSubKeys.Contains(i))
					return i.ToString(CultureInfo.InvariantCulture);
			}

			// if no missing value is found just grab the max value and add one to it
			return (intSubKeys.Max() + 1).ToString(CultureInfo.InvariantCulture);
		}

		#endregion

		/// <summary>
		/// Makes sure the per-version key exists under HKEY_CURRENT_USER\Software. It either opens
		/// it through Key or creates "CodeSmith\v&lt;version&gt;", then closes the handle because
		/// only the key's existence matters.
		/// </summary>
		public static void CreateCodeSmithKey()
		{
			string versionNumber = VersionCheck.GetVersionNumber();

			RegistryKey key = Key ?? CreateSubKey(Registry.CurrentUser.OpenSubKey("Software", true), "CodeSmith\\v" + versionNumber);

			if (key != null)
				key.Close();
		}
    }
}
