using System;

namespace SchemaExplorer
{
	/// <summary>
	/// A schema provider named by its assembly-qualified type name; the type is loaded only when a
	/// provider is made from it.
	/// </summary>
	public class SchemaProvider
	{
		public SchemaProvider(string typeName)
		{
			TypeName = typeName;
		}

		public string TypeName { get; private set; }

		/// <summary>The bare class name ("SqlSchemaProvider").</summary>
		public string DisplayName
		{
			get
			{
				string fullName = TypeName.Split(',')[0].Trim();
				return fullName.Substring(fullName.LastIndexOf('.') + 1);
			}
		}

		public IDbSchemaProvider CreateProvider()
		{
			return (IDbSchemaProvider)Activator.CreateInstance(Type.GetType(TypeName, true));
		}
	}
}
