/*
 * Saves a set of named settings and a set of rules as one XML document in a "Server.config" file
 * in isolated storage, under the given store id. Save opens the file through
 * WorkingStorageDirectory, empties it and passes the stream to WriteStream, which writes all
 * settings first and then all rules under a single insight root. An IOException is logged,
 * followed by a half-second pause and a second attempt. Save returns true on the first success and
 * false after two failures; other exception types are not caught.
 */
using System.Collections.Generic;
using System.IO;
using System.IO.IsolatedStorage;
using System.Threading;
using System.Xml;
using CodeSmith.Insight.Model;

namespace CodeSmith.Insight.Client.Configuration
{
    internal static class ConfigurationWriter
    {
        public static bool Save(string storeId, IDictionary<string, string> configuration, ICollection<ConfigurationRule> rules)
        {
            // Two attempts in total: if the first one throws an IOException, the loop runs once
            // more with a new WorkingStorageDirectory.
            for (int i = 0; i < 2; i++)
            {
                using (WorkingStorageDirectory wsd = new WorkingStorageDirectory(storeId))
                {
                    IsolatedStorageFileStream stream = null;

                    try
                    {
                        stream = wsd.ReadWriteStream("Server.config");
                        // Truncating first matters when the new document is shorter than the old
                        // one: without it, the old file's trailing bytes would stay after the new
                        // root element and the file would no longer parse as XML.
                        stream.SetLength(0);
                        WriteStream(stream, configuration, rules);

                        return true;
                    }
                    catch (IOException ex)
                    {
                        Logger.Error(typeof (ConfigurationWriter), ex, "Unable to save Configuration data to local storage: {0}", ex.Message);

                        // The pause also runs after the second failure, so a fully failed Save
                        // takes about one second before it returns false.
                        Thread.Sleep(500);
                    }
                    finally
                    {
                        // The stream is null when ReadWriteStream itself threw, so there is
                        // nothing to close in that case.
                        if (stream != null)
                        {
                            stream.Close();
                        }
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Produces, for example, &lt;insight&gt;&lt;configuration
        /// name="k"&gt;v&lt;/configuration&gt;&lt;rule
        /// name="r"&gt;set&lt;/rule&gt;&lt;/insight&gt;, with entries in the enumeration order of
        /// each collection.
        /// </summary>
        private static void WriteStream(Stream stream, IDictionary<string, string> configuration, IEnumerable<ConfigurationRule> rules)
        {
            using (XmlWriter writer = XmlWriter.Create(stream, ClientConstants.DefaultXmlWriterSettings))
            {
                writer.WriteStartDocument();
                writer.WriteStartElement("insight");
                {
                    foreach (var setting in configuration)
                    {
                        writer.WriteStartElement("configuration");
                        writer.WriteAttributeString("name", setting.Key);
                        writer.WriteString(setting.Value);
                        writer.WriteEndElement();
                    }

                    foreach (ConfigurationRule rule in rules)
                    {
                        writer.WriteStartElement("rule");
                        writer.WriteAttributeString("name", rule.Name);
                        writer.WriteString(rule.RuleSet);
                        writer.WriteEndElement();
                    }
                }
                writer.WriteEndElement();
                writer.Flush();
                writer.Close();
            }
        }
    }
}
