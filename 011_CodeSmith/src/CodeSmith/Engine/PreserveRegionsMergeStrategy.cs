using System;
using System.Collections.Generic;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Writes the newly generated output, but keeps the body of each named region of the existing
	/// file: a region of the output whose name (trimmed, ignoring case) matches RegionNameRegex and
	/// that the existing file also holds gets the file's body back, so code written by hand inside
	/// it survives regeneration. Regions are found by the language's region definition in the
	/// configuration, as InsertRegionMergeStrategy finds them.
	/// </summary>
	public class PreserveRegionsMergeStrategy : IMergeStrategy
	{
		/// <summary>The names of the regions to keep; every named region by default.</summary>
		public string RegionNameRegex { get; set; } = ".*";

		/// <summary>Empty means the template's target language.</summary>
		public string Language { get; set; } = String.Empty;

		/// <summary>
		/// Reads the RegionNameRegex and Language options from the config string. Absent options
		/// leave the current values.
		/// </summary>
		public void Init(string init)
		{
			var options = StringUtil.ParseConfigString(init);

			if (options.ContainsKey("RegionNameRegex"))
				RegionNameRegex = options["RegionNameRegex"];

			if (options.ContainsKey("Language"))
				Language = options["Language"];
		}

		public string Merge(MergeContext context)
		{
			// With no region pattern for the language, the output is written unchanged.
			var regex = Util.GetLangaugeRegionRegex(Language, context.Template.CodeTemplateInfo.TargetLanguage);
			if (regex == null)
				return context.OutputContent;

			var nameRegex = new Regex(RegionNameRegex, RegexOptions.IgnoreCase);
			var preserved = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
			foreach (var region in GetRegions(regex, context.SourceContent))
			{
				if (region.Name.Length > 0 && nameRegex.IsMatch(region.Name) && !preserved.ContainsKey(region.Name))
					preserved.Add(region.Name, context.SourceContent.Substring(region.Start, region.End - region.Start));
			}

			// Outer regions first; a region inside one already taken over is skipped.
			var result = new StringBuilder();
			int position = 0;
			string body;
			foreach (var region in GetRegions(regex, context.OutputContent).OrderBy(r => r.Start))
			{
				if (region.Start < position || !preserved.TryGetValue(region.Name, out body))
					continue;

				result.Append(context.OutputContent, position, region.Start - position).Append(body);
				position = region.End;
			}

			return result.Append(context.OutputContent, position, context.OutputContent.Length - position).ToString();
		}

		/// <summary>
		/// Each closed region, innermost first: its trimmed name and its body, from after the start
		/// marker to the end marker. An end marker with no open region is ignored.
		/// </summary>
		private static IEnumerable<(string Name, int Start, int End)> GetRegions(Regex regex, string content)
		{
			var open = new Stack<Match>();
			foreach (Match match in regex.Matches(content))
			{
				if (match.Groups["region"].Success)
					open.Push(match);
				else if (open.Count > 0)
				{
					Match start = open.Pop();
					yield return (start.Groups["name"].Value.Trim(), start.Index + start.Length, match.Index);
				}
			}
		}
	}
}
