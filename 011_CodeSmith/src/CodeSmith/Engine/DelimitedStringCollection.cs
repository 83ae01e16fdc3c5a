using System;
using System.Collections.Generic;

namespace CodeSmith.Engine
{
	/// <summary>A list of strings kept as one '|' delimited string, e.g. "CodeSmith40|CodeSmith50".</summary>
	public class DelimitedStringCollection : List<string>
	{
		private const char Delimiter = '|';

		public DelimitedStringCollection()
		{
		}

		public DelimitedStringCollection(string delimited)
		{
			AddDelimited(delimited);
		}

		public void AddDelimited(string delimited)
		{
			if (!string.IsNullOrEmpty(delimited))
				AddRange(delimited.Split(new[] { Delimiter }, StringSplitOptions.RemoveEmptyEntries));
		}

		public override string ToString()
		{
			return string.Join(Delimiter.ToString(), ToArray());
		}
	}
}
