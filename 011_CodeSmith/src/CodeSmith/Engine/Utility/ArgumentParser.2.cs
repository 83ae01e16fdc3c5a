/*
 * Splits a command-line string into arguments on unquoted spaces, with double quotes grouping
 * text, e.g. a "b c" d gives a, b c, d.
 */
using System.Collections.Generic;
using System.Text;

namespace CodeSmith.Engine.Utility
{
	public class ArgumentParser
	{
		/// <returns>An string[] of the resolved strings</returns>
		public static string[] ParserArguments(string input)
		{
			// Null or empty input yields null, not an empty array.
			if (string.IsNullOrEmpty(input))
				return null;

			var parameters = new List<string>();

			bool isInString = false;
			var current = new StringBuilder();

			for (int i = 0; i < input.Length; i++)
			{
				char ch = input[i];

				if (char.IsControl(ch)) continue;

				if (ch == '\"')
				{
					char next = i < input.Length - 1 ? input[i + 1] : ' ';
					// A doubled quote skips its partner and falls through to append one literal
					// quote.
					if (next == '\"')
					{
						i++;
					}
					else
					{
						isInString = !isInString;
						continue;
					}
				}

				if (ch == ' ' && !isInString)
				{
					parameters.Add(current.ToString());
					current.Length = 0;
				}
				else
				{
					current.Append(ch);
				}
			}

			// Adds the last token, unless it is empty.
			if (current.Length != 0)
				parameters.Add(current.ToString());

			string[] returnArray = new string[parameters.Count];
			parameters.CopyTo(returnArray);

			return returnArray;
		}
	}
}
