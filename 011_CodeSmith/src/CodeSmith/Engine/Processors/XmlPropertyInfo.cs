/*
 * Adds the schema path, change handler and root element of an XML property directive to the shared
 * settings, built from a directive node by FromDirective.
 */
using System;
using System.Collections.Generic;
using ActiproSoftware.Text;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Processors
{
	public class XmlPropertyInfo : BasicPropertyInfo
	{
		public string SchemaFilePath { get; set; }
		public string OnChanged { get; set; }
		public string RootElement { get; set; }

		/// <summary>
		/// SchemaFilePath holds the raw attribute text here; XmlPropertyDirective.GenerateCode
		/// resolves it to a full path afterwards.
		/// </summary>
		public override void Populate(Dictionary<string, string> attrs, string sourceFile, TextPositionRange positionRange, TextRange range)
		{
			if (attrs.ContainsKey("schema"))
			{
				SchemaFilePath = attrs["schema"];
				attrs.Remove("schema");
			}

			if (attrs.ContainsKey("onchanged"))
			{
				OnChanged = attrs["onchanged"];
				attrs.Remove("onchanged");
			}

			if (attrs.ContainsKey("rootelement"))
			{
				RootElement = attrs["rootelement"];
				attrs.Remove("rootelement");
			}

			// The base call comes last so it sees only the keys not already consumed.
			base.Populate(attrs, sourceFile, positionRange, range);
		}

		public static XmlPropertyInfo FromDirective(DirectiveNode directive)
		{
			var xmlPropertyInfo = new XmlPropertyInfo();
			xmlPropertyInfo.Populate(directive.GetAttributesAsDictionary(), directive.FilePath, new TextPositionRange(directive.StartPosition, directive.EndPosition), directive.Range);

			return xmlPropertyInfo;
		}
	}
}
