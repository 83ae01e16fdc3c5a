/// <summary>
/// Static helper that shifts every character of its input down by 5225 and returns the interned
/// result.
/// </summary>
internal class StringDecryptor
{
	private StringDecryptor()
	{
	}

	internal static string Decrypt(string value)
	{
		char[] chars = value.ToCharArray();
		for (int i = chars.Length - 1; i >= 0; i--)
		{
			chars[i] = (char)(chars[i] - 5225);
		}
		return string.Intern(new string(chars));
	}
}
