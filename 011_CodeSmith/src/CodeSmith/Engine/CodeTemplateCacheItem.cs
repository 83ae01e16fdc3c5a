using System;
using System.Xml.Serialization;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Persisted with XmlSerializer under the lower-case element names; all string fields start
	/// empty rather than null.
	/// </summary>
	public class CodeTemplateCacheItem
	{
		private int _contentHashCode;
		private string _assemblyLocation = string.Empty;
		private string _namespace = string.Empty;
		private string _templatePath = string.Empty;
		private string _typeName = string.Empty;
		/// <summary>
		/// MinValue means no expiration date has been set.
		/// </summary>
		private DateTime _expirationDate = DateTime.MinValue;
		private string _engineVersion = string.Empty;

		/// <summary>
		/// Initializes a new instance of the <see cref="CodeTemplateCacheItem"/> class.
		/// </summary>
		public CodeTemplateCacheItem()
		{
		}

		/// <summary>
		/// Gets or sets the CodeTemplate path.
		/// </summary>
		/// <value>The CodeTemplate path.</value>
		[XmlElement("templatePath")]
		public string TemplatePath
		{
			get => _templatePath;
		    set => _templatePath = value;
		}

	    /// <summary>
		/// Gets or sets the content hash code.
		/// </summary>
		/// <value>The content hash code.</value>
		[XmlElement("contentHashCode")]
		public Int32 ContentHashCode
		{
			// Stores the hash of template content so a change in the template can be told apart
			// from the cached compile.
			get => _contentHashCode;
		    set => _contentHashCode = value;
		}

	    /// <summary>
		/// Gets or sets the location of the compiled assembly.
		/// </summary>
		/// <value>The location of the assembly.</value>
		[XmlElement("assemblyLocation")]
		public string AssemblyLocation
		{
			get => _assemblyLocation;
		    set => _assemblyLocation = value;
		}

	    /// <summary>
		/// Gets or sets the Namespace.
		/// </summary>
		/// <value>The Namespace.</value>
		[XmlElement("namespace")]
		public string Namespace
		{
			get => _namespace;
		    set => _namespace = value;
		}

	    /// <summary>
		/// Gets or sets the name of the type.
		/// </summary>
		/// <value>The type name.</value>
		[XmlElement("typeName")]
		public string TypeName
		{
			get => _typeName;
		    set => _typeName = value;
		}

	    /// <summary>
		/// Gets or sets the date the assembly is no longer valid.
		/// </summary>
		/// <value>The expiration date.</value>
		[XmlElement("expirationDate")]
		public DateTime ExpirationDate
		{
			get => _expirationDate;
		    set => _expirationDate = value;
		}

	    /// <summary>
		/// Gets or sets the version of the engine used to compile the cache.
		/// </summary>
		/// <value>The engine version.</value>
		[XmlElement("engineVersion")]
		public string EngineVersion
		{
			// Records the engine version of the compile, so a cache entry from a different engine
			// version can be told apart.
			get => _engineVersion;
		    set => _engineVersion = value;
		}
	}
}
