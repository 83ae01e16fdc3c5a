/*
 * Single shared provider of the classification types that template highlighting uses, each stored
 * under a fixed string key in a concurrent registry. The constructor fills the registry once;
 * every property then looks up its key on each read. Because lookups use the dictionary indexer, a
 * property whose key was never registered throws KeyNotFoundException, so each property key must
 * also appear in RegisterAll.
 */
using ActiproSoftware.Text;
using ActiproSoftware.Text.Implementation;
using ActiproSoftware.Text.Languages.DotNet;
using CodeSmith.Core.Component;

namespace CodeSmith.Engine.Parser
{
	public class TemplateClassificationTypeProvider : SingletonBase<TemplateClassificationTypeProvider>, ITemplateClassificationTypeProvider
	{
		#region Fields

		/// <summary>
		/// Keys use the default case-sensitive string comparison, so a property key must match its
		/// registered key exactly.
		/// </summary>
		private readonly TemplateClassificationTypeRegistry _registry;

		#endregion

		#region Constructors

		/// <summary>
		/// The constructor is protected, so instances come from SingletonBase rather than direct
		/// construction.
		/// </summary>
		protected TemplateClassificationTypeProvider()
		{
			// The registry must exist before RegisterAll runs, since registration writes straight
			// into it.
			_registry = new TemplateClassificationTypeRegistry();

			RegisterAll();
		}

		#endregion

		#region Properties

		/// <summary>
		/// Each property reads the registry on every call rather than caching the result, so it
		/// returns whatever is stored under its key at that moment.
		/// </summary>
		public IClassificationType PlainText
		{
			get { return GetClassification("PlainText"); }
		}

		public IClassificationType TemplateName
		{
			get { return GetClassification("TemplateName"); }
		}

		public IClassificationType TemplateAttributeName
		{
			get { return GetClassification("TemplateAttributeName"); }
		}

		public IClassificationType TemplateAttributeValue
		{
			get { return GetClassification("TemplateAttributeValue"); }
		}

		public IClassificationType TemplateComment
		{
			get { return GetClassification("TemplateComment"); }
		}

		public IClassificationType TemplateCode
		{
			get { return GetClassification("TemplateCode"); }
		}

		public IClassificationType TemplateDelimiter
		{
			get { return GetClassification("TemplateDelimiter"); }
		}

		public IClassificationType CSharpVerbatimString
		{
			get { return GetClassification("CSharpVerbatimString"); }
		}

		public IClassificationType Comment
		{
			get { return GetClassification("Comment"); }
		}

		public IClassificationType Identifier
		{
			get { return GetClassification("Identifier"); }
		}

		public IClassificationType Keyword
		{
			get { return GetClassification("Keyword"); }
		}

		public IClassificationType Number
		{
			get { return GetClassification("Number"); }
		}

		public IClassificationType Operator
		{
			get { return GetClassification("Operator"); }
		}

		public IClassificationType PreprocessorKeyword
		{
			get { return GetClassification("PreprocessorKeyword"); }
		}

		public IClassificationType String
		{
			get { return GetClassification("String"); }
		}

		public IClassificationType VBXmlLiteral
		{
			get { return GetClassification("VBXmlLiteral"); }
		}

		public IClassificationType XmlDocumentationComment
		{
			get { return GetClassification("XmlDocumentationComment"); }
		}

		public IClassificationType XmlDocumentationTag
		{
			get { return GetClassification("XmlDocumentationTag"); }
		}

		/// <summary>Gets the <see cref="IClassificationTypeRegistry"/> instance that contains all registered
		/// classification types.</summary>
		/// <value>An <see cref="IClassificationTypeRegistry"/> instance, or <see langword="null"/> if not supported.</value>
		public IClassificationTypeRegistry Registry
		{
			// Returns the live registry rather than a copy, so anything added or replaced through
			// it is seen by the properties above.
			get { return _registry; }
		}

		#endregion

		#region Methods

		private void RegisterClassification(string key, string description)
		{
			// A key that is already present is left as it is, so registering it twice keeps the
			// first description.
			if (!_registry.ContainsKey(key))
				_registry.TryAdd(key, new ClassificationType(key, description));
		}

		private IClassificationType GetClassification(string key)
		{
			// Throws KeyNotFoundException for an unregistered key rather than returning null.
			return _registry[key];
		}

		private void RegisterAll()
		{
			// Each key here must match its property's lookup string character for character.
			RegisterClassification("PlainText", "Plain Text");
			RegisterClassification("TemplateName", "Template Name");
			RegisterClassification("TemplateAttributeName", "Template Attribute Name");
			RegisterClassification("TemplateAttributeValue", "Template Attribute Value");
			RegisterClassification("TemplateComment", "Template Comment");
			RegisterClassification("TemplateCode", "Template Code");
			RegisterClassification("TemplateDelimiter", "Template Delimiter");
			RegisterClassification("CSharpVerbatimString", "C# Verbatim String");

			// These keys follow the template-specific entries above, under general code-element
			// names.
			RegisterClassification("Comment", "Comment");
			RegisterClassification("Identifier", "Identifier");
			RegisterClassification("Keyword", "Keyword");
			RegisterClassification("Number", "Number");
			RegisterClassification("Operator", "Operator");
			RegisterClassification("PreprocessorKeyword", "Preprocessor Keyword");
			RegisterClassification("String", "String");
			RegisterClassification("VBXmlLiteral", "VB Xml Literal");
			RegisterClassification("XmlDocumentationComment", "Xml Documentation Comment");
			RegisterClassification("XmlDocumentationTag", "Xml Documentation Tag");
		}

		#endregion
	}
}
