/*
 * Trace listener that keeps the most recent trace messages in memory instead of writing them
 * anywhere. Each write appends to a queue and then drops the oldest entries beyond
 * RecentHistoryLogLimit, which is read from the current InsightManager configuration on every
 * write, so a change to the limit takes effect at the next message. ToString joins the kept
 * messages, and ToXml wraps each one in a Trace element.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using System.Xml;

namespace CodeSmith.Insight.Client.Diagnostics
{
    public class InsightTraceListener : TraceListener
    {
        public const string XmlNamespace = "http://schemas.codesmithtools.com/insight/tracedata";

        private Queue<string> _innerList;

        public InsightTraceListener()
        {
            _innerList = new Queue<string>();
        }

        public override void WriteLine(string message)
        {
            // A WriteLine call becomes a single queue entry that ends with a newline, so it counts
            // once toward the limit.
            Write(message + Environment.NewLine);
        }

        public override void Write(string message)
        {
            var limit = InsightManager.Current.Configuration.RecentHistoryLogLimit;
            InnerList.Enqueue(message);

            // Trims from the oldest end. With a limit of 3, a fourth message dequeues the first
            // one. With a limit of 0 or below, the queue is emptied, so nothing is kept.
            while (InnerList.Count > 0 && InnerList.Count > limit)
            {
                InnerList.Dequeue();
            }
        }

        public override string ToString()
        {
            StringBuilder traces = new StringBuilder();

            foreach (string trace in InnerList)
            {
                // Entries are joined without a separator; only those written through WriteLine
                // carry their own line break.
                traces.Append(trace);
            }

            return traces.ToString();
        }

        public string ToXml()
        {
            StringBuilder sb = new StringBuilder();

            XmlWriter writer = XmlWriter.Create(sb, ClientConstants.DefaultXmlWriterSettings);
            writer.WriteStartDocument();
            writer.WriteStartElement("TraceListener", XmlNamespace);

            foreach (string trace in InnerList)
            {
                // Each message is written as its own Trace element in order from oldest to newest,
                // with XML special characters escaped by the writer.
                writer.WriteElementString("Trace", trace);
            }

            writer.WriteEndElement();
            writer.WriteEndDocument();
            writer.Close();

            return sb.ToString();
        }

        private Queue<string> InnerList
        {
            get { return _innerList; }
        }
    }
}
