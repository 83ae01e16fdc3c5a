/*
 * Turns the current ASP.NET request into an XML document under a request root. ToXml calls one
 * writer per section: headers, form fields, query string, cookies, server variables, browser
 * capabilities and user languages. Each writer reads HttpContext.Current when ToXml runs and
 * writes nothing when there is no HTTP context or its section is empty. Outside a web request, the
 * result is therefore just an empty request element. The class holds no state; Create only returns
 * a new instance.
 */
using System;
using System.Web;
using System.Xml;
using CodeSmith.Core.IO;

namespace CodeSmith.Insight.Client.ExtendedInfo
{
    public class RequestInfo
    {
        public const string XmlNamespace = "http://schemas.codesmithtools.com/insight/requestdata";

        public string ToXml()
        {
            using (StringEncodedWriter writer = new StringEncodedWriter())
            {
                XmlWriter xw = XmlWriter.Create(writer, ClientConstants.DefaultXmlWriterSettings);
                xw.WriteStartDocument();
                xw.WriteStartElement("request", XmlNamespace);

                // The call order fixes the order of the sections in the output.
                WriteHeaders(xw);
                WriteForms(xw);
                WriteQueryStrings(xw);
                WriteCookies(xw);
                WriteServerVariables(xw);
                WriteBrowserCapabilities(xw);
                WriteUserLanguages(xw);

                xw.WriteEndElement();
                xw.WriteEndDocument();
                xw.Flush();
                xw.Close();

                return writer.ToString();
            }
        }

