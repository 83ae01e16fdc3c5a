/*
 * Handles the Template directive (alias CodeTemplate), which carries a template's settings. While
 * parsing, it copies the directive's attributes into the parse result. Class name, namespace and
 * the Src file are validated; a bad class name, namespace or Src path is reported as an error, and
 * an encoding or output type that cannot be used is reported as a warning. During code generation,
 * it adds a System.Linq import when the compiler version is 3.5 or higher. It then removes the
 * declared attributes and passes whatever attributes remain, plus the parsed template info, to
 * CodeDomUtil for the generated type.
 */
using System;
using System.CodeDom;
using System.Collections.Generic;
using System.Text;

using CodeSmith.Core.Extensions;
using CodeSmith.Core.Component;
using CodeSmith.Engine;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Processors;

namespace Directives
{
    internal class TemplateDirectiveProcessor : DirectiveProcessorBase
    {
        public TemplateDirectiveProcessor()
        {
            Name = "Template";
            // The factory also indexes this alias, so "CodeTemplate" reaches this same processor.
            Aliases.Add("CodeTemplate");
            Description = "Provides settings for the template.";
            IsRequired = true;
        }

        /// <summary>
        /// Each setting is applied only when its attribute is present and not blank; a
        /// whitespace-only value leaves the parse result's current value in place.
        /// </summary>
        public override void PopulateParseResult(DirectiveNode directive, ParseTemplateContext context)
        {
            var attributes = directive.GetAttributesAsDictionary();

            if (attributes.ContainsKey("language") && !string.IsNullOrWhiteSpace(attributes["language"]))
                context.Result.Language = attributes["language"];

            if (attributes.ContainsKey("targetlanguage") && !string.IsNullOrWhiteSpace(attributes["targetlanguage"]))
                context.Result.TargetLanguage = attributes["targetlanguage"];

            if (attributes.ContainsKey("src") && !string.IsNullOrWhiteSpace(attributes["src"]))
            {
                // CodeBehind keeps the raw value even when the file cannot be found. Only a
                // resolved path that exists is added to SourceFiles.
                context.Result.CodeBehind = attributes["src"];
                string sourceFilePath = context.GetFullPath(directive, attributes["src"], "Src");
                if (!string.IsNullOrWhiteSpace(sourceFilePath) && context.Host.ContentExists(sourceFilePath))
                {
                    context.Result.SourceFiles.Add(sourceFilePath);
                    directive.ExtendedProperties["SourceFilePath"] = sourceFilePath;
                }
                else
                {
                    context.ReportError(directive, string.Format("Unable to find assembly source \"{0}\".", attributes["src"]));
                }
            }

            if (attributes.ContainsKey("classname") && !string.IsNullOrWhiteSpace(attributes["classname"]))
            {
                // An invalid name is reported as an error and ClassName is left unchanged.
                if (!StringExtensions.IsValidIdentifier(attributes["classname"]))
                {
                    context.ReportError(directive, "ClassName attribute contains an invalid character.");
                }
                else
                {
                    context.Result.ClassName = attributes["classname"];
                }
            }

            if (attributes.ContainsKey("namespace") && !string.IsNullOrWhiteSpace(attributes["namespace"]))
            {
                // As with ClassName, an invalid value reports an error and leaves Namespace as it
                // was.
                if (!StringExtensions.IsValidNamespace(attributes["namespace"]))
                {
                    context.ReportError(directive, "Namespace attribute contains an invalid character.");
                }
                else
                {
                    context.Result.Namespace = attributes["namespace"];
                }
            }

            if (attributes.ContainsKey("inherits") && !string.IsNullOrWhiteSpace(attributes["inherits"]))
                context.Result.Inherits = attributes["inherits"];

            if (attributes.ContainsKey("debug") && !string.IsNullOrWhiteSpace(attributes["debug"]))
                context.Result.Debug = StringUtil.ParseBoolean(attributes["debug"]);

            if (attributes.ContainsKey("description") && !string.IsNullOrWhiteSpace(attributes["description"]))
                context.Result.Description = attributes["description"];

            if (attributes.ContainsKey("responseencoding") && !string.IsNullOrWhiteSpace(attributes["responseencoding"]))
                context.Result.Encoding = attributes["responseencoding"];

            // Checked after responseencoding, so when both are given, Encoding wins:
            // ResponseEncoding="ascii" with Encoding="utf-8" leaves "utf-8".
            if (attributes.ContainsKey("encoding") && !string.IsNullOrWhiteSpace(attributes["encoding"]))
                context.Result.Encoding = attributes["encoding"];

            // Checks whatever value ended up in Result.Encoding. Encoding.GetEncoding throws for a
            // name it does not know, which is reported only as a warning, and the Encoding
            // extended property is then not set.
            if (!string.IsNullOrEmpty(context.Result.Encoding))
            {
                try
                {
                    Encoding enc = Encoding.GetEncoding(context.Result.Encoding);
                    directive.ExtendedProperties["Encoding"] = enc;
                }
                catch (Exception ex)
                {
                    context.ReportWarning(directive, string.Format("Encoding: {0}.", ex.Message));
                }
            }

            if (attributes.ContainsKey("linepragmas") && !string.IsNullOrWhiteSpace(attributes["linepragmas"]))
                context.Result.LinePragmas = StringUtil.ParseBoolean(attributes["linepragmas"]);

            if (attributes.ContainsKey("nowarn") && !string.IsNullOrWhiteSpace(attributes["nowarn"]))
                context.Result.NoWarn = attributes["nowarn"];

            if (attributes.ContainsKey("outputtype") && !string.IsNullOrWhiteSpace(attributes["outputtype"]))
            {
                string outputType = attributes["outputtype"];
                try
                {
                    // Case-insensitive parse, so "file" and "File" both match. An unknown name
                    // throws and becomes a warning, and OutputType keeps its earlier value.
                    var outputTypeEnum = (CodeTemplateOutputType)Enum.Parse(typeof(CodeTemplateOutputType), outputType, true);
                    context.Result.OutputType = outputTypeEnum;
                }
                catch (Exception ex)
                {
                    context.ReportWarning(directive, string.Format("OutputType: {0}.", ex.Message));
                }
            }

            if (attributes.ContainsKey("compilerversion") && !string.IsNullOrWhiteSpace(attributes["compilerversion"]))
                context.Result.CompilerVersion = attributes["compilerversion"];
        }

