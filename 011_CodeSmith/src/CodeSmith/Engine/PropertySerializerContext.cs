using System.Reflection;

namespace CodeSmith.Engine
{
	/// <summary>What a property serializer is told about the property set it reads or writes.</summary>
	public class PropertySerializerContext
	{
		/// <summary>The folder that relative paths in the property set are resolved against.</summary>
		public string WorkingDirectory { get; set; }

		/// <summary>The template whose property is read or written.</summary>
		public CodeTemplate Instance { get; set; }

		/// <summary>The template property.</summary>
		public PropertyInfo PropertyInfo { get; set; }
	}
}
