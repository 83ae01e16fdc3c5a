/*
 * Builds an XML document rooted at a Usage element in XmlNamespace and returns it as a string. It
 * holds the install identifier, install date, start count and submit count from the current
 * InsightManager's local storage. CaseExtensions.AddUsageStats attaches it as Usage.xml.
 */
using System.Xml;
using CodeSmith.Insight.Model;

namespace CodeSmith.Insight.Client.ExtendedInfo
{
	public class UsageInfo
	{
		public const string XmlNamespace = "http://schemas.vendor.example/insight/usagedata";

		public static string ToXml()
		{
			using (var stringWriter = new CodeSmith.Core.IO.StringEncodedWriter())
			using (XmlWriter writer = XmlWriter.Create(stringWriter, ClientConstants.DefaultXmlWriterSettings))
			{
				writer.WriteStartDocument();
				writer.WriteStartElement("Usage", XmlNamespace);

				// usage stats
				writer.WriteElementString("InstallIdentifier", InsightManager.Current.LocalStorage.InstallIdentifier.ToString());
				writer.WriteElementString("InstallDate", InsightManager.Current.LocalStorage.InstallDate.ToString());
				writer.WriteElementString("StartCount", InsightManager.Current.LocalStorage.StartCount.ToString());
				writer.WriteElementString("SubmitCount", InsightManager.Current.LocalStorage.SubmitCount.ToString());

				writer.WriteEndElement();
				writer.WriteEndDocument();
				// The writer is flushed and closed before the string writer is read, so all
				// buffered output is in the returned text.
				writer.Flush();
				writer.Close();

				return stringWriter.ToString();
			}
		}
	}
}
