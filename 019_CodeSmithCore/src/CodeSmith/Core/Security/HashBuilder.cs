using System.Security.Cryptography;
using System.Text;
using CodeSmith.Core.Extensions;

namespace CodeSmith.Core.Security
{
	/// <summary>
	/// An MD5 hash over the values appended to it, as 32 lower-case hex digits.
	/// </summary>
	public class HashBuilder
	{
		private readonly StringBuilder _values = new StringBuilder();

		/// <summary>
		/// Adds a value; null counts as an empty string.
		/// </summary>
		public void Append(string value)
		{
			_values.Append(value).Append('\0');
		}

		public override string ToString()
		{
			using (var md5 = MD5.Create())
				return StringExtensions.ToHex(md5.ComputeHash(Encoding.UTF8.GetBytes(_values.ToString())));
		}
	}
}