        public override void GenerateCode(DirectiveNode directive, CodeGenContext context)
        {
            var attributes = directive.GetAttributesAsDictionary();

            // add Linq import by default if compiling against 3.5 or higher
            var compilerVersion = StringUtil.GetCompilerVersion(attributes.ContainsKey("compilerversion") ? attributes["compilerversion"] : null);
            // Compares Version values, not strings, so "4.0" and "3.5" qualify and "2.0" does not.
            if (compilerVersion >= new Version(3, 5))
            {
                var namespaceImport = new CodeNamespaceImport("System.Linq");
                if (context.LinePragmas)
                    namespaceImport.LinePragma = new CodeLinePragma(directive.FilePath, directive.StartPosition.DisplayLine);

                context.Namespace.Imports.Add(namespaceImport);
            }

            // remove these attributes as those are added explicitly
            foreach (var def in Attributes)
                attributes.Remove(def.Name);

            CodeDomUtil.AddTemplateAttributes(context, directive.FilePath, directive.StartPosition.DisplayLine, attributes);
            // Runs after the template attributes are added, and stores the values of this
            // context's own Result on the generated type.
            CodeDomUtil.AddParsedTemplateInfo(context.TypeDeclaration, context.Result);
        }

        protected override List<AttributeDefinition> GetAttributes()
        {
            var list = new List<AttributeDefinition>();

            list.Add(new AttributeDefinition("Language", "Language that template logic will be written in.", CompletionInfo.TemplateLanguage, true));
            list.Add(new AttributeDefinition("TargetLanguage", "Language that is generated from this template.", CompletionInfo.TargetLanguage, false));
            list.Add(new AttributeDefinition("Src", "Source file to include in the compilation.", CompletionInfo.FilteredFilePath(""), false));
            list.Add(new AttributeDefinition("ClassName", "Name of the template class to generate.", CompletionInfo.None, false));
            list.Add(new AttributeDefinition("Namespace", "Namespace that the template class will be in.", CompletionInfo.Namespace, false));
            list.Add(new AttributeDefinition("Inherits", "Type that the template should inherit from.", CompletionInfo.FilteredType(typeof(CodeTemplate)), false));
            list.Add(new AttributeDefinition("Debug", "Whether the template should be compiled in debug mode or not.", CompletionInfo.Boolean, false));
            list.Add(new AttributeDefinition("Description", "Description of the template.", CompletionInfo.None, false));
            list.Add(new AttributeDefinition("Encoding", "Encoding to use for the template output.", CompletionInfo.Encoding, false));
            list.Add(new AttributeDefinition("LinePragmas", "Whether line pragmas should be generated in the template source or not.", CompletionInfo.Boolean, false));
            list.Add(new AttributeDefinition("NoWarn", "List of compiler warnings to ignore.", CompletionInfo.None, false));
            list.Add(new AttributeDefinition("OutputType", "Output type of the template.", CompletionInfo.Enum(typeof(CodeTemplateOutputType)), false));
            list.Add(new AttributeDefinition("CompilerVersion", "Compiler version to use when compiling the template.", CompletionInfo.CompilerVersion, false));

            return list;
        }
    }
}
