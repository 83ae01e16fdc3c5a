using System.Collections.Generic;
using System.Xml.Serialization;

namespace CodeSmith.Engine
{
	/// <summary>A short name for a merge strategy type, e.g. "InsertRegion".</summary>
	public class MergeStrategyAlias
	{
		public MergeStrategyAlias()
		{
		}

		public MergeStrategyAlias(string name, string typeName)
		{
			Name = name;
			TypeName = typeName;
		}

		[XmlAttribute("name")]
		public string Name { get; set; }

		[XmlAttribute("type")]
		public string TypeName { get; set; }

		public override bool Equals(object obj)
		{
			MergeStrategyAlias other = obj as MergeStrategyAlias;
			return other != null && other.Name == Name && other.TypeName == TypeName;
		}

		public override int GetHashCode()
		{
			return (Name ?? string.Empty).GetHashCode();
		}
	}

	public class MergeStrategyAliasCollection : List<MergeStrategyAlias>
	{
	}
}
