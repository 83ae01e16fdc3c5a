/*
 * Holds the settings shared by template property directives, read from an attribute dictionary.
 * Populate removes each key it recognises from that dictionary and copies what is left into
 * UserAttributes, so subclasses strip their own keys first and then call the base overload.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using ActiproSoftware.Text;

namespace CodeSmith.Engine.Processors
{
    public class BasicPropertyInfo
    {
		public BasicPropertyInfo()
		{
			Optional = false;
			// The comparer is case-insensitive, so Add throws on leftover keys that differ only in
			// case, or on a second Populate that leaves the same key.
			UserAttributes = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);
		}

		public string Name { get; set; }
        public string DefaultValue { get; set; }
        public string Category { get; set; }
        public string Description { get; set; }
        public bool Optional { get; set; }
		public Dictionary<string, string> UserAttributes { get; set; }
		public string SourceFile { get; set; }
		public TextPositionRange PositionRange { get; set; }
		public TextRange Range { get; set; }
		public CodeLinePragma LinePragma { get; private set; }

		public virtual void Populate(Dictionary<string, string> attrs, string sourceFile, TextPositionRange positionRange, TextRange range)
		{
			SourceFile = sourceFile;
			PositionRange = positionRange;
			Range = range;

			if (!string.IsNullOrEmpty(SourceFile) && PositionRange != TextPositionRange.Empty)
			{
				LinePragma = new CodeLinePragma(SourceFile, PositionRange.StartPosition.DisplayLine);
			}

			Populate(attrs);
		}

        public void Populate(Dictionary<string, string> attrs)
		{
			// Lookups use lowercase keys; whether a differently cased attribute matches depends on
			// the comparer of the dictionary passed in.
			if (attrs.ContainsKey("name"))
			{
				Name = attrs["name"];
				attrs.Remove("name");
			}
			if (attrs.ContainsKey("default"))
			{
				DefaultValue = attrs["default"];
				attrs.Remove("default");
			}
			if (attrs.ContainsKey("category"))
			{
				Category = attrs["category"];
				attrs.Remove("category");
			}
			if (attrs.ContainsKey("description"))
			{
				Description = attrs["description"];
				attrs.Remove("description");
			}
			if (attrs.ContainsKey("optional"))
			{
				Optional = StringUtil.ParseBoolean(attrs["optional"]);
				attrs.Remove("optional");
			}

			foreach (var key in attrs.Keys)
				UserAttributes.Add(key, attrs[key]);
		}

		public CodeLinePragma GetLinePragma()
		{
			if (!string.IsNullOrEmpty(SourceFile) && PositionRange != TextPositionRange.Empty)
			{
				return new CodeLinePragma(SourceFile, PositionRange.StartPosition.DisplayLine);
			}

			return null;
		}
	}
}
