using System.IO;
using System.Xml;

namespace CodeSmith.Core.Helpers
{
	public static class XmlHelper
	{
		/// <summary>
		/// The namespace of the first element in document order that has one; null when none has
		/// one or the text is not well-formed XML.
		/// </summary>
		public static string GetFirstNamespace(string xml)
		{
			try
			{
				using (var reader = XmlReader.Create(new StringReader(xml)))
					while (reader.Read())
						if (reader.NodeType == XmlNodeType.Element && reader.NamespaceURI.Length > 0)
							return reader.NamespaceURI;
			}
			catch (XmlException)
			{
			}

			return null;
		}
	}
}
