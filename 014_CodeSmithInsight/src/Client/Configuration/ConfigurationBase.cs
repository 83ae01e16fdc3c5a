/*
 * Stores settings as a case-insensitive concurrent string dictionary and reads them back as typed
 * values. Each typed getter looks the name up and parses the stored text with that type's
 * TryParse. A missing key or text that does not parse returns the caller's default instead of an
 * error. Any change to the collection sets IsDirty, which only code in this assembly can clear.
 */
using System;
using System.Configuration;
using CodeSmith.Core.Collections;

namespace CodeSmith.Insight.Client.Configuration {
	public class ConfigurationBase : ConcurrentDictionary<string, string> {
		public ConfigurationBase()
			: base(StringComparer.OrdinalIgnoreCase) {
		}

		/// <summary>
		/// Runs after each change the base dictionary reports, so edits by any caller mark the
		/// settings as changed.
		/// </summary>
		protected override void OnCollectionChanged() {
			base.OnCollectionChanged();
			IsDirty = true;
		}

		public bool IsDirty { get; internal set; }

		public string GetString(string name) {
			// An absent key yields an empty string rather than null.
			return GetString(name, String.Empty);
		}

		public string GetString(string name, string @default) {
			string value;

			bool success = TryGetValue(name, out value);
			if (!success)
				return @default;
			return value;
		}

		public bool GetBoolean(string name) {
			return GetBoolean(name, false);
		}

		public bool GetBoolean(string name, bool @default) {
			string value;

			bool success = TryGetValue(name, out value);
			if (!success)
				return @default;

			bool result;
			// Boolean.TryParse accepts only "true" or "false" in any letter case, so "1" or "yes"
			// falls back to the default.
			success = Boolean.TryParse(value, out result);
			if (!success)
				return @default;

			return result;
		}

		public int GetInt32(string name) {
			return GetInt32(name, 0);
		}

		public int GetInt32(string name, int @default) {
			string value;

			bool success = TryGetValue(name, out value);
			if (!success)
				return @default;

			int result;
			success = Int32.TryParse(value, out result);
			if (!success)
				return @default;

			return result;
		}

		public long GetInt64(string name) {
			return GetInt64(name, 0);
		}

		public long GetInt64(string name, long @default) {
			string value;

			bool success = TryGetValue(name, out value);
			if (!success)
				return @default;

			long result;
			success = Int64.TryParse(value, out result);
			if (!success)
				return @default;

			return result;
		}

		public double GetDouble(string name) {
			return GetDouble(name, 0);
		}

		public double GetDouble(string name, double @default) {
			string value;

			bool success = TryGetValue(name, out value);
			if (!success)
				return @default;

			double result;
			// Double and DateTime parsing use the current culture, so text written under one
			// regional setting may parse differently, or fall back to the default, under another.
			success = Double.TryParse(value, out result);
			if (!success)
				return @default;

			return result;
		}

		public DateTime GetDateTime(string name) {
			return GetDateTime(name, DateTime.MinValue);
		}

		public DateTime GetDateTime(string name, DateTime @default) {
			string value;

			bool success = TryGetValue(name, out value);
			if (!success)
				return @default;

			DateTime result;
			success = DateTime.TryParse(value, out result);
			if (!success)
				return @default;

			return result;
		}

		public Guid GetGuid(string name) {
			return GetGuid(name, Guid.Empty);
		}

		public Guid GetGuid(string name, Guid @default) {
			string value;

			bool success = TryGetValue(name, out value);
			if (!success)
				return @default;

			Guid result;
			success = Guid.TryParse(value, out result);
			if (!success)
				return @default;

			return result;
		}
	}
}
