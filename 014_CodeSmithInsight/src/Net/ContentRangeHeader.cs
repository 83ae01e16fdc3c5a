/*
 * Parses and formats Content-Range values in the form "unit first-last/length". A "*" stands for
 * an unknown range or length. Implicit conversions to and from string let the header be used
 * directly as text.
 */
using System.Text;
using System.Text.RegularExpressions;

namespace CodeSmith.Insight.Net
{
	public class ContentRangeHeader
	{
		private const string CONTENT_RANGE_REGEX = @"(?<Unit>[a-zA-Z]+)\s*(?:(?<First>\d+)-(?<Last>\d+)|\*)/(?:(?<Length>\d+)|\*)";

		public ContentRangeHeader()
		{
			this.Unit = "bytes";
		}

		/// <summary>
		/// Unlike the default constructor, this one sets no default Unit. If parsing fails, Unit
		/// stays null and ToString falls back to "bytes".
		/// </summary>
		public ContentRangeHeader(string text)
		{
			this.Parse(text);
		}

		public string Unit { get; set; }
		public long? Start { get; set; }
		public long? End { get; set; }
		public long? Length { get; set; }

		public bool HasRange()
		{
			return this.Start != null && this.End != null;
		}

		public void Parse(string contentRange)
		{
			Match match = Regex.Match(contentRange, CONTENT_RANGE_REGEX);
			if (!match.Success)
				return;


			Group unitGroup = match.Groups["Unit"];
			if (unitGroup.Success)
				this.Unit = unitGroup.Value;

			Group startGroup = match.Groups["First"];
			long longStart;
			// A value is stored only if its group matched and fits in a long. A number too large
			// for a long leaves the property null.
			if (startGroup.Success && long.TryParse(startGroup.Value, out longStart))			
				this.Start = longStart;

			Group endGroup = match.Groups["Last"];
			if (endGroup.Success && long.TryParse(endGroup.Value, out longStart))
				this.End = longStart;

			Group lengthGroup = match.Groups["Length"];
			if (lengthGroup.Success && long.TryParse(lengthGroup.Value, out longStart))
				this.Length = longStart;
		}

		public override string ToString()
		{
			StringBuilder builder = new StringBuilder();
			builder.Append(this.Unit ?? "bytes");
			builder.Append(" ");

			// The range is written only when both Start and End are set. A lone Start is written
			// as "*".
			if (this.HasRange())
				builder.AppendFormat("{0}-{1}",this.Start, this.End);
			else
				builder.Append("*");

			builder.Append("/");

			if (this.Length != null)
				builder.Append(this.Length);
			else
				builder.Append("*");

			return builder.ToString();
		}

		public static implicit operator string(ContentRangeHeader header)
		{
			return header.ToString();
		}

		public static implicit operator ContentRangeHeader(string header)
		{
			return new ContentRangeHeader(header);	
		}
	}
}
