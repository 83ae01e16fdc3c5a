/*
 * Adds the type, editor, editor base, serializer and change-handler names of a Property directive
 * to the shared settings; FromDirective builds one from a parsed directive node and its position.
 */
using System;
using System.Collections.Generic;
using ActiproSoftware.Text;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Processors
{
	public class PropertyInfo : BasicPropertyInfo
    {
        public string TypeName { get; set; }
        public string Editor { get; set; }
        public string EditorBase { get; set; }
        public string Serializer { get; set; }
        public string OnChanged { get; set; }

		/// <summary>
		/// Each recognised key is removed before the base call so it is not also copied into
		/// UserAttributes; any key not handled here or in the base still is.
		/// </summary>
		public override void Populate(Dictionary<string, string> attrs, string sourceFile, TextPositionRange positionRange, TextRange range)
		{
			if (attrs.ContainsKey("type"))
			{
				TypeName = attrs["type"];
				attrs.Remove("type");
			}

			if (attrs.ContainsKey("editor"))
			{
				Editor = attrs["editor"];
				attrs.Remove("editor");
			}

			if (attrs.ContainsKey("editorbase"))
			{
				EditorBase = attrs["editorbase"];
				attrs.Remove("editorbase");
			}

			if (attrs.ContainsKey("serializer"))
			{
				Serializer = attrs["serializer"];
				attrs.Remove("serializer");
			}

			if (attrs.ContainsKey("onchanged"))
			{
				OnChanged = attrs["onchanged"];
				attrs.Remove("onchanged");
			}

			base.Populate(attrs, sourceFile, positionRange, range);
		}

		public static PropertyInfo FromDirective(DirectiveNode directive)
		{
			var propertyInfo = new PropertyInfo();
			propertyInfo.Populate(directive.GetAttributesAsDictionary(), directive.FilePath, new TextPositionRange(directive.StartPosition, directive.EndPosition), directive.Range);

			return propertyInfo;
		}
    }
}
