/*
 * Handles the Map directive in two passes. Parsing checks that a Src attribute is present and
 * resolves to a mapping file relative to the template's directory, and stores the result on the
 * node. Code generation resolves it again and adds a map property built from the directive's
 * attributes.
 */
using System.Collections.Generic;

using ActiproSoftware.Text;

using CodeSmith.Engine;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Processors;

namespace Directives
{
    internal class MapDirective : DirectiveProcessorBase
    {
        public MapDirective()
        {
            this.Name = "Map";
            this.Description = "Adds a map to the template.";
        }

        public override void PopulateParseResult(DirectiveNode directive, ParseTemplateContext context)
        {
            context.ValidateDirectiveNameAttribute(directive);

            var attributes = directive.GetAttributesAsDictionary();

            if (!attributes.ContainsKey("src"))
            {
                context.ReportError(directive, $@"Map directive must contain a Src attribute.");
                // Returning stops at the first problem, so a missing Src is never passed to path
                // resolution.
                return;
            }

            if (!Map.TryResolvePath(attributes["src"], directive.GetTemplateNode().DirectoryName, out string mapFilePath))
            {
                context.ReportError(directive, $@"Unable to locate the specified CodeSmith Generator Mapping file ""{attributes["src"]}"".");
                return;
            }

            directive.ExtendedProperties["MapFilePath"] = mapFilePath;
        }

        public override void GenerateCode(DirectiveNode directive, CodeGenContext context)
        {
            var attributes = directive.GetAttributesAsDictionary();

            // The success flag is ignored, and any null path becomes empty below. The src key is
            // read directly, so the directive must carry it.
            Map.TryResolvePath(attributes["src"], directive.GetTemplateNode().DirectoryName, out string mapFilePath);

            var mapInfo = MapPropertyInfo.FromDirective(directive);
            // Overwrites the raw src text that FromDirective placed in MapFilePath with the
            // resolved path.
            mapInfo.MapFilePath = mapFilePath ?? string.Empty;
            CodeDomUtil.AddMapProperty(context, mapInfo);
        }

        protected override List<AttributeDefinition> GetAttributes()
        {
            return new List<AttributeDefinition>
            {
                new AttributeDefinition("Name", @"The name of the assembly to reference.", CompletionInfo.None, false),
                new AttributeDefinition("Src", @"The source file to include in the compilation.", CompletionInfo.FilteredFilePath("CodeSmith Generator Map (*.csmap)|*.csmap|All file (*.*)|*.*"), false),
            };
        }
    }
}
