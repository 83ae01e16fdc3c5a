using System;
using System.CodeDom.Compiler;
using System.Linq;
using System.Security.Cryptography;
using System.Text;

namespace CodeSmith.Core.Extensions
{
	public static class StringExtensions
	{
		public static string FormatWith(this string format, params object[] args)
		{
			return string.Format(format, args);
		}

		public static bool IsNullOrEmpty(this string value)
		{
			return string.IsNullOrEmpty(value);
		}

		/// <summary>
		/// True for a name a .NET language accepts as an identifier: a letter or '_' first, then
		/// letters, digits and '_'.
		/// </summary>
		public static bool IsValidIdentifier(this string value)
		{
			return !string.IsNullOrEmpty(value) && CodeGenerator.IsValidLanguageIndependentIdentifier(value);
		}

		/// <summary>
		/// True for identifiers joined by dots, such as "System.Collections".
		/// </summary>
		public static bool IsValidNamespace(this string value)
		{
			return !string.IsNullOrEmpty(value) && value.Split('.').All(IsValidIdentifier);
		}

		/// <summary>
		/// Makes a valid identifier: each character that cannot stand in one becomes '_', and a
		/// leading '_' is added when the name would not start with a letter or '_'. "1-a" gives "_1_a".
		/// </summary>
		public static string ToIdentifier(this string value)
		{
			var identifier = new StringBuilder();
			foreach (char c in value ?? string.Empty)
				identifier.Append(char.IsLetterOrDigit(c) || c == '_' ? c : '_');

			if (identifier.Length == 0 || !(char.IsLetter(identifier[0]) || identifier[0] == '_'))
				identifier.Insert(0, '_');

			return identifier.ToString();
		}

		/// <summary>
		/// The value repeated count times; "" when count is zero or less.
		/// </summary>
		public static string Replicate(this string value, int count)
		{
			return count > 0 ? string.Concat(Enumerable.Repeat(value, count)) : string.Empty;
		}

		/// <summary>
		/// The SHA-1 hash of the value's UTF-8 bytes as 40 lower-case hex digits.
		/// </summary>
		public static string ToSHA1(this string value)
		{
			using (var sha1 = SHA1.Create())
				return ToHex(sha1.ComputeHash(Encoding.UTF8.GetBytes(value)));
		}

		internal static string ToHex(byte[] bytes)
		{
			return string.Concat(bytes.Select(b => b.ToString("x2")));
		}
	}
}
