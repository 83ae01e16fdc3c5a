/*
 * Wraps the Windows registry in static helpers that read, write, copy, count, search and delete
 * keys and values under a hive key the caller passes in, plus accessors for the current user's
 * CodeSmith keys. Bad arguments throw ArgumentException. Registry failures are caught instead: the
 * method returns a default, null, false or zero, and stores the reason in the static Message
 * property, which a successful call resets to null. The typed readers are layered: the numeric,
 * boolean and date reads all go through GetString and parse its text, and the boolean and date
 * writers go through SetDWORD and SetQWORD. Message is a single static shared by every caller, so
 * read it right after the call whose outcome you need, before any other method here runs.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Data;
using System.Linq;

using Microsoft.Win32;

namespace CodeSmith.Engine.Utility
{
	/// <summary>
	/// A utility class for reading and writing registry values.
	/// </summary>
	public static class RegistryUtil
	{
		#region Public Static Methods

		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <param name="hiveKey">The hive key.</param>
		/// <param name="subKey">The sub key.</param>
		/// <param name="name">The name.</param>
		/// <returns>The value.</returns>
		public static string GetString(RegistryKey hiveKey, string subKey, string name)
		{
			// A missing key or value yields null, with the reason left in Message.
			return GetString(hiveKey, subKey, name, null as string);
		}

		/// <summary>
		/// Gets the string.
		/// </summary>
		/// <param name="hiveKey">The hive key.</param>
		/// <param name="subKey">The sub key.</param>
		/// <param name="name">The name.</param>
		/// <param name="defaultValue">The default value if not found.</param>
		/// <returns>The value.</returns>
		public static string GetString(RegistryKey hiveKey, string subKey, string name, string defaultValue)
		{
			// A null hive, a null subKey or an empty name is a caller error and throws. An empty
			// subKey is allowed and is passed on to OpenSubKey.
			if (hiveKey == null)
				throw new ArgumentException("RegistryKey cannot be null.");

			if (subKey == null || String.IsNullOrEmpty(name))
				throw new ArgumentException("SubKey or Name is missing a value.");

			object value;

			// Any exception from opening or reading is caught below and turned into defaultValue,
			// with the exception text in Message.
			try
			{
				// The sub-key is opened read-only, and the using block disposes it on every path,
				// including the early returns.
				using (RegistryKey registryKey = hiveKey.OpenSubKey(subKey))
				{
                    if (registryKey == null)
                    {
                        Message = "Cannot open the specified sub-key.";
                        return defaultValue;
                    }

					// GetValue returns null when the value name is absent. That case is treated
					// like a missing key: the default comes back and Message explains.
					value = registryKey.GetValue(name);

					if (value == null)
					{
						Message = "Cannot open the specified name.";
						return defaultValue;
					}
					else
						registryKey.Close();
				}
			}
			catch (Exception ex)
			{
                Message = ex.Message;
                return defaultValue;
			}

			Message = null;

			// Values of other kinds are turned into text with ToString, so a DWORD of 42 comes
			// back as "42". GetDWORD and GetQWORD rely on this when they parse the number back.
			return value.ToString();
		}

		public static int GetDWORD(RegistryKey hiveKey, string subKey, string name)
		{
			return GetDWORD(hiveKey, subKey, name, 0);
		}

		public static int GetDWORD(RegistryKey hiveKey, string subKey, string name, int defaultValue)
		{
            // The read goes through GetString with no default. A missing key, a missing value or
            // an unreadable entry therefore arrives as null and falls back to defaultValue, and
            // Message keeps what GetString recorded.
            string result = GetString(hiveKey, subKey, name);

            if (string.IsNullOrEmpty(result))
                return defaultValue;

            int value;
            // Text that is not a valid Int32 also yields defaultValue rather than an error, for
            // example a string value "abc" or a QWORD above 2147483647.
            if (Int32.TryParse(result, out value))
                return value;

            return defaultValue;
		}

		public static long GetQWORD(RegistryKey hiveKey, string subKey, string name)
		{
			return GetQWORD(hiveKey, subKey, name, 0);
		}

		public static long GetQWORD(RegistryKey hiveKey, string subKey, string name, long defaultValue)
		{
            // Follows the same path as GetDWORD but parses as Int64, so a DWORD value of 7 also
            // reads back as 7.
            string result = GetString(hiveKey, subKey, name);

            if (string.IsNullOrEmpty(result))
                return defaultValue;

			long value;
            if (Int64.TryParse(result, out value))
                return value;

            return defaultValue;
		}

		public static bool GetBoolean(RegistryKey hiveKey, string subKey, string name)
		{
			return GetBoolean(hiveKey, subKey, name, false);
		}

		public static bool GetBoolean(RegistryKey hiveKey, string subKey, string name, bool defaultValue)
		{
			// The boolean default is mapped to 1 or 0, so a missing value falls through GetDWORD
			// as the matching number.
			int value = GetDWORD(hiveKey, subKey, name, defaultValue ? 1 : 0);
			
			// Only exactly 1 counts as true, so a stored 2 or -1 reads as false. A non-numeric
			// string gives the default, because GetDWORD returned the mapped 1 or 0.
			return (value == 1) ? true : false;
		}

		public static byte[] GetBinary(RegistryKey hiveKey, string subKey, string name)
		{
			return GetBinary(hiveKey, subKey, name, null as byte[]);
		}

		/// <summary>
		/// Follows the same open-and-read flow as the four-argument GetString, but hands back the
		/// raw object as a byte array instead of text.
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
                using (RegistryKey registryKey = hiveKey.OpenSubKey(subKey))
                {
                    if (registryKey == null)
                    {
                        Message = "Cannot open the specified sub-key.";
                        return defaultValue;
                    }

                    value = registryKey.GetValue(name);

                    if (value == null)
                    {
                        Message = "Cannot open the specified value.";
                        return defaultValue;
                    }
                    else
                        registryKey.Close();
                }
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return defaultValue;
            }

            Message = null;

            // The as cast returns null, not defaultValue, when the stored value is not a byte
            // array, for example a string or DWORD entry.
            return value as byte[];
		}

        public static DateTime GetDateTime(RegistryKey hiveKey, string subKey, string name)
        {
            return GetDateTime(hiveKey, subKey, name, DateTime.MinValue);
        }

        public static DateTime GetDateTime(RegistryKey hiveKey, string subKey, string name, DateTime defaultValue)
        {
            // Dates are stored in the 64-bit form produced by ToBinary, so the default is
            // converted the same way. DateTime.MinValue becomes 0, and FromBinary(0) gives back
            // MinValue.
            long ticks = GetQWORD(hiveKey, subKey, name, defaultValue.ToBinary());

            return DateTime.FromBinary(ticks);
        }

		/// <summary>
		/// Reports the CLR type of the boxed value as GetValue produced it, such as String, Int32,
		/// Int64, Byte[] or String[]. Returns null, with Message set, when the key or value is
		/// missing or reading fails.
		/// </summary>
		public static Type GetValueType(RegistryKey hiveKey, string subKey, string name)
        {
            if (hiveKey == null)
                throw new ArgumentException("RegistryKey cannot be null.");

            if (subKey == null || String.IsNullOrEmpty(name))
                throw new ArgumentException("SubKey or Name is missing a value.");

            object value;

            try
            {
                using (RegistryKey registryKey = hiveKey.OpenSubKey(subKey))
                {
                    if (registryKey == null)
                    {
                        Message = "Cannot open the specified sub-key.";
                        return null;
                    }

                    value = registryKey.GetValue(name);

                    if (value == null)
                    {
                        Message = "Cannot retrieve the type of the specified value.";
                        return null;
                    }
                    else
                        registryKey.Close();
                }
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return null;
            }

            Message = null;

            return value.GetType();
		}

		public static void SetString(RegistryKey hiveKey, string subKey, string name, string value)
		{
            if (hiveKey == null)
                throw new ArgumentException("RegistryKey cannot be null.");

            if (subKey == null || String.IsNullOrEmpty(name))
                throw new ArgumentException("SubKey, Name is missing a value.");

            // A null value is written as an empty string rather than passed to SetValue.
            if (value == null)
                value = string.Empty;

            try
            {
                RegistryKey key = hiveKey;
                // An empty subKey writes straight into hiveKey. Otherwise CreateSubKey opens the
                // sub-key, or creates it and any missing parents, with write access.
                if (!string.IsNullOrEmpty(subKey))
                    key = hiveKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key == null)
                {
                    Message = "Cannot create or open the specified sub-key.";
                    return;
                }

                // RegistryValueKind.String forces a string entry, replacing any existing value of
                // another kind under the same name.
                key.SetValue(name, value, RegistryValueKind.String);
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return;
            }

            Message = null;
		}

		public static void SetDWORD(RegistryKey hiveKey, string subKey, string name, int value)
		{
            if (hiveKey == null)
                throw new ArgumentException("RegistryKey cannot be null.");

            if (subKey == null || String.IsNullOrEmpty(name))
                throw new ArgumentException("SubKey or Name is missing a value.");

            try
            {
                RegistryKey key = hiveKey;
                if (!string.IsNullOrEmpty(subKey))
                    key = hiveKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key == null)
                {
                    Message = "Cannot create or open the specified sub-key.";
                    return;
                }

                // Stored as a 32-bit DWORD. A negative int keeps its bit pattern, so -1 reads back
                // through GetDWORD as -1.
                key.SetValue(name, value, RegistryValueKind.DWord);
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return;
            }

            Message = null;
		}

		public static void SetQWORD(RegistryKey hiveKey, string subKey, string name, long value)
		{
            if (hiveKey == null)
                throw new ArgumentException("RegistryKey cannot be null.");

            if (subKey == null || String.IsNullOrEmpty(name))
                throw new ArgumentException("SubKey or Name is missing a value.");

            try
            {
                RegistryKey key = hiveKey;
                if (!string.IsNullOrEmpty(subKey))
                    key = hiveKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (key == null)
                {
                    Message = "Cannot create or open the specified sub-key.";
                    return;
                }

                // Stored as a 64-bit QWORD, which SetDateTime needs to hold the full ToBinary
                // value.
                key.SetValue(name, value, RegistryValueKind.QWord);
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return;
            }

            Message = null;
		}

		public static void SetBoolean(RegistryKey hiveKey, string subKey, string name, bool value)
		{
			// A boolean is stored as DWORD 1 or 0, the same encoding GetBoolean checks for.
			SetDWORD(hiveKey, subKey, name, value ? 1 : 0);
		}

		public static void SetBinary(RegistryKey hiveKey, string subKey, string name, byte[] value)
		{
            if (hiveKey == null)
                throw new ArgumentException("RegistryKey cannot be null.");

            if (subKey == null || String.IsNullOrEmpty(name))
                throw new ArgumentException("SubKey or Name is missing a value.");

            // A null array is written as a zero-length binary value.
            if (value == null)
                value = new byte[] { };

            try
            {
                RegistryKey key = hiveKey;
                if (!string.IsNullOrEmpty(subKey))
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
            // ToBinary packs both the ticks and the DateTimeKind into one long, and GetDateTime
            // reverses it with FromBinary.
            SetQWORD(hiveKey, subKey, name, value.ToBinary());
        }

		public static RegistryKey CreateSubKey(RegistryKey hiveKey, string subKey)
		{
            if (hiveKey == null)
                throw new ArgumentException("RegistryKey cannot be null.");

            // Unlike the value methods, this method rejects an empty subKey as well as a null one.
            if (string.IsNullOrEmpty(subKey))
                throw new ArgumentException("SubKey is missing a value.");

            RegistryKey registryKey;

            try
            {
                // Opens the sub-key if it exists or creates it, returning a writable handle that
                // the caller owns and should close. On failure it returns null and sets Message.
                registryKey = hiveKey.CreateSubKey(subKey, RegistryKeyPermissionCheck.ReadWriteSubTree);

                if (registryKey == null)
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

            return registryKey;
		}

		public static void DeleteSubKeyTree(RegistryKey hiveKey, string subKey)
		{
            if (hiveKey == null)
                throw new ArgumentException("RegistryKey cannot be null.");

            if (string.IsNullOrEmpty(subKey))
                throw new ArgumentException("SubKey is missing a value.");

            try
            {
                // Removes the key and all of its descendants. Any exception, such as the one
                // raised for a key that does not exist, is stored in Message instead of
                // propagating.
                hiveKey.DeleteSubKeyTree(subKey);
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return;
            }

            Message = null;
		}

		public static void DeleteValue(RegistryKey hiveKey, string subKey, string name)
		{
            if (hiveKey == null)
                throw new ArgumentException("RegistryKey cannot be null.");

            if (subKey == null || String.IsNullOrEmpty(name))
                throw new ArgumentException("SubKey or Name is missing a value.");

            try
            {
                // The key is opened with write access, which DeleteValue requires. An exception
                // raised for a value name that does not exist is caught below.
                using (RegistryKey registryKey = hiveKey.OpenSubKey(subKey, true))
                {
                    if (registryKey == null)
                    {
                        Message = "Cannot open the specified sub-key.";
                        return;
                    }

                    registryKey.DeleteValue(name);
                    registryKey.Close();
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

            // A rename is a copy followed by a delete. The source tree is removed only when
            // CopySubKey returns a handle, so if the source cannot be opened or the copy throws,
            // the original stays in place. The caller owns the returned handle.
            RegistryKey copy = CopySubKey(hiveKey, subKey, destinationSubKey);

            if (copy != null)
                DeleteSubKeyTree(hiveKey, subKey);

            return copy;
		}

        public static RegistryKey CopySubKey(RegistryKey hiveKey, string subKey, string destinationSubKey)
		{
            if (hiveKey == null)
                throw new ArgumentException("RegistryKey cannot be null.");

            if (subKey == null || destinationSubKey == null)
                throw new ArgumentException("SubKey or NewSubKey is missing a value.");

            // This is the handle that gets returned. The second CreateSubKey call below opens a
            // separate handle, which CopyRegistry uses and closes, so destKey stays open
            // afterwards.
            RegistryKey destKey = CreateSubKey(hiveKey, destinationSubKey);

            try
            {
                // If the source is missing, null comes back, and RenameSubKey takes that as its
                // signal not to delete anything.
                using (RegistryKey registryKey = hiveKey.OpenSubKey(subKey, true))
                {
                    if (registryKey == null)
                    {
                        Message = "Cannot open the specified sub-key.";
                        return null;
                    }

                    CopyRegistry(registryKey, CreateSubKey(hiveKey, destinationSubKey));

                    registryKey.Close();
                }
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return null;
            }

            Message = null;

            return destKey;
		}

        /// <summary>
        /// Recursively copies every value, with its registry kind, and then every child key from
        /// one open key into another. It closes the target handle when done, so the caller gives
        /// that handle up; the source handle stays with the caller.
        /// </summary>
        private static void CopyRegistry(RegistryKey from, RegistryKey to)
        {
            string[] valueNames = from.GetValueNames();

            foreach (string valueName in valueNames)
            {
                object value = from.GetValue(valueName);
                // Passing the original kind keeps DWORD, QWORD, binary and multi-string values in
                // their own types instead of letting SetValue infer one.
                RegistryValueKind registryValueKind = from.GetValueKind(valueName);
                to.SetValue(valueName, value, registryValueKind);
            }

            string[] subKeyNames = from.GetSubKeyNames();

            foreach (string name in subKeyNames)
            {
                // Each source child is opened through CreateSubKey, which gives a writable handle
                // to the existing child, and the matching target child is created if absent. Both
                // are disposed after the recursive copy.
                using (RegistryKey sub = CreateSubKey(from, name))
                {
                    using (RegistryKey child = CreateSubKey(to, name))
                    {
                        CopyRegistry(sub, child);
                        child.Close();
                    }
                    sub.Close();
                }
            }

            to.Close();
        }

        public static int Count(RegistryKey hiveKey, string subKey)
        {
            return Count(hiveKey, subKey, false);
        }

        /// <summary>
        /// Counts either the values, which is the default, or the immediate child keys of subKey.
        /// Returns 0 if the key cannot be opened.
        /// </summary>
        public static int Count(RegistryKey hiveKey, string subKey, bool useSubKeyCount)
        {
            if (hiveKey == null)
                throw new ArgumentException("RegistryKey cannot be null.");

            if (subKey == null)
                throw new ArgumentException("SubKey is missing a value.");

            int count = 0;

            try
            {
                using (RegistryKey registryKey = hiveKey.OpenSubKey(subKey))
                {
                    if (registryKey == null)
                    {
                        Message = "Cannot open the specified sub-key.";
                        return 0;
                    }

                    // A key that holds three values and two child keys gives 3, or 2 when
                    // useSubKeyCount is true. Grandchildren are never counted.
                    count = useSubKeyCount ? registryKey.SubKeyCount : registryKey.ValueCount;
                    registryKey.Close();
                }
            }
            catch (Exception ex)
            {
                Message = ex.Message;
            }

            Message = null;

            return count;
        }

		public static bool Exists(RegistryKey hiveKey)
		{
			// Delegates with an empty sub-key and an empty name.
			return Exists(hiveKey, string.Empty);
		}

		public static bool Exists(RegistryKey hiveKey, string subKey)
		{
			return Exists(hiveKey, subKey, string.Empty);
		}

		public static bool Exists(RegistryKey hiveKey, string subKey, string name)
		{
            // Unlike the other methods, this one treats null inputs as a plain false result rather
            // than an error.
            if (hiveKey == null || subKey == null)
                return false;

            try
            {
                using (RegistryKey registryKey = hiveKey.OpenSubKey(subKey))
                {
                    if (registryKey == null)
                    {
                        Message = "Cannot open the specified sub-key.";
                        return false;
                    }

                    // An empty name skips the value check, so the result only says whether the key
                    // could be opened.
                    if (!string.IsNullOrEmpty(name))
                    {
                        object value = registryKey.GetValue(name);

                        if (value == null)
                        {
                            Message = "Cannot open the specified name.";
                            return false;
                        }
                    }

                    registryKey.Close();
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

		/// <summary>
		/// Searches subKey and its immediate child keys, but no deeper, for a value named name
		/// whose text equals value. Returns the matching key's path relative to hiveKey, or null
		/// when nothing matches or reading fails.
		/// </summary>
		public static string Find(RegistryKey hiveKey, string subKey, string name, string value)
		{
            // Only the name is validated here. A null hiveKey fails inside the try, and its
            // exception ends up in Message with a null result.
            if (string.IsNullOrEmpty(name))
				throw new ArgumentException("Name is missing a value.");

            try
            {
                using (RegistryKey registryKey = hiveKey.OpenSubKey(subKey))
                {
                    if (registryKey == null)
                    {
                        Message = "Cannot open the specified sub-key.";
                        return null;
                    }

                    var names = new List<string>(registryKey.GetValueNames());

                    if (names.Contains(name))
                    {
                        // The name was just found in GetValueNames. The comparison is an exact,
                        // case-sensitive match against the value's ToString text.
                        object match = registryKey.GetValue(name, "NOTFOUND");

                        if (match != null && value == match.ToString())
                            return subKey;
                    }

                    // A match on the parent key itself wins. After that, children are tried in
                    // GetSubKeyNames order and the first match is returned.
                    string[] subKeys = registryKey.GetSubKeyNames();

                    foreach (string subkeyName in subKeys)
                    {
                        using (RegistryKey sub = registryKey.OpenSubKey(subkeyName))
                        {
                            // Children that cannot be opened, or that hold no values, are skipped.
                            if (sub == null || sub.ValueCount == 0)
                                continue;

                            names = new List<string>(sub.GetValueNames());

                            if (names.Contains(name))
                            {
                                object match = sub.GetValue(name, "NOTFOUND");

                                if (match != null && value == match.ToString())
                                    return string.IsNullOrEmpty(subKey) ? subkeyName : subKey + @"\" + subkeyName;
                            }

                            sub.Close();
                        }
                    }

                    registryKey.Close();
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

		/// <summary>
		/// Lists the value names, not the child key names, of subKey. Returns null and sets Message
		/// when the key cannot be opened.
		/// </summary>
		public static IList<string> Keys(RegistryKey hiveKey, string subKey)
		{
            if (hiveKey == null)
                throw new ArgumentException("RegistryKey cannot be null.");

            if (subKey == null)
                throw new ArgumentException("SubKey or Name is missing a value.");

            List<string> list;
            try
            {
                using (RegistryKey registryKey = hiveKey.OpenSubKey(subKey))
                {
                    if (registryKey == null)
                    {
                        Message = "Cannot open the specified sub-key.";
                        return null;
                    }

                    list = new List<string>(registryKey.GetValueNames());

                    registryKey.Close();
                }
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return null;
            }

            Message = null;

            return list;
		}

		/// <summary>
		/// Lists the names of the immediate child keys of subKey. Returns null and sets Message
		/// when the key cannot be opened.
		/// </summary>
		public static IList<string> SubKeys(RegistryKey hiveKey, string subKey)
		{
            if (hiveKey == null)
                throw new ArgumentException("RegistryKey cannot be null.");

            if (subKey == null)
				throw new ArgumentException("SubKey or Name is missing a value.");

            List<string> list;
            try
            {
                using (RegistryKey registryKey = hiveKey.OpenSubKey(subKey))
                {
                    if (registryKey == null)
                    {
                        Message = "Cannot open the specified sub-key.";
                        return null;
                    }

                    list = new List<string>(registryKey.GetSubKeyNames());

                    registryKey.Close();
                }
            }
            catch (Exception ex)
            {
                Message = ex.Message;
                return null;
            }

            Message = null;

            return list;
		}

        /// <summary>
        /// Picks the smallest non-negative integer that is not yet used as a child key name
        /// directly under hiveKey, and returns it as text. Names that do not parse as integers are
        /// ignored.
        /// </summary>
        public static string NextSubKey(RegistryKey hiveKey)
        {
            IList<string> keys = SubKeys(hiveKey, string.Empty);

            var numbers = new List<int>(keys.Count);

            foreach (string key in keys)
            {
                int number;
                if (int.TryParse(key, out number))
                    numbers.Add(number);
            }

            // When no child name is numeric, the first slot "0" is returned.
            if (numbers.Count <= 0)
                return 0.ToString();

            // Testing 0 through numbers.Count finds the first gap. Names "0", "1", "3" and "abc"
            // give [0,1,3], so i = 2 is returned. Names "0", "1" and "2" give i = 3, one past the
            // end.
            for (int i = 0; i <= numbers.Count; i++)
                if (!numbers.Contains(i))
                    return i.ToString();

            return (numbers.Max() + 1).ToString();
        }

		#endregion Public Static Methods

		#region Public Static Properties

		/// <summary>
		/// Gets the error message from the last registry access.
		/// </summary>
		/// <value>The message.</value>
		public static string Message { get; internal set; }
	
		/// <summary>
		/// Gets the CodeSmith Software root key of the current user, opened for writing.
		/// </summary>
		public static RegistryKey RootKey
		{
            // Each read opens a new writable handle to HKEY_CURRENT_USER\Software\CodeSmith, which
            // the caller should close. The result is null when that key is absent.
            get
            {
                return Registry.CurrentUser.OpenSubKey(@"Software\CodeSmith", true);
            }
		}

		/// <summary>
		/// Gets the CodeSmith Software key of the current user for the current version, opened for writing.
		/// </summary>
		public static RegistryKey Key
		{
			get
			{
				// Like RootKey, each read opens a fresh writable handle, here to the per-version
				// key named "v" followed by VersionCheck.GetVersionNumber(). The result is null
				// when that key does not exist yet.
				return Registry.CurrentUser?.OpenSubKey(@"Software\CodeSmith\v" + VersionCheck.GetVersionNumber(), true);
			}
		}

		#endregion Public Static Properties

		#region Public Static Methods

		/// <summary>
		/// Creates the CodeSmith current version registry key.
		/// </summary>
		public static void CreateCodeSmithKey()
		{
			string version = VersionCheck.GetVersionNumber();

			// If the version key cannot be opened, it is created under HKEY_CURRENT_USER\Software,
			// along with a CodeSmith parent if needed.
			RegistryKey key = Key;

			if(key == null)
                key = CreateSubKey(Registry.CurrentUser.OpenSubKey("Software", true), string.Format(@"CodeSmith\v{0}", version));

			// Only the key's existence matters here, so the handle is closed straight away. If
			// creation fails, key stays null and Message holds the reason.
			if (key != null)
				key.Close();
		}

		#endregion Public Static Methods
	}
}
