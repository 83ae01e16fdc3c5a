using System;

namespace CodeSmith.Core.Extensions
{
	public static class EnumExtensions
	{
		/// <summary>
		/// The value with the bits of flag also set.
		/// </summary>
		public static T SetFlagOn<T>(this T value, T flag) where T : struct, Enum
		{
			return (T)Enum.ToObject(typeof(T), ToUInt64(value) | ToUInt64(flag));
		}

		/// <summary>
		/// True when the value shares at least one bit with flags.
		/// </summary>
		public static bool IsAnyFlagOn<T>(this T value, T flags) where T : struct, Enum
		{
			return (ToUInt64(value) & ToUInt64(flags)) != 0;
		}

		private static ulong ToUInt64<T>(T value) where T : struct, Enum
		{
			return Type.GetTypeCode(Enum.GetUnderlyingType(typeof(T))) == TypeCode.UInt64
				? Convert.ToUInt64(value)
				: unchecked((ulong)Convert.ToInt64(value));
		}
	}
}
