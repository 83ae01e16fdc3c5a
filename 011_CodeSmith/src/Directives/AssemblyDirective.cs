/*
 * Validates an Assembly directive during parsing, where exactly one of Name or Src is expected. A
 * Name is resolved and added to the result's assembly references, looked up in the Path attribute
 * or else the template's directory. A Src file is recorded once in the result's source files, and
 * its full path is stored on the directive.
 */
using System;
using System.Collections.Generic;
using System.IO;

using ActiproSoftware.Text;

using CodeSmith.Engine;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Processors;

namespace Directives
{
    internal class AssemblyDirective : DirectiveProcessorBase
    {
        public AssemblyDirective()
        {
            this.Name = "Assembly";
            this.Description = "Adds an assembly reference to the template.";
        }

        public override void PopulateParseResult(DirectiveNode directive, ParseTemplateContext context)
        {
            var attributes = directive.GetAttributesAsDictionary();

            // Both checks only report errors and fall through, so when both attributes are present
            // the Name branch below still runs.
            if (!attributes.ContainsKey("name") && !attributes.ContainsKey("src"))
			{
				context.ReportError(directive, @"Assembly directive must contain a Name or Src attribute.");
			}

			if (attributes.ContainsKey("name") && attributes.ContainsKey("src"))
			{
				context.ReportError(directive, @"Assembly directive may only contain a Name or Src attribute, not both.");
			}

			if (attributes.ContainsKey("name") && !string.IsNullOrWhiteSpace(attributes["name"]))
			{
				// A missing or blank Path means the directory of the template that holds the
				// directive.
				var path = (!attributes.ContainsKey("path") || string.IsNullOrWhiteSpace(attributes["path"])) ? directive.GetTemplateNode().DirectoryName : context.GetFullPath(directive, attributes["path"], "Path");
				if (!context.Result.AssemblyReferences.Add(attributes["name"], path))
				{
                    context.ReportError(directive, $@"Unable to resolve assembly ""{attributes["name"]}"".");
				}
            }
			else if (attributes.ContainsKey("src") && !string.IsNullOrWhiteSpace(attributes["src"]))
			{
				var sourceFilePath = context.GetFullPath(directive, attributes["src"], "Src");
				// A Src path already listed means an earlier directive named the same file;
				// reporting and returning skips the existence check.
				if (!string.IsNullOrWhiteSpace(sourceFilePath) && context.Result.SourceFiles.Contains(sourceFilePath))
				{
                    context.ReportError(directive, $@"Template already contains a Assembly directive with the same Src attribute path ""{attributes["src"]}"".");
					return;
				}

				// Only a file that exists on disk is added to the source files and stored on the
				// node.
				if (!string.IsNullOrWhiteSpace(sourceFilePath) && File.Exists(sourceFilePath))
				{
					context.Result.SourceFiles.Add(sourceFilePath);
					directive.ExtendedProperties["SourceFilePath"] = sourceFilePath;
				}
				else
				{
                    context.ReportError(directive, $@"Unable to find assembly source ""{attributes["src"]}"".");
				}
            }
        }

        protected override List<AttributeDefinition> GetAttributes()
        {
            return new List<AttributeDefinition>
            {
                new AttributeDefinition("Name", @"The name of the assembly to reference.", CompletionInfo.Assembly, false),
                new AttributeDefinition("Src", @"The source file to include in the compilation.", CompletionInfo.FilteredFilePath("CodeSmith Template (.cst)|*.cst|All Files (*.*)|*.*"), false),
                new AttributeDefinition("Path", @"The relative or full path to the locate the assembly.", CompletionInfo.FilePath, false),
            };
        }
    }
}
