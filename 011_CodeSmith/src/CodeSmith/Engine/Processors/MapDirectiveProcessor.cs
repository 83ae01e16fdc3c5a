/*
 * Handles the Map directive. Parsing validates the name attribute, requires a Src attribute,
 * resolves it to a mapping file relative to the template's directory, and records the resolved
 * path on the directive. Code generation resolves the path again, builds map property info from
 * the directive, and passes it to CodeDomUtil to create the property.
 */
using System.CodeDom;
using System.Collections.Generic;
using CodeSmith.Core.Helpers;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Processors
{
    /// <summary>
    /// MapDirectiveProcessor
    /// </summary>
    internal class MapDirectiveProcessor : DirectiveProcessorBase
    {
        public MapDirectiveProcessor()
        {
            Name = "Map";
            Description = "Adds a map to the template.";
        }

        public override void PopulateParseResult(DirectiveNode directive, ParseTemplateContext context)
        {
            context.ValidateDirectiveNameAttribute(directive);

            var attributes = directive.GetAttributesAsDictionary();
            if (!attributes.ContainsKey("src"))
            {
                context.ReportError(directive, "Map directive must contain a Src attribute.");
                // Returning early skips path resolution, so MapFilePath is never set on this
                // directive.
                return;
            }

            string path = string.Empty;
            // A failed lookup is reported as an error, but parsing continues and the out value is
            // still stored on the next line.
            if (attributes.ContainsKey("src") && !Map.TryResolvePath(attributes["src"], directive.GetTemplateNode().DirectoryName, out path))
                context.ReportError(directive, string.Format("Unable to locate the specified CodeSmith Generator Mapping file \"{0}\".", attributes["src"]));

            // Stores the resolved path under MapFilePath in the directive's ExtendedProperties,
            // where later stages can read it.
            directive.ExtendedProperties["MapFilePath"] = path;
        }

        public override void GenerateCode(DirectiveNode directive, CodeGenContext context)
        {
            var attributes = directive.GetAttributesAsDictionary();
            string path;
            // The success result is ignored here. A null out value is replaced by an empty string
            // below, so the info object never receives null as its map path.
            Map.TryResolvePath(attributes["src"], directive.GetTemplateNode().DirectoryName, out path);
            var info = MapPropertyInfo.FromDirective(directive);
            info.MapFilePath = path ?? string.Empty;

            CodeDomUtil.CreateMapProperty(context, info);
        }

        protected override List<AttributeDefinition> GetAttributes()
        {
            return new List<AttributeDefinition>
            {
                new AttributeDefinition("Name", "The name of the assembly to reference.", CompletionInfo.None, false),
                new AttributeDefinition("Src", "The source file to include in the compilation.", CompletionInfo.FilteredFilePath("CodeSmith Generator Map (*.csmap)|*.csmap|All file (*.*)|*.*"), false),
            };
        }
    }
}
