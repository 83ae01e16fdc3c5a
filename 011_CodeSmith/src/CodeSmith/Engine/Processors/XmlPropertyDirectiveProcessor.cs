/*
 * Handles the XmlProperty template directive in two phases. During parsing it reports an error
 * when a given schema file does not exist. During code generation it builds an XmlPropertyInfo
 * from the directive, resolves its schema path, and hands it to CodeDomUtil to emit the property.
 * GetAttributes describes the attributes the directive accepts.
 */
using System;
using System.IO;
using System.Xml.Serialization;

using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Processors
{
	internal class XmlPropertyDirectiveProcessor : DirectiveProcessorBase
	{
		public XmlPropertyDirectiveProcessor()
		{
			Name = "XmlProperty";
			Description = "Adds an XML property to the template.";
		}

		public override void PopulateParseResult(DirectiveNode directive, ParseTemplateContext context)
		{
			context.ValidateDirectiveNameAttribute(directive);

			var attributes = directive.GetAttributesAsDictionary();

			// A missing or blank schema skips the file check entirely, so parsing reports nothing
			// here.
			if (!attributes.ContainsKey("schema") || string.IsNullOrWhiteSpace(attributes["schema"]))
				return;

			var fileName = context.GetFullPath(directive, attributes["schema"], "Schema");
			// An empty resolved path is not reported, and the error quotes the schema as written
			// rather than the resolved path.
			if (!String.IsNullOrWhiteSpace(fileName) && !File.Exists(fileName))
				context.ReportError(directive, String.Format("Unable to find schema source \"{0}\".", attributes["schema"]));
		}

		public override void GenerateCode(DirectiveNode directive, CodeGenContext context)
		{
			var xmlProperty = XmlPropertyInfo.FromDirective(directive);

			// The schema path is resolved against the file path of the template that holds the
			// directive, so a relative schema becomes a full path before code is emitted.
			xmlProperty.SchemaFilePath = context.Host.GetFullPath(directive.GetTemplateNode().FilePath, xmlProperty.SchemaFilePath);

			CodeDomUtil.CreateXmlProperty(context, xmlProperty);
		}

		protected override System.Collections.Generic.List<AttributeDefinition> GetAttributes()
		{
			return new System.Collections.Generic.List<AttributeDefinition>
				{
					new AttributeDefinition("Name", "The name of the XML property.", CompletionInfo.None, true),
					new AttributeDefinition("Schema", "The XSD schema to use for the XML property. (If not specified, XmlDocument will be used.)", CompletionInfo.FilteredFilePath(""), true),
					new AttributeDefinition("Default", "Default value of the property.", CompletionInfo.InitializerExpression, false),
					new AttributeDefinition("Optional", "Whether the property is optional or not.", CompletionInfo.Boolean, false),
					new AttributeDefinition("Category", "Category for the template property.", CompletionInfo.Category, false),
					new AttributeDefinition("Description", "Description of the property.", CompletionInfo.None, false),
#pragma warning disable 612,618
					new AttributeDefinition("OnChanged", "The event handler to fire when the property value changes.", CompletionInfo.FilteredMethod(typeof(EventHandler)), false),
#pragma warning restore 612,618
					new AttributeDefinition("RootElement", "The relative or full path to the locate the Root Xml Element.", CompletionInfo.XmlElement, false)
				};
		}
	}
}
