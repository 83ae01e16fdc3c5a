using System.Collections.Generic;
using System.Xml.Serialization;

namespace CodeSmith.Engine
{
	/// <summary>How the region markers of a language look, for the language keys it is known by.</summary>
	public class LanguageRegionDefinition
	{
		private readonly DelimitedStringCollection _languageKeys = new DelimitedStringCollection();

		[XmlArray("languageKeys")]
		[XmlArrayItem("key")]
		public DelimitedStringCollection LanguageKeys
		{
			get { return _languageKeys; }
		}

		[XmlElement("regionStartRegex")]
		public string RegionStartRegex { get; set; }

		[XmlElement("regionEndRegex")]
		public string RegionEndRegex { get; set; }

		public override bool Equals(object obj)
		{
			LanguageRegionDefinition other = obj as LanguageRegionDefinition;
			return other != null && other._languageKeys.ToString() == _languageKeys.ToString()
				&& other.RegionStartRegex == RegionStartRegex && other.RegionEndRegex == RegionEndRegex;
		}

		public override int GetHashCode()
		{
			return _languageKeys.ToString().GetHashCode();
		}
	}

	public class LanguageRegionDefinitionCollection : List<LanguageRegionDefinition>
	{
	}
}
