/*
 * Handles the Template directive, also reachable as CodeTemplate, which configures how a template
 * is parsed, compiled and output. PopulateParseResult copies each non-blank attribute onto the
 * parse result and checks the values it can verify: the Src file must exist, the namespace must be
 * valid, the encoding must be known and the output type must parse as CodeTemplateOutputType.
 * Failed checks become errors or warnings on the directive instead of exceptions. GenerateCode
 * runs against the code model, adding a System.Linq import for one compiler version and passing
 * the attributes not listed in Attributes to CodeDomUtil.AddTemplateAttributes.
 */
using System;
using System.IO;
using System.CodeDom;
using System.Linq;
using System.Text;

using CodeSmith.Core.Extensions;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.CodeGen;

namespace CodeSmith.Engine.Processors
{
	class TemplateDirectiveProcessor : DirectiveProcessorBase
	{
		public TemplateDirectiveProcessor()
			: base()
		{
			Name = "Template";
			// The alias lets DirectiveProcessorFactory find this processor under CodeTemplate as
			// well.
			Aliases.Add("CodeTemplate");
			Description = "Provides settings for the template.";
			IsRequired = true;
		}

		public override void PopulateParseResult(DirectiveNode directive, ParseTemplateContext context)
		{
			// Each attribute below is applied only when present and not blank, so a blank value
			// leaves the result's existing setting unchanged.
			var attributes = directive.GetAttributesAsDictionary();

			if (attributes.ContainsKey("language") && !string.IsNullOrWhiteSpace(attributes["language"]))
				context.Result.Language = attributes["language"];

			if (attributes.ContainsKey("targetlanguage") && !string.IsNullOrWhiteSpace(attributes["targetlanguage"]))
				context.Result.TargetLanguage = attributes["targetlanguage"];

			if (attributes.ContainsKey("src") && !string.IsNullOrWhiteSpace(attributes["src"]))
			{
				// CodeBehind keeps the raw attribute text even when the file cannot be found; only
				// a resolved, existing path is added to SourceFiles.
				context.Result.CodeBehind = attributes["src"];

			    string fullName = context.GetFullPath(directive, attributes["src"], "Src");

				if (!string.IsNullOrWhiteSpace(fullName) && File.Exists(fullName))
				{
                    context.Result.SourceFiles.Add(fullName);

					directive.ExtendedProperties["SourceFilePath"] = fullName;
				}
				else
				{
                    context.ReportError(directive, string.Format("Unable to find assembly source \"{0}\".", attributes["src"]));
				}
			}

			if (attributes.ContainsKey("classname") && !string.IsNullOrWhiteSpace(attributes["classname"]))
				context.Result.ClassName = attributes["classname"];

			if (attributes.ContainsKey("namespace") && !string.IsNullOrWhiteSpace(attributes["namespace"]))
			{
                // An invalid namespace is reported, and the result keeps its previous namespace.
                if (!attributes["namespace"].IsValidNamespace())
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

			// Parsed with StringUtil.ParseBoolean.
			if (attributes.ContainsKey("debug") && !string.IsNullOrWhiteSpace(attributes["debug"]))
				context.Result.Debug = StringUtil.ParseBoolean(attributes["debug"]);

			if (attributes.ContainsKey("description") && !string.IsNullOrWhiteSpace(attributes["description"]))
				context.Result.Description = attributes["description"];

			if (attributes.ContainsKey("encoding") && !string.IsNullOrWhiteSpace(attributes["encoding"]))
				context.Result.Encoding = attributes["encoding"];

			// ResponseEncoding is applied after Encoding, so ResponseEncoding wins when both are
			// given.
			if (attributes.ContainsKey("responseencoding") && !string.IsNullOrWhiteSpace(attributes["responseencoding"]))
				context.Result.Encoding = attributes["responseencoding"];

			// Checks whatever encoding name the result holds, including one set before this
			// directive. Example: utf-8 resolves to a UTF-8 Encoding, which is stored in
			// ExtendedProperties. An unknown name makes GetEncoding throw, which only produces a
			// warning, and Result.Encoding keeps that name.
			if (!String.IsNullOrEmpty(context.Result.Encoding))
			{
				try
				{
					Encoding encoding = Encoding.GetEncoding(context.Result.Encoding);
					directive.ExtendedProperties["Encoding"] = encoding;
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
				string strType = attributes["outputtype"];
				try
				{
					// Parsing ignores case, and Enum.Parse also accepts numeric strings. A failed
					// parse only warns and leaves OutputType unchanged.
					CodeTemplateOutputType templateType = (CodeTemplateOutputType) Enum.Parse(typeof(CodeTemplateOutputType), strType, true);
					context.Result.OutputType = templateType;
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

			// The comparison is exact and case-sensitive, so only the literal v3.5 adds the
			// System.Linq import.
			if (attributes.ContainsKey("compilerversion") && attributes["compilerversion"] == "v3.5")
			{
				var import = new CodeNamespaceImport("System.Linq");

				if (context.LinePragmas)
					import.LinePragma = new CodeLinePragma(directive.FilePath, directive.StartPosition.DisplayLine);

				context.Namespace.Imports.Add(import);
			}

            // Removing each defined attribute name leaves only the extra attributes, which
            // AddTemplateAttributes receives.
            foreach (var attr in Attributes)
                attributes.Remove(attr.Name);

			CodeDomUtil.AddTemplateAttributes(context, directive.FilePath, directive.StartPosition.DisplayLine, attributes);
			// Runs after AddTemplateAttributes on the same type declaration and embeds data from
			// the parse result in it.
			CodeDomUtil.EmbedCodeTemplateInfo(context.TypeDeclaration, context.Result);
		}

		/// <summary>
		/// Defines the fourteen attributes the directive recognises; only Language is given the
		/// extra true flag.
		/// </summary>
		protected override System.Collections.Generic.List<AttributeDefinition> GetAttributes()
		{
			return new System.Collections.Generic.List<AttributeDefinition>
                       {
							new AttributeDefinition("Language", "Language that template logic will be written in.", CompletionInfo.TemplateLanguage, true),
							new AttributeDefinition("TargetLanguage", "Language that is generated from this template.", CompletionInfo.TargetLanguage),
							new AttributeDefinition("Src", "Source file to include in the compilation.", CompletionInfo.FilteredFilePath("")),
							new AttributeDefinition("ClassName", "Name of the template class to generate.", CompletionInfo.None),
							new AttributeDefinition("Namespace", "Namespace that the template class will be in.", CompletionInfo.Namespace),
							new AttributeDefinition("Inherits", "Type that the template should inherit from.", CompletionInfo.FilteredType(typeof(CodeTemplate))),
							new AttributeDefinition("Debug", "Whether the template should be compiled in debug mode or not.", CompletionInfo.Boolean),
							new AttributeDefinition("Description", "Description of the template.", CompletionInfo.None),
							new AttributeDefinition("Encoding", "Encoding to use for the template output.", CompletionInfo.Encoding),
							new AttributeDefinition("ResponseEncoding", "Encoding to use for the template output.", CompletionInfo.Encoding),
							new AttributeDefinition("LinePragmas", "Whether line pragmas should be generated in the template source or not.", CompletionInfo.Boolean),
							new AttributeDefinition("NoWarn", "List of compiler warnings to ignore.", CompletionInfo.None),
							new AttributeDefinition("OutputType", "Output type of the template.", CompletionInfo.Enum(typeof(CodeTemplateOutputType))),
							new AttributeDefinition("CompilerVersion", "Compiler version to use when compiling the template.", CompletionInfo.CompilerVersion)
                       	};
		}
	}
}
