/*
 * Handles the Import directive. During parsing it checks that a namespace attribute is present and
 * names a valid namespace, reporting problems on the parse context. During code generation it adds
 * a matching namespace import to the generated CodeDOM namespace.
 */
using System.CodeDom;
using System.Collections.Generic;
using CodeSmith.Core.Extensions;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Processors
{
    /// <summary>
    /// ImportDirective
    /// </summary>
    internal class ImportDirectiveProcessor : DirectiveProcessorBase
    {
        public ImportDirectiveProcessor()
        {
            Name = "Import";
            Description = "Adds a namespace import to the template";
        }

        public override void PopulateParseResult(DirectiveNode directive, ParseTemplateContext context)
        {
            var attributes = directive.GetAttributesAsDictionary();
            // A missing attribute and an invalid name produce different errors. Validity is
            // checked only once the key is known to exist.
            if (!attributes.ContainsKey("namespace"))
                context.ReportError(directive, "Import directive must contain a Namespace attribute.");
            else
            {
                if (!attributes["namespace"].IsValidNamespace())
                    context.ReportError(directive, "Namespace attribute contains an invalid character.");
            }
        }

        public override void GenerateCode(DirectiveNode directive, CodeGenContext context)
        {
            var attributes = directive.GetAttributesAsDictionary();
            // Reads the attribute without a presence check. Its absence is reported only by
            // PopulateParseResult.
            var importDirective = new CodeNamespaceImport(attributes["namespace"]);
            if (context.LinePragmas)
                importDirective.LinePragma = new CodeLinePragma(directive.FilePath, directive.StartPosition.DisplayLine);

            context.Namespace.Imports.Add(importDirective);
        }

        protected override List<AttributeDefinition> GetAttributes()
        {
            return new List<AttributeDefinition>
            {
                new AttributeDefinition("Namespace", "The namespace to import.", CompletionInfo.Namespace, false)
            };
        }
    }
}
