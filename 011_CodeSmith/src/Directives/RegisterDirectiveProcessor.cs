/*
 * Handles the Register directive, which brings a sub-template into a template, in two phases.
 * While parsing, it checks for a Template attribute and resolves its path. It rejects a template
 * that registers itself and warns on a duplicate. If the file exists, it records the path as a
 * sub-template key with a null value. During code generation, it looks that path up in the root
 * result's sub-template table and builds a child context. It then generates the sub-template's
 * class under the Name attribute and can merge the sub-template's properties into the current
 * class.
 */
using System.Collections.Generic;
using System.Linq;
using CodeSmith.Core.Component;
using CodeSmith.Engine;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Processors;
using Generation;


namespace Directives
{
    internal class RegisterDirectiveProcessor : DirectiveProcessorBase
    {
        public RegisterDirectiveProcessor()
        {
            Name = "Register";
            Description = "Registers a sub-template for use within the template.";
        }

        public override void PopulateParseResult(DirectiveNode directive, ParseTemplateContext context)
        {
            context.ValidateDirectiveNameAttribute(directive);

            var attributes = directive.GetAttributesAsDictionary();

            // Without a Template attribute nothing can be resolved, so the error ends processing
            // of this directive.
            if (!attributes.ContainsKey("template"))
            {
                context.ReportError(directive, "Register directive must contain a Template attribute.");
                return;
            }

            string path = context.GetFullPath(directive, attributes["template"], "Template");

            // Catches only a template that registers its own path; the comparison ignores case.
            // There is no return here, so the duplicate and existence checks below still run.
            if (!string.IsNullOrWhiteSpace(path) && 
                !string.IsNullOrEmpty(context.Result.FullPath) && 
                context.Result.FullPath.Equals(path, System.StringComparison.OrdinalIgnoreCase))
            {
                context.ReportError(directive, string.Format("Template \"{0}\" contains a Register directive that recursively calls the parent template \"{1}\".", attributes["template"], path));
            }

            // A repeated path produces a warning and returns early, so the first registration wins
            // and the Add below cannot throw on a duplicate key.
            if (!string.IsNullOrWhiteSpace(path) && context.Result.SubTemplates.ContainsKey(path))
            {
                context.ReportWarning(directive, string.Format(@"Template already contains a Register directive with the same Template attribute path ""{0}"".", attributes["template"]));
                return;
            }

            // The key is stored with a null value, and the resolved path is kept on the directive.
            // A blank path or missing content produces an error, and no entry is made.
            if (!string.IsNullOrWhiteSpace(path) && context.Host.ContentExists(path))
            {
                directive.ExtendedProperties["TemplateFilePath"] = path;
                context.Result.SubTemplates.Add(path, null);
            }
            else
            {
                context.ReportError(directive, string.Format(@"The specified template can't be found ""{0}"".", path));
            }
        }

        /// <summary>
        /// Returns silently if Template or Name is missing, because either one is required to
        /// produce the class.
        /// </summary>
        public override void GenerateCode(DirectiveNode directive, CodeGenContext context)
        {
            var attributes = directive.GetAttributesAsDictionary();

            if (!attributes.ContainsKey("template"))
                return;

            if (!attributes.ContainsKey("name"))
                return;

            // The path is resolved again here, through Host, from the template node's directory.
            // It must equal the key stored during parsing for the lookup below to succeed.
            string path = context.Host.GetFullPath(directive.GetTemplateNode().DirectoryName, attributes["template"]);
            if (!string.IsNullOrWhiteSpace(path) && context.Host.ContentExists(path))
            {
                // Looks up the root result's table, not the current Result; if there is no entry,
                // no code is generated.
                if (!context.RootResult.SubTemplates.ContainsKey(path))
                    return;

                TemplateParseResult subTemplate = context.RootResult.SubTemplates[path];

                // The entry may still hold the null value stored during parsing. In that case, or
                // if the compilation unit or its template is missing, nothing is generated.
                if (subTemplate != null && subTemplate.CompilationUnit != null && subTemplate.CompilationUnit.Template != null)
                {
                    // Overwrites any ClassName the sub-template's own Template directive set,
                    // before its class is generated.
                    subTemplate.ClassName = attributes["name"];

                    // The child context shares this context's root, so it reads the root's
                    // LinePragmas, and it records this context as its parent.
                    CodeGenContext subContext = new CodeGenContext(context.RootContext, context, subTemplate, context.Host);

                    TemplateCodeGenVisitor.Accept(subContext, subTemplate.CompilationUnit);

                    bool mergeProperties = false;
                    if (attributes.ContainsKey("mergeproperties"))
                        mergeProperties = StringUtil.ParseBoolean(attributes["mergeproperties"]);

                    string excludeProperties = string.Empty;
                    if (attributes.ContainsKey("excludeproperties"))
                        excludeProperties = attributes["excludeproperties"];

                    // Member names are taken from the current type before merging, so a
                    // sub-template property whose name already exists is skipped. For example,
                    // with ExcludeProperties="Source*", a property named SourceTable is also left
                    // out.
                    if (mergeProperties)
                    {
                        // combine in our property, but dont overwrite our properties...
                        var existingMemberNames = CodeDomUtil.GetMemberNames(context.TypeDeclaration);
                        var properties = MergePropertiesVisitor.Accept(existingMemberNames, excludeProperties, subTemplate.CompilationUnit);
                        foreach (var prop in properties)
                            CodeDomUtil.AddPropertyMember(context, prop);
                    }
                }
            }
        }

        protected override List<AttributeDefinition> GetAttributes()
        {
            var list = new List<AttributeDefinition>();

            list.Add(new AttributeDefinition("Name", "The name of the assembly to reference.", CompletionInfo.None, true));
            list.Add(new AttributeDefinition("Template", "The source file to include in the compilation.", CompletionInfo.FilteredFilePath(""), true));
            list.Add(new AttributeDefinition("MergeProperties", "Merges all of the SubTemplates' public properties into the current template", CompletionInfo.Boolean, false));
            list.Add(new AttributeDefinition("ExcludeProperties", "The names of the of the SubTemplate properties you wish to exclude from being included.", CompletionInfo.None, false));

            return list;
        }
    }
}