        private void WriteCookies(XmlWriter writer)
        {
            // The count check keeps an empty cookies element out of the output; the same pattern
            // guards every collection section.
            if (!InHttpContext || HttpContext.Current.Request.Cookies.Count == 0) return;

            writer.WriteStartElement("cookies");
            foreach (string key in HttpContext.Current.Request.Cookies.AllKeys)
            {
                writer.WriteStartElement("cookie");
                writer.WriteAttributeString("name", key);
                // Only each cookie's Value string is written; other cookie properties are left
                // out.
                writer.WriteString(HttpContext.Current.Request.Cookies[key].Value);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void WriteForms(XmlWriter writer)
        {
            if (!InHttpContext || HttpContext.Current.Request.Form.Count == 0) return;

            // Both the container and each entry are named form, so a reader of the XML can tell
            // them apart only by nesting.
            writer.WriteStartElement("form");
            foreach (string key in HttpContext.Current.Request.Form.AllKeys)
            {
                writer.WriteStartElement("form");
                writer.WriteAttributeString("name", key);
                // For a field posted more than once, the collection indexer returns the values
                // joined with commas, so one element carries them all.
                writer.WriteString(HttpContext.Current.Request.Form[key]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void WriteHeaders(XmlWriter writer)
        {
            if (!InHttpContext || HttpContext.Current.Request.Headers.Count == 0) return;

            writer.WriteStartElement("headers");
            foreach (string key in HttpContext.Current.Request.Headers.AllKeys)
            {
                writer.WriteStartElement("header");
                writer.WriteAttributeString("name", key);
                writer.WriteString(HttpContext.Current.Request.Headers[key]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void WriteQueryStrings(XmlWriter writer)
        {
            if (!InHttpContext || HttpContext.Current.Request.QueryString.Count == 0) return;

            writer.WriteStartElement("queryStrings");
            foreach (string key in HttpContext.Current.Request.QueryString.AllKeys)
            {
                writer.WriteStartElement("queryString");
                writer.WriteAttributeString("name", key);
                writer.WriteString(HttpContext.Current.Request.QueryString[key]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        private void WriteServerVariables(XmlWriter writer)
        {
            if (!InHttpContext || HttpContext.Current.Request.ServerVariables.Count == 0) return;

            // Server variables are written in full, key by key, with no filtering of any entries.
            writer.WriteStartElement("serverVariables");
            foreach (string key in HttpContext.Current.Request.ServerVariables.AllKeys)
            {
                writer.WriteStartElement("serverVariable");
                writer.WriteAttributeString("name", key);
                writer.WriteString(HttpContext.Current.Request.ServerVariables[key]);
                writer.WriteEndElement();
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// Each capability sits in its own try with an empty catch. The property is read before
        /// WriteElementString writes anything, so a getter that throws just omits that one element
        /// and the rest still appear.
        /// </summary>
        private void WriteBrowserCapabilities(XmlWriter writer)
        {
            if(!InHttpContext || HttpContext.Current.Request.Browser == null) return;

            writer.WriteStartElement("browserCapabilities");
            try
            {
                writer.WriteElementString("ActiveXControls", HttpContext.Current.Request.Browser.ActiveXControls.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("AOL", HttpContext.Current.Request.Browser.AOL.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("BackgroundSounds", HttpContext.Current.Request.Browser.BackgroundSounds.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("Beta", HttpContext.Current.Request.Browser.Beta.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("Browser", HttpContext.Current.Request.Browser.Browser);
            }
            catch { }
            try
            {
                writer.WriteElementString("CDF", HttpContext.Current.Request.Browser.CDF.ToString());
            }
            catch { }
            try
            {
                // ClrVersion and the other Version-typed values are written through ToString, so a
                // null value throws and its element is left out by the surrounding catch.
                writer.WriteElementString("ClrVersion", HttpContext.Current.Request.Browser.ClrVersion.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("Crawler", HttpContext.Current.Request.Browser.Crawler.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("EcmaScriptVersion", HttpContext.Current.Request.Browser.EcmaScriptVersion.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("Frames", HttpContext.Current.Request.Browser.Frames.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("JavaApplets", HttpContext.Current.Request.Browser.JavaApplets.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("JScriptVersion", HttpContext.Current.Request.Browser.JScriptVersion.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("MSDomVersion", HttpContext.Current.Request.Browser.MSDomVersion.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("Tables", HttpContext.Current.Request.Browser.Tables.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("VBScript", HttpContext.Current.Request.Browser.VBScript.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("Version", HttpContext.Current.Request.Browser.Version);
            }
            catch { }
            try
            {
                writer.WriteElementString("W3CDomVersion", HttpContext.Current.Request.Browser.W3CDomVersion.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("Win16", HttpContext.Current.Request.Browser.Win16.ToString());
            }
            catch { }
            try
            {
                writer.WriteElementString("Win32", HttpContext.Current.Request.Browser.Win32.ToString());
            }
            catch { }

            writer.WriteEndElement();

            // Flushing here pushes the capability elements to the underlying writer before the
            // next section begins.
            writer.Flush();
        }

        private void WriteUserLanguages(XmlWriter writer)
        {
            // Both null and an empty array are treated as having no languages, which leaves out
            // the userLanguages element.
            if (!InHttpContext || HttpContext.Current.Request.UserLanguages == null || HttpContext.Current.Request.UserLanguages.Length == 0) return;

            writer.WriteStartElement("userLanguages");
            for (int index = 0; index < HttpContext.Current.Request.UserLanguages.Length; index++)
            {
                // Each entry is written as the request supplied it, for example "en;q=0.8", with
                // any quality suffix kept.
                writer.WriteElementString("userLanguage", HttpContext.Current.Request.UserLanguages[index]);
            }
            writer.WriteEndElement();
        }

        /// <summary>
        /// True whenever HttpContext.Current is set; every section writer returns early when it is
        /// false.
        /// </summary>
        internal static bool InHttpContext
        {
            get
            {
                return HttpContext.Current != null;
            }
        }

        /// <summary>
        /// Returns a new instance on each call; there is no cache, unlike MachineInfo.Create.
        /// </summary>
        public static RequestInfo Create()
        {
            RequestInfo info = new RequestInfo();

            return info;
        }    
    }
}
