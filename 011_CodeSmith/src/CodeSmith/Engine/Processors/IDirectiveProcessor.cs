/*
 * Handles one template directive kind in two calls: PopulateParseResult takes a DirectiveNode with
 * a ParseTemplateContext, and GenerateCode takes it with a CodeGenContext. The remaining members
 * describe the directive.
 */
using System.Collections.Generic;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Parser;

namespace CodeSmith.Engine.Processors
{
    public interface IDirectiveProcessor
    {
        void PopulateParseResult(DirectiveNode directive, ParseTemplateContext context);
        void GenerateCode(DirectiveNode directive, CodeGenContext context);
        string Name { get; }
        List<string> Aliases { get; }
        string Description { get; }
        bool IsRequired { get; }
        List<AttributeDefinition> Attributes { get; }
    }
}
