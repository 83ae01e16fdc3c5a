/*
 * Parses and formats a single "first-last" range, where the last value may be left out to mean an
 * open-ended range. Implicit conversions to and from string are provided.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace CodeSmith.Insight.Net
{
	public class RangeHeader
	{
		/// <summary>
		/// In "bytes=500-" the Last group matches empty text, so TryParse fails and End stays null,
		/// while Start becomes 500.
		/// </summary>
		private const string RANGE_REGEX = @"(?<First>\d+)-(?<Last>\d*)";
		public RangeHeader()
		{
		}

		public RangeHeader(string range)
		{
			this.Parse(range);
		}

		/// <summary>
		/// Start stays 0 when the text does not match.
		/// </summary>
		public long Start { get; set; }
		public long? End { get; set; }

		public void Parse(string range)
		{
			Match match = Regex.Match(range, RANGE_REGEX);
			if (!match.Success)
				return;


			Group startGroup = match.Groups["First"];
			long longStart;
			if (startGroup.Success && long.TryParse(startGroup.Value, out longStart))			
				this.Start = longStart;

			Group endGroup = match.Groups["Last"];
			if (endGroup.Success && long.TryParse(endGroup.Value, out longStart))
				this.End = longStart;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			// No unit prefix is written, so Start 500 with End null formats as "500-".
			builder.Append(this.Start);
			builder.Append("-");

			if (this.End != null)
				builder.Append(this.End);

			return builder.ToString();
		}

		public static implicit operator string(RangeHeader header)
		{
			return header.ToString();
		}

		public static implicit operator RangeHeader(string header)
		{
			return new RangeHeader(header);	
		}
	}
}
