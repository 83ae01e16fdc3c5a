/*
 * Handles the XmlProperty directive. During parsing, a non-blank Schema attribute is resolved to a
 * full path and checked through the host. The schema is then recorded once in the result's XSD
 * source list and validated, and any failure or exception becomes a parse error placed in the
 * schema file instead of ending the parse. During code generation the directive becomes an
 * XmlPropertyInfo whose schema path is resolved against the template file. The property is added
 * only when that schema exists or none was given.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Xml;
using System.Xml.Schema;

using ActiproSoftware.Text;

using CodeSmith.Engine;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Processors;

namespace Directives
{
    internal class XmlPropertyDirective : DirectiveProcessorBase
    {
        public XmlPropertyDirective()
        {
            Name = "XmlProperty";
            Description = "Adds an XML property to the template.";
        }

        public override void PopulateParseResult(DirectiveNode directive, ParseTemplateContext context)
        {
            context.ValidateDirectiveNameAttribute(directive);

            var attributes = directive.GetAttributesAsDictionary();

            // A missing or blank Schema passes without any check.
            if (attributes.ContainsKey("schema") && !string.IsNullOrWhiteSpace(attributes["schema"]))
            {
                var schemaFilePath = context.GetFullPath(directive, attributes["schema"], "Schema");

                // Existence is checked through the host here, while GenerateCode checks the disk
                // with File.Exists.
                if (!string.IsNullOrWhiteSpace(schemaFilePath) && context.Host.ContentExists(schemaFilePath))
                {
                    // A schema already listed by an earlier directive is not added again, and this
                    // node then gets no SchemaFilePath entry, but the schema is still validated
                    // below.
                    if (!context.Result.SourceXSDFiles.Contains(schemaFilePath))
                    {
                        context.Result.SourceXSDFiles.Add(schemaFilePath);
                        directive.ExtendedProperties["SchemaFilePath"] = schemaFilePath;
                    }

                    try
                    {
						// The content is read through the host; a false result is reported against
						// the directive, while exceptions go to the handlers below.
						if (!XsdHelper.IsValidSchema(schemaFilePath, context.Host.GetContent(schemaFilePath, true)))
						{
							context.ReportError(directive, $@"Unable to validate schema source ""{attributes["schema"]}"".");
						}
					}
					catch (XmlSchemaException xmlSchemaException)
					{
						// These errors are placed in the schema file at the exception's line and
						// column, which NormalizeRange converts to zero-based values.
						context.Result.Errors.Add(new TemplateError(null, xmlSchemaException.Message, schemaFilePath, NormalizeRange(xmlSchemaException.LineNumber, xmlSchemaException.LinePosition), TemplateErrorLevel.Error, TemplateErrorType.Parse), directive.FilePath);
					}
					catch (XmlException xmlException)
					{
						context.Result.Errors.Add(new TemplateError(null, xmlException.Message, schemaFilePath, NormalizeRange(xmlException.LineNumber, xmlException.LinePosition), TemplateErrorLevel.Error, TemplateErrorType.Parse), directive.FilePath);
					}
					catch (Exception ex)
					{
						// Other exceptions carry no position, so an empty range is used.
						context.Result.Errors.Add(new TemplateError(null, ex.Message, schemaFilePath, new TextPositionRange(), TemplateErrorLevel.Error, TemplateErrorType.Parse), directive.FilePath);
					}
				}
                else
                {
                    context.ReportError(directive, $@"Unable to find schema source ""{attributes["schema"]}"".");
                }
            }
        }

        public override void GenerateCode(DirectiveNode directive, CodeGenContext context)
        {
            var xmlPropertyInfo = XmlPropertyInfo.FromDirective(directive);
            // SchemaFilePath still holds the raw attribute text from Populate and is resolved
            // against the template's file path.
            xmlPropertyInfo.SchemaFilePath = context.Host.GetFullPath(directive.GetTemplateNode().FilePath, xmlPropertyInfo.SchemaFilePath);

            // A blank path skips this check, so a directive without a schema still gets its
            // property; a named schema missing from disk produces nothing.
            if (!string.IsNullOrWhiteSpace(xmlPropertyInfo.SchemaFilePath) && !File.Exists(xmlPropertyInfo.SchemaFilePath))
            {
                return;
            }

            CodeDomUtil.AddXmlProperty(context, xmlPropertyInfo);
        }

        protected override List<AttributeDefinition> GetAttributes()
        {
            var attributes = new List<AttributeDefinition>();

            attributes.Add(new AttributeDefinition("Name", @"The name of the XML property.", CompletionInfo.None, true));
            attributes.Add(new AttributeDefinition("Schema", @"The XSD schema to use for the XML property. (If not specified, XmlDocument will be used.)", CompletionInfo.FilteredFilePath(""), false));
            attributes.Add(new AttributeDefinition("Default", @"Default value of the property.", CompletionInfo.InitializerExpression, false));
            attributes.Add(new AttributeDefinition("Optional", @"Whether the property is optional or not.", CompletionInfo.Boolean, false));
            attributes.Add(new AttributeDefinition("Category", @"Category for the template property.", CompletionInfo.Category, false));
            attributes.Add(new AttributeDefinition("Description", @"Description of the property.", CompletionInfo.None, false));
            attributes.Add(new AttributeDefinition("OnChanged", @"The event handler to fire when the property value changes.", CompletionInfo.FilteredMethod(typeof(EventHandler)), false));
            attributes.Add(new AttributeDefinition("RootElement", @"The relative or full path to the locate the Root Xml Element.", CompletionInfo.XmlElement, false));

            return attributes;
        }

        private TextPositionRange NormalizeRange(int linePosition, int column)
        {
            if (linePosition > 0)
            {
                linePosition--;
            }

            if (column > 0)
            {
                column--;
            }

            return new TextPositionRange(linePosition, column, linePosition, column);
        }
    }
}
