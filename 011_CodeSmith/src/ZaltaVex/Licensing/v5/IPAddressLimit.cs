/*
 * Passes a license check only when an address of the running server falls inside one of the
 * configured ranges. In a web request the address the request arrived on is tested; otherwise
 * every address DNS reports for the machine name is tested, and that lookup is cached in the
 * context so it runs once per context. Validate and Granted report failures through the context,
 * while Peek checks silently. Range edits are forwarded as change events for "Ranges", and the
 * ranges round-trip through XML as Range elements with first and last attributes.
 */
using System;
using System.Net.NetworkInformation;
using System.Net;
using System.Net.Sockets;

namespace ZaltaVex.Licensing.v5
{
    [Serializable]
    internal class IPAddressLimit : Limit
    {
        IPRangeCollection _ranges = new IPRangeCollection();

        public IPAddressLimit()
        {
            // Subscribed once in the constructor, so every change to the range collection is
            // forwarded.
            _ranges.Changed += new CollectionEventHandler(_ranges_Changed);
        }

        private void _ranges_Changed(object sender, CollectionEventArgs e)
        {
            this.OnCollectionChanged(sender, "Ranges", e);

            // Bubbling to the license happens only once the limit belongs to one.
            if (License != null)
                License.AttachChangeBubbler ( e );
        }

        public IPRangeCollection Ranges
        {
            get
            {
                return _ranges;
            }
        }

        #region Overrides

        public override string Description
        {
            get
            {
                return SR.GetString("M_IPLimitDescription");
            }
        }
    
        public override string Name
        {
            get
            {
                return "IP Address";
            }
        }

        public override ValidationResult Validate( SecureLicenseContext context)
        {
            if (IsIPValid(context, true))
                return base.Validate(context);

            return ValidationResult.Invalid;
        }

        /// <summary>
        /// Returns true at the first range that holds a tested address. Any exception, such as an
        /// unparsable address or a failed DNS lookup, is caught and reported as a high-severity
        /// E_InvalidMachineIP, and false is returned.
        /// </summary>
        protected bool IsIPValid(SecureLicenseContext context, bool reportError)
        {
            try
            {
                var httpContext = context.GetHttpContext();
                if (httpContext != null)
                {
                    // LOCAL_ADDR is the server-side address the request came in on, not the
                    // client's.
                    IPAddress ip = IPAddress.Parse(httpContext.Request.ServerVariables["LOCAL_ADDR"]);
                    foreach (IPRange range in this.Ranges)
                    {
                        if (range.Contains(ip))
                            return true;
                    }

                    if (reportError)
                            context.ReportError("E_InvalidRequestIP", this, ip);
                }
                else
                {
                    // Cached under LimitId plus ".MachineIp", so each limit keeps its own entry
                    // and repeated checks in one context skip the DNS call.
                    IPHostEntry machineIP = context.Items[this.LimitId + ".MachineIp"] as IPHostEntry;
                    if (machineIP == null)
                    {
                        machineIP = Dns.Resolve(Environment.MachineName);
                        context.Items[this.LimitId + ".MachineIp"] = machineIP;
                    }

                    foreach (IPAddress address in machineIP.AddressList)
                    {
                        foreach (IPRange range in this.Ranges)
                        {
                            if (range.Contains(address))
                                return true;
                        }
                    }

                    if (reportError)
                        context.ReportError("E_InvalidMachineIP", this);
                }
            }
            catch (Exception ex)
            {
                if (reportError)
                    context.ReportError("E_InvalidMachineIP", this, ex, ErrorSeverity.High);
            }

            return false;
        }

        public static int CompareIPAddresses(IPAddress ip1, IPAddress ip2)
        {
            if (ip1 == null && ip2 == null)
                return 0;
            if (ip1 == null)
                return -1;
            if (ip2 == null)
                return 1;
            if (ip1.AddressFamily != ip2.AddressFamily)
                return ((IComparable)ip1.AddressFamily).CompareTo(ip2.AddressFamily);

            byte[] bytes1 = ip1.GetAddressBytes();
            byte[] bytes2 = ip2.GetAddressBytes();
            for (int i = 0; i < bytes1.Length; i++)
            {
                int result = ((IComparable)bytes1[i]).CompareTo(bytes2[i]);
                if (result != 0)
                    return result;
            }
            return 0;
        }

        public override ValidationResult Granted(SecureLicenseContext context)
        {
            if (IsIPValid(context, true))
                return base.Granted ( context );

            return ValidationResult.Invalid;
        }

        /// <summary>
        /// Same check as Granted but with reportError false, so a failure gives PeekResult.Invalid
        /// without a report.
        /// </summary>
        public override PeekResult Peek(SecureLicenseContext context)
        {   
            if (IsIPValid(context, false))
                return base.Peek ( context );

            return PeekResult.Invalid;
        }
        #endregion
    
        #region XML

        protected override bool ReadFromXml(System.Xml.XmlReader reader)
        {
            // Ranges are cleared first, so reading replaces the existing ranges instead of
            // appending to them.
            _ranges.Clear();
            
            if (reader.IsEmptyElement)
            {
                reader.Read();
                return true;
            }

            reader.Read();
            while (!reader.EOF)
            {
                if (reader.IsStartElement())
                {
                    switch (reader.Name)
                    {
                        case "Range":
                        {
                            string first = reader.GetAttribute("first");
                            string last = reader.GetAttribute("last");

                            // A Range missing either bound fails the read, and IPAddress.Parse
                            // throws on text that is not an address.
                            if (first == null || first.Length == 0)
                                return false;
    
                            if (last == null || last.Length == 0)
                                return false;

                            _ranges.Add(new IPRange(IPAddress.Parse(first), IPAddress.Parse(last)));

                            reader.Read();
                            break;
                        }
                        case "Limit":
                        {
                            if (!ReadChildLimit(reader))
                                return false;
                            break;
                        }
                        default:
                            reader.Skip();
                            break;
                    }
                }
                else
                {
                    reader.Read();
                    break;
                }
            }

            return true;
        }

        protected override bool WriteToXml(System.Xml.XmlWriter writer, LicenseSaveType signing)
        {
            // A range with a missing bound stops the write with false after earlier ranges have
            // already been written.
            foreach (IPRange range in _ranges)
            {
                if (range.First == null || range.Last == null)
                    return false;

                writer.WriteStartElement("Range");
                writer.WriteAttributeString("first", range.First.ToString());
                writer.WriteAttributeString("last", range.Last.ToString());
                writer.WriteEndElement();
            }

            return true;
        }
        #endregion
    }
}
