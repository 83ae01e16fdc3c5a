/*
 * Turns the attribute dictionary of a property-style directive into a typed description of a
 * template property. Each Populate override copies the keys it knows, removes them, then calls the
 * base version. BasicPropertyInfo then takes the shared keys and moves every key still left into
 * UserAttributes. The FromDirective helpers build an instance from a DirectiveNode's attributes,
 * file path, start and end positions and range. Because keys are removed, the caller's dictionary
 * no longer holds any recognised attribute once Populate returns.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;

using CodeSmith.Engine.Parser.Ast;

using ActiproSoftware.Text;

namespace CodeSmith.Engine.Processors
{
	public class BasicPropertyInfo
	{
		public BasicPropertyInfo()
		{
			Optional = false;
			// Case-insensitive, so user attributes can be read back without matching the key's
			// case.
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

		/// <summary>
		/// Records the source location first. LinePragma is set only when both a source file and a
		/// non-empty position range exist; otherwise it stays as it was, null on a new instance.
		/// </summary>
		public virtual void Populate(Dictionary<string, string> attrs, string sourceFile, TextPositionRange positionRange, TextRange range)
		{
			SourceFile = sourceFile;
			PositionRange = positionRange;
			Range = range;

			if (!String.IsNullOrEmpty(SourceFile) && PositionRange != TextPositionRange.Empty)
				LinePragma = new CodeLinePragma(SourceFile, PositionRange.StartPosition.DisplayLine);

			Populate(attrs);
		}

		/// <summary>
		/// Consumes attrs: each recognised key is copied and then removed, so only unrecognised
		/// keys reach the final loop. UserAttributes.Add throws if a key is already there, for
		/// example when Populate runs twice on one instance.
		/// </summary>
		public void Populate(Dictionary<string, string> attrs)
		{
			if (attrs.ContainsKey("name"))
				Name = attrs["name"];

			attrs.Remove("name");

			if (attrs.ContainsKey("default"))
				DefaultValue = attrs["default"];

			attrs.Remove("default");

			if (attrs.ContainsKey("category"))
				Category = attrs["category"];

			attrs.Remove("category");

			if (attrs.ContainsKey("description"))
				Description = attrs["description"];

			attrs.Remove("description");

			// Optional keeps the false set by the constructor when the key is absent.
			if (attrs.ContainsKey("optional"))
				Optional = StringUtil.ParseBoolean(attrs["optional"]);

			attrs.Remove("optional");

			// Add User attributes
			foreach (string key in attrs.Keys)
				UserAttributes.Add(key, attrs[key]);
		}

		public CodeLinePragma GetLinePragma()
		{
			if (string.IsNullOrEmpty(SourceFile) || PositionRange == TextPositionRange.Empty)
				return null;

			return new CodeLinePragma(SourceFile, PositionRange.StartPosition.DisplayLine);
		}
	}

	/// <summary>
	/// Adds the type, editor, serializer and change-handler details of an ordinary property
	/// directive.
	/// </summary>
	public class PropertyInfo : BasicPropertyInfo
	{
		public string TypeName { get; set; }
		public string Editor { get; set; }
		public string EditorBase { get; set; }
		public string Serializer { get; set; }
		public string OnChanged { get; set; }

		/// <summary>
		/// Runs before the base Populate, so type, editor, editorbase, serializer and onchanged are
		/// already removed and never end up in UserAttributes.
		/// </summary>
		public override void Populate(Dictionary<string, string> attrs, string sourceFile, TextPositionRange positionRange, TextRange range)
		{
			if (attrs.ContainsKey("type"))
				TypeName = attrs["type"];

			attrs.Remove("type");

			if (attrs.ContainsKey("editor"))
				Editor = attrs["editor"];

			attrs.Remove("editor");

			if (attrs.ContainsKey("editorbase"))
				EditorBase = attrs["editorbase"];
			else if (attrs.ContainsKey("editor"))
				EditorBase = "ActiproSoftware.Windows.Controls.PropertyGrid.Editors.PropertyEditor";

			attrs.Remove("editorbase");

			if (attrs.ContainsKey("serializer"))
				Serializer = attrs["serializer"];

			attrs.Remove("serializer");

			if (attrs.ContainsKey("onchanged"))
				OnChanged = attrs["onchanged"];

			attrs.Remove("onchanged");

			base.Populate(attrs, sourceFile, positionRange, range);
		}

		/// <summary>
		/// Example: a directive with name=Count, type=Int32 and help=x yields Name Count, TypeName
		/// Int32 and one user attribute, help.
		/// </summary>
		public static PropertyInfo FromDirective(DirectiveNode directive)
		{
			PropertyInfo propertyInfo = new PropertyInfo();
			propertyInfo.Populate(directive.GetAttributesAsDictionary(), directive.FilePath,
				new TextPositionRange(directive.StartPosition, directive.EndPosition), directive.Range);

			return propertyInfo;
		}
	}

	/// <summary>
	/// Describes a property backed by a map file.
	/// </summary>
	public class MapPropertyInfo : BasicPropertyInfo
	{
		public string MapFilePath { get; set; }
		public bool Reverse { get; set; }

		/// <summary>
		/// src sets MapFilePath and reverse is parsed as a boolean; both are removed before the
		/// base class sees the dictionary.
		/// </summary>
		public override void Populate(Dictionary<string, string> attrs, string sourceFile, TextPositionRange positionRange, TextRange range)
		{
			if (attrs.ContainsKey("src"))
				MapFilePath = attrs["src"];

			attrs.Remove("src");

			if (attrs.ContainsKey("reverse"))
				Reverse = StringUtil.ParseBoolean(attrs["reverse"]);

			attrs.Remove("reverse");

			base.Populate(attrs, sourceFile, positionRange, range);
		}

		public static MapPropertyInfo FromDirective(DirectiveNode directive)
		{
			MapPropertyInfo propertyInfo = new MapPropertyInfo();
			propertyInfo.Populate(directive.GetAttributesAsDictionary(), directive.FilePath,
				new TextPositionRange(directive.StartPosition, directive.EndPosition), directive.Range);

			return propertyInfo;
		}
	}

	/// <summary>
	/// Describes an XML-backed property: schema, onchanged and rootelement are taken here, and the
	/// shared keys by the base class.
	/// </summary>
	public class XmlPropertyInfo : BasicPropertyInfo
	{
		public string SchemaFilePath { get; set; }
		public string OnChanged { get; set; }
		public string RootElement { get; set; }

		public override void Populate(Dictionary<string, string> attrs, string sourceFile, TextPositionRange positionRange, TextRange range)
		{
			if (attrs.ContainsKey("schema"))
				SchemaFilePath = attrs["schema"];

			attrs.Remove("schema");

			if (attrs.ContainsKey("onchanged"))
				OnChanged = attrs["onchanged"];

			attrs.Remove("onchanged");

			if (attrs.ContainsKey("rootelement"))
				RootElement = attrs["rootelement"];

			attrs.Remove("rootelement");

			base.Populate(attrs, sourceFile, positionRange, range);
		}

		public static XmlPropertyInfo FromDirective(DirectiveNode directive)
		{
			XmlPropertyInfo propertyInfo = new XmlPropertyInfo();
			propertyInfo.Populate(directive.GetAttributesAsDictionary(), directive.FilePath,
				new TextPositionRange(directive.StartPosition, directive.EndPosition), directive.Range);

			return propertyInfo;
		}
	}
}
