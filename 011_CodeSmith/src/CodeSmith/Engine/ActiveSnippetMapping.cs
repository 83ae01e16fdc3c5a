using System.Collections.Generic;
using System.IO;
using System.Xml.Serialization;
using CodeSmith.Engine.Schema;

namespace CodeSmith.Engine
{
	/// <summary>
	/// An ActiveSnippet: the alias typed in the editor, the extensions of the files it applies to,
	/// and the template it renders, with the template properties its arguments fill in order.
	/// </summary>
	public class ActiveSnippetMapping
	{
		private readonly List<string> _arguments = new List<string>();

		[XmlAttribute("alias")]
		public string Alias { get; set; }

		[XmlAttribute("targetLanguage")]
		public string TargetLanguage { get; set; }

		/// <summary>Separated by ';', ',' or spaces, e.g. ".cs;.vb".</summary>
		[XmlAttribute("targetExtensions")]
		public string TargetExtensions { get; set; }

		[XmlAttribute("templateName")]
		public string TemplateName { get; set; }

		[XmlAttribute("templateFile")]
		public string TemplateFile { get; set; }

		/// <summary>The template properties the arguments after the alias are given to, in order.</summary>
		[XmlArray("arguments")]
		[XmlArrayItem("argument")]
		public List<string> Arguments
		{
			get { return _arguments; }
		}

		/// <summary>Property values set before the arguments.</summary>
		[XmlElement("propertySet")]
		public PropertySet PropertySet { get; set; }

		/// <summary>"cv - CustomEvent (C#)".</summary>
		[XmlIgnore]
		public string DisplayName
		{
			get { return string.Format("{0} - {1} ({2})", Alias, TemplateName, TargetLanguage); }
		}

		/// <summary>"cv &lt;EventName&gt; &lt;Arguments&gt;".</summary>
		[XmlIgnore]
		public string SnippetUsage
		{
			get { return Alias + string.Concat(_arguments.ConvertAll(a => " <" + a + ">")); }
		}

		/// <summary>True when the mapping can be used: it has an alias and its template file exists.</summary>
		public bool Validate()
		{
			return !string.IsNullOrWhiteSpace(Alias) && !string.IsNullOrEmpty(TemplateFile) && File.Exists(TemplateFile);
		}

		public override bool Equals(object obj)
		{
			var other = obj as ActiveSnippetMapping;
			return other != null && other.Alias == Alias && other.TargetExtensions == TargetExtensions && other.TemplateFile == TemplateFile;
		}

		public override int GetHashCode()
		{
			return (Alias ?? string.Empty).GetHashCode();
		}
	}

	public class ActiveSnippetMappingCollection : List<ActiveSnippetMapping>
	{
	}
}
