/*
 * Replaces the text between a named region's start marker and its matching end marker in existing
 * source with newly generated output, leaving everything outside the region as it was. The
 * constructors or Init set the region name and language, and Merge finds the markers with a
 * language-specific regex and splices the output in between them.
 */
using System;
using CodeSmith.Engine;
using System.Text.RegularExpressions;

namespace CodeSmith.Engine
{
    public class InsertRegionMergeStrategy : IMergeStrategy
    {
        public InsertRegionMergeStrategy()
        {
        }

        public InsertRegionMergeStrategy(string regionName)
        {
            this._regionName = regionName;
        }

        public InsertRegionMergeStrategy(string regionName, string language)
        {
            this._regionName = regionName;
            this._language = language;
        }

        /// <summary>
        /// Region looked for when no name is given; matching ignores case and surrounding spaces.
        /// </summary>
        string _regionName = "CodeSmith Generated Code";
        public string RegionName
        {
            get { return _regionName; }
            set { _regionName = value; }
        }

        /// <summary>
        /// Empty unless set; passed with the template's target language to choose the marker regex.
        /// </summary>
        string _language = String.Empty;
        public string Language
        {
            get { return _language; }
            set { _language = value; }
        }

        /// <summary>
        /// Only the RegionName and Language keys are read from the parsed config string; a key that
        /// is absent leaves the current value in place.
        /// </summary>
        public void Init(string init)
        {
            var options = StringUtil.ParseConfigString(init);

            if (options.ContainsKey("RegionName"))
                RegionName = options["RegionName"];

            if (options.ContainsKey("Language"))
                Language = options["Language"];
        }

        public string Merge(MergeContext context)
        {
            // When no regex comes back for the language, the source is returned unchanged.
            var regex = Util.GetLangaugeRegionRegex(Language, context.Template.CodeTemplateInfo.TargetLanguage);
            if (regex != null)
            {
                MatchCollection matches = regex.Matches(context.SourceContent);
                bool foundRegion = false;
                // Depth of regions nested inside the target, counted only once the target start is
                // found. For example, target start, inner start (1), end (back to 0), end at depth
                // 0: that last end closes the target.
                int regionLevel = 0;
                int startRegionIndex = -1;
                int endRegionIndex = -1;

                for (int i = 0; i < matches.Count; i++)
                {
                    bool isRegion = matches[i].Groups["region"].Success;

                    if (isRegion)
                    {
                        if (foundRegion)
                            regionLevel++;

                        if (!foundRegion && matches[i].Groups["name"].Value.Trim().ToLower() == RegionName.Trim().ToLower())
                        {
                            foundRegion = true;
                            // Content begins right after the whole start-marker match, so the
                            // marker itself is kept.
                            startRegionIndex = matches[i].Index + matches[i].Length;
                        }
                    }
                    else
                    {
                        if (foundRegion && regionLevel == 0)
                        {
                            // Content stops where the end marker's match begins, so the end marker
                            // is kept too.
                            endRegionIndex = matches[i].Index;
                            break;
                        }
                        else if (foundRegion)
                        {
                            regionLevel--;
                        }
                    }
                }

                // If no matching start and end were both found, the source is returned unchanged.
                if (foundRegion && startRegionIndex >= 0 && endRegionIndex >= 0)
                {
                    // When the text at the end marker does not begin with the response newline,
                    // one is added after the output so the output and the end marker stay on
                    // separate lines.
                    if (context.SourceContent.Substring(endRegionIndex, context.Template.Response.NewLine.Length) != context.Template.Response.NewLine)
                        return String.Format("{0}{1}{2}{3}", context.SourceContent.Substring(0, startRegionIndex), context.OutputContent, context.Template.Response.NewLine, context.SourceContent.Substring(endRegionIndex));

                    return String.Format("{0}{1}{2}", context.SourceContent.Substring(0, startRegionIndex), context.OutputContent, context.SourceContent.Substring(endRegionIndex));
                }

                return context.SourceContent;
            }

            return context.SourceContent;
        }
    }
}
