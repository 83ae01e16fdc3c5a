using System.Collections.Generic;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Settings whose values are kept in memory after the first read; writes go to the registry
	/// and to the cache.
	/// </summary>
	public abstract class CachedConfiguration : ConfigurationBase
	{
		private readonly Dictionary<string, object> _cache = new Dictionary<string, object>();

		protected T GetCachedValue<T>(string name, T defaultValue)
		{
			lock (_cache)
			{
				object value;
				if (!_cache.TryGetValue(name, out value))
					_cache[name] = value = GetValue(name, defaultValue);
				return (T)value;
			}
		}

		protected override void SetValue<T>(string subKey, string name, T value)
		{
			base.SetValue(subKey, name, value);
			if (string.IsNullOrEmpty(subKey))
				lock (_cache)
					_cache[name] = value;
		}
	}
}
