/*
 * Provides one shared set of classification types for template markup and .NET code tokens. The
 * constructor fills a concurrent registry with each key once. After that, every property is a
 * plain lookup by the same key. The Registry property exposes that same store to callers that
 * enumerate it or look types up directly.
 */
using CodeSmith.Core.Component;

namespace CodeSmith.Engine.Parser
{
	public class TemplateClassificationTypeProvider : SingletonBase<TemplateClassificationTypeProvider>, ActiproSoftware.Text.Languages.DotNet.IDotNetClassificationTypeProvider, ITemplateClassificationTypeProvider
	{
		private readonly TemplateClassificationTypeRegistry registry;

		/// <summary>
		/// Protected, so only the class and its derived types can construct it. The registry has to
		/// exist before RegisterAll runs, because RegisterAll writes into it.
		/// </summary>
		protected TemplateClassificationTypeProvider()
		{
			this.registry = new TemplateClassificationTypeRegistry();
			this.RegisterAll();
		}

		/// <summary>
		/// Each property key must match a key passed to Register in RegisterAll, so a new property
		/// also needs a matching Register call.
		/// </summary>
		public ActiproSoftware.Text.IClassificationType PlainText
		{
			get { return this.GetClassificationType("PlainText"); }
		}

		public ActiproSoftware.Text.IClassificationType TemplateBlock
		{
			get { return this.GetClassificationType("TemplateBlock"); }
		}

		public ActiproSoftware.Text.IClassificationType TemplateName
		{
			get { return this.GetClassificationType("TemplateName"); }
		}

		public ActiproSoftware.Text.IClassificationType TemplateAttributeName
		{
			get { return this.GetClassificationType("TemplateAttributeName"); }
		}

		public ActiproSoftware.Text.IClassificationType TemplateAttributeValue
		{
			get { return this.GetClassificationType("TemplateAttributeValue"); }
		}

		public ActiproSoftware.Text.IClassificationType TemplateComment
		{
			get { return this.GetClassificationType("TemplateComment"); }
		}

		public ActiproSoftware.Text.IClassificationType TemplateCode
		{
			get { return this.GetClassificationType("TemplateCode"); }
		}

		public ActiproSoftware.Text.IClassificationType TemplateDelimiter
		{
			get { return this.GetClassificationType("TemplateDelimiter"); }
		}

		public ActiproSoftware.Text.IClassificationType CSharpVerbatimString
		{
			get { return this.GetClassificationType("CSharpVerbatimString"); }
		}

		public ActiproSoftware.Text.IClassificationType Comment
		{
			get { return this.GetClassificationType("Comment"); }
		}

		public ActiproSoftware.Text.IClassificationType Hyperlink
		{
			get { return this.GetClassificationType("Hyperlink"); }
		}

		public ActiproSoftware.Text.IClassificationType Identifier
		{
			get { return this.GetClassificationType("Identifier"); }
		}

		public ActiproSoftware.Text.IClassificationType Keyword
		{
			get { return this.GetClassificationType("Keyword"); }
		}

		public ActiproSoftware.Text.IClassificationType Number
		{
			get { return this.GetClassificationType("Number"); }
		}

		public ActiproSoftware.Text.IClassificationType Operator
		{
			get { return this.GetClassificationType("Operator"); }
		}

		public ActiproSoftware.Text.IClassificationType PreprocessorKeyword
		{
			get { return this.GetClassificationType("PreprocessorKeyword"); }
		}

		public ActiproSoftware.Text.IClassificationType String
		{
			get { return this.GetClassificationType("String"); }
		}

		public ActiproSoftware.Text.IClassificationType VBXmlLiteral
		{
			get { return this.GetClassificationType("VBXmlLiteral"); }
		}

		public ActiproSoftware.Text.IClassificationType XmlDocumentationComment
		{
			get { return this.GetClassificationType("XmlDocumentationComment"); }
		}

		public ActiproSoftware.Text.IClassificationType XmlDocumentationTag
		{
			get { return this.GetClassificationType("XmlDocumentationTag"); }
		}

		public ActiproSoftware.Text.IClassificationTypeRegistry Registry
		{
			get { return this.registry; }
		}

		/// <summary>
		/// Adds a ClassificationType only when the key is absent, so registering a key again keeps
		/// the first entry and its description. The key also serves as the type's identifier, and
		/// description is the readable label, for example "URL Hyperlink" for Hyperlink.
		/// </summary>
		private void Register(string key, string description)
		{
			if (!this.registry.ContainsKey(key))
			{
				this.registry.TryAdd(key, new ActiproSoftware.Text.Implementation.ClassificationType(key, description));
			}
		}

		/// <summary>
		/// The dictionary indexer throws KeyNotFoundException for an unregistered key instead of
		/// returning null.
		/// </summary>
		private ActiproSoftware.Text.IClassificationType GetClassificationType(string key)
		{
			return this.registry[key];
		}

		/// <summary>
		/// Registers twenty types. The dictionary uses its default case-sensitive comparer, so each
		/// key must be spelled exactly as the properties spell it.
		/// </summary>
		private void RegisterAll()
		{
			this.Register("PlainText", "Plain Text");
			this.Register("TemplateBlock", "Template Block");
			this.Register("TemplateName", "Template Name");
			this.Register("TemplateAttributeName", "Template Attribute Name");
			this.Register("TemplateAttributeValue", "Template Attribute Value");
			this.Register("TemplateComment", "Template Comment");
			this.Register("TemplateCode", "Template Code");
			this.Register("TemplateDelimiter", "Template Delimiter");
			this.Register("CSharpVerbatimString", "C# Verbatim String");
			this.Register("Comment", "Comment");
			this.Register("Hyperlink", "URL Hyperlink");
			this.Register("Identifier", "Identifier");
			this.Register("Keyword", "Keyword");
			this.Register("Number", "Number");
			this.Register("Operator", "Operator");
			this.Register("PreprocessorKeyword", "Preprocessor Keyword");
			this.Register("String", "String");
			this.Register("VBXmlLiteral", "VB Xml Literal");
			this.Register("XmlDocumentationComment", "Xml Documentation Comment");
			this.Register("XmlDocumentationTag", "Xml Documentation Tag");
		}
	}
}
