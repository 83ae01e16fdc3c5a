/*
 * Adds to Actipro's .NET classification type provider the classification types for template names,
 * attribute names and values, comments, code and delimiters.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Languages.DotNet;

namespace CodeSmith.Engine.Parser
{
    public interface ITemplateClassificationTypeProvider : IDotNetClassificationTypeProvider
    {
        IClassificationType TemplateName { get; }
        IClassificationType TemplateAttributeName { get; }
        IClassificationType TemplateAttributeValue { get; }
        IClassificationType TemplateComment { get; }
        IClassificationType TemplateCode { get; }
        IClassificationType TemplateDelimiter { get; }
    }
}
