/*
 * Adds a map file path and a reverse flag to the basic property settings, taken from the src and
 * reverse attributes before the shared keys are read.
 */
using System;
using System.Collections.Generic;
using ActiproSoftware.Text;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Processors
{
	public class MapPropertyInfo : BasicPropertyInfo
	{
		public string MapFilePath { get; set; }
		public bool Reverse { get; set; }

		public override void Populate(Dictionary<string, string> attrs, string sourceFile, TextPositionRange positionRange, TextRange range)
		{
			// Removing src and reverse before the base call keeps them out of UserAttributes.
			if (attrs.ContainsKey("src"))
			{
				MapFilePath = attrs["src"];
				attrs.Remove("src");
			}

			if (attrs.ContainsKey("reverse"))
			{
				Reverse = StringUtil.ParseBoolean(attrs["reverse"]);
				attrs.Remove("reverse");
			}

			base.Populate(attrs, sourceFile, positionRange, range);
		}

		public static MapPropertyInfo FromDirective(DirectiveNode directive)
		{
			var mapInfo = new MapPropertyInfo();
			mapInfo.Populate(directive.GetAttributesAsDictionary(), directive.FilePath, new TextPositionRange(directive.StartPosition, directive.EndPosition), directive.Range);

			return mapInfo;
		}
	}
}
