/*
 * Handles the Property directive. Parsing checks the name attribute and requires a Type. Code
 * generation turns the directive into a PropertyInfo for CodeDomUtil.AddPropertyMember.
 * GetAttributes lists the attributes offered for the directive, and only Name and Type are flagged
 * true.
 */
using System;
using System.Collections.Generic;

using ActiproSoftware.Text;

using CodeSmith.Engine;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Processors;

namespace Directives
{
    internal class PropertyDirective : DirectiveProcessorBase
    {
        public PropertyDirective()
        {
            this.Name = "Property";
            this.Description = "Provides an input value to drive the output of the template.";
        }

        public override void PopulateParseResult(DirectiveNode directive, ParseTemplateContext context)
        {
            // Name checks go to the shared context; the Type check below is specific to this
            // directive.
            context.ValidateDirectiveNameAttribute(directive);

            var attributes = directive.GetAttributesAsDictionary();

            if (!attributes.ContainsKey("type"))
            {
                // The error is only reported; nothing else follows in this method, so no early
                // return is needed.
                context.ReportError(directive, $@"Property directive must contain a Type attribute.");
            }
        }

        public override void GenerateCode(DirectiveNode directive, CodeGenContext context)
        {
            // A directive with an empty Value produces no member at all.
            if (string.IsNullOrEmpty(directive.Value))
            {
                return;
            }

            // Populate strips type, editor, editorbase, serializer, onchanged and the shared keys,
            // and copies whatever remains into UserAttributes.
            var propertyInfo = PropertyInfo.FromDirective(directive);
            CodeDomUtil.AddPropertyMember(context, propertyInfo);
        }

        protected override List<AttributeDefinition> GetAttributes()
        {
            var attributes = new List<AttributeDefinition>();

            attributes.Add(new AttributeDefinition("Name", @"Name of the template property.", CompletionInfo.None, true));
            attributes.Add(new AttributeDefinition("Type", @"Type of the template property.", CompletionInfo.AnyType, true));
            attributes.Add(new AttributeDefinition("Default", @"Default value of the property.", CompletionInfo.InitializerExpression, false));
            attributes.Add(new AttributeDefinition("Optional", @"Whether the property is optional or not.", CompletionInfo.Boolean, false));
            attributes.Add(new AttributeDefinition("Category", @"Category for the template property.", CompletionInfo.Category, false));
            attributes.Add(new AttributeDefinition("Description", @"Description of the property.", CompletionInfo.None, false));
            attributes.Add(new AttributeDefinition("Editor", @"Type that should be used as the editor.", CompletionInfo.AnyType, false));
            attributes.Add(new AttributeDefinition("EditorBase", @"Base type of the editor.", CompletionInfo.AnyType, false));
            attributes.Add(new AttributeDefinition("Serializer", @"Type that should be used to serialize the property value.", CompletionInfo.FilteredType(typeof(IPropertySerializer)), false));
            attributes.Add(new AttributeDefinition("OnChanged", @"The event handler to fire when the property value changes.", CompletionInfo.FilteredMethod(typeof(EventHandler)), false));
            // No PropertyInfo field consumes DeepLoad, so its value reaches code generation only
            // through UserAttributes.
            attributes.Add(new AttributeDefinition("DeepLoad", @"Only used on SchemaExplorer objects. When set to true, SchemaExplorer will grab all your schema information in advance saving make multiple round trips back to your database.", CompletionInfo.Boolean, false));

            return attributes;
        }
    }
}
