/*
 * Handles the Register directive, which makes another template file available as a sub-template.
 * During parsing it validates the directive, resolves the template path and records it in the
 * parse result's SubTemplates under its full path, with a null value. During code generation it
 * resolves the same path through the host. When the matching entry holds a parsed template, it
 * names that class after the Name attribute, generates it in a child context and can merge its
 * properties into the current template.
 */
using System;
using System.Collections.Generic;
using System.CodeDom;
using System.IO;
using System.Linq;

using CodeSmith.Core.Extensions;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser.Ast;

namespace CodeSmith.Engine.Processors
{
	class RegisterDirectiveProcessor : DirectiveProcessorBase
	{
		public RegisterDirectiveProcessor()
		{
			Name = "Register";
			Description = "Registers a sub-template for use within the template.";
		}

		public override void PopulateParseResult(DirectiveNode directive, Parser.ParseTemplateContext context)
		{
			context.ValidateDirectiveNameAttribute(directive);
			
			Dictionary<string, string> attributes = directive.GetAttributesAsDictionary();

			if (!attributes.ContainsKey("template"))
			{
				context.ReportError(directive, "Register directive must contain a Template attribute.");
				return;
			}

			// Resolved relative to the directive through the parse context. GenerateCode later
			// resolves it through the host from the template node's DirectoryName, and both must
			// produce the same key.
			string fullName = context.GetFullPath(directive, attributes["template"], "Template");

			// Compares against the path of the template being parsed, ignoring case; reporting the
			// error does not end the method.
			if (!string.IsNullOrWhiteSpace(fullName) && !string.IsNullOrEmpty(context.Result.FullPath) && context.Result.FullPath.Equals(fullName, StringComparison.OrdinalIgnoreCase))
			{
				context.ReportError(directive, string.Format("Template \"{0}\" contains a Register directive that recursively calls the parent template \"{1}\".", attributes["template"], fullName));
			}

			// A repeat of the same resolved path only warns, and the first registration stays in
			// place.
			if (!string.IsNullOrWhiteSpace(fullName) && context.Result.SubTemplates.ContainsKey(fullName))
			{
				context.ReportWarning(directive, string.Format("Template already contains a Register directive with the same Template attribute path \"{0}\".", attributes["template"]));
				return;
			}

			if (string.IsNullOrWhiteSpace(fullName) || !File.Exists(fullName))
			{
				context.ReportError(directive, string.Format("The specified template can't be found \"{0}\".", fullName));
				return;
			}

			directive.ExtendedProperties["TemplateFilePath"] = fullName;
			// The null value is a placeholder; GenerateCode skips the entry for as long as it
			// stays null.
			context.Result.SubTemplates.Add(fullName, null);
		}

		public override void GenerateCode(DirectiveNode directive, CodeGenContext context)
		{
			Dictionary<string, string> attributes = directive.GetAttributesAsDictionary();

			// A missing template attribute was already reported while parsing; here the directive
			// is simply skipped, as it also is when it has no name.
			if (!attributes.ContainsKey("template"))
				return;

			if (!attributes.ContainsKey("name"))
				return;

			string fullName = context.Host.GetFullPath(directive.GetTemplateNode().DirectoryName, attributes["template"]);

			if (string.IsNullOrWhiteSpace(fullName) || !File.Exists(fullName))
				return;

			// Looked up in the root result, so the key must match the one added during parsing.
			if (!context.RootResult.SubTemplates.ContainsKey(fullName))
				return;

			TemplateParseResult subTemplateResult = context.RootResult.SubTemplates[fullName];

			if (subTemplateResult == null || subTemplateResult.CompilationUnit == null || subTemplateResult.CompilationUnit.Template == null)
				return;

			// The Name attribute becomes the class name generated for the sub-template.
			subTemplateResult.ClassName = attributes["name"];

			// The child context keeps both the root context and the current one, and the
			// sub-template's compile unit is generated through it.
			CodeGenContext subTemplateContext = new CodeGenContext(context.RootContext, context, subTemplateResult, context.Host);

			GenerateCompileUnitVisitor.Accept(subTemplateContext, subTemplateResult.CompilationUnit);

			bool mergeProperties = false;
			if (attributes.ContainsKey("mergeproperties"))
				mergeProperties = StringUtil.ParseBoolean(attributes["mergeproperties"]);

			string excludeProps = string.Empty;
			if (attributes.ContainsKey("excludeproperties"))
				excludeProps = attributes["excludeproperties"];

			// Example: with MergeProperties=true and ExcludeProperties listing some names, the
			// current type's member names and that list go to MergePropertiesVisitor. A template
			// property is created in the current type for each property info it returns.
			if (mergeProperties)
			{
				ISet<string> names = CodeDomUtil.GetAllMemberNames(context.TypeDeclaration);

				var propertyInfos = MergePropertiesVisitor.Accept(names, excludeProps, subTemplateResult.CompilationUnit);

				foreach (var propInfo in propertyInfos)
					CodeDomUtil.CreateTemplateProperty(context, propInfo);
			}
		}

		protected override List<AttributeDefinition> GetAttributes()
		{
			return new List<AttributeDefinition>
			       	{
			       		new AttributeDefinition("Name", "The name of the assembly to reference.", CompletionInfo.None, true),
			       		new AttributeDefinition("Template", "The source file to include in the compilation.", CompletionInfo.FilteredFilePath(""), true),
			       		new AttributeDefinition("MergeProperties", "Merges all of the SubTemplates\' public properties into the current template", CompletionInfo.Boolean),
			       		new AttributeDefinition("ExcludeProperties", "The names of the of the SubTemplate properties you wish to exclude from being included.", CompletionInfo.None)
			       	};
		}
	}
}
