using System;
using System.ComponentModel;
using System.Globalization;

namespace CodeSmith.Core.Helpers
{
	public static class TypeHelper
	{
		/// <summary>
		/// Converts a value to T: null gives default(T), a T is returned as it is, a string goes
		/// through T's type converter (invariant culture; enums by name, any case), anything else
		/// through Convert.ChangeType.
		/// </summary>
		public static T ChangeType<T>(object value)
		{
			if (value == null)
				return default(T);

			if (value is T)
				return (T)value;

			Type type = Nullable.GetUnderlyingType(typeof(T)) ?? typeof(T);
			var text = value as string;
			if (text != null)
				return (T)TypeDescriptor.GetConverter(type).ConvertFromInvariantString(text);

			return (T)(type.IsEnum ? Enum.ToObject(type, value) : Convert.ChangeType(value, type, CultureInfo.InvariantCulture));
		}
	}
}
