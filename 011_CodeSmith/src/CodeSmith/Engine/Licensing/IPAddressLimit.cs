/*
 * Restricts a license to machines whose IP address falls inside any of a list of ranges. In a web
 * request it checks the server's local address (LOCAL_ADDR). Otherwise it resolves the machine
 * name through DNS, caches the result in the session, and tries every address of the host.
 * Validate, ValidateCore and ValidateWithoutReport all use IsAddressAllowed and differ only in
 * whether failures are reported. Range edits are passed on as change notifications to the owning
 * license, and ranges persist as Range elements with first and last attributes.
 */
using System;
using System.Net;
using System.Web;
using System.Xml;
using App.Imaging;

namespace CodeSmith.Engine.Licensing
{
	[Serializable]
	internal class IPAddressLimit : Limit
	{
		private IPRangeCollection _ranges = new IPRangeCollection();

		public IPAddressLimit()
		{
			// The subscription forwards every range-collection change as a "Ranges" change of this
			// limit.
			_ranges.Changed += OnRangesChanged;
		}

		private void OnRangesChanged(object sender, CollectionItemEventArgs e)
		{
			OnChanged(sender, "Ranges", e);
			if (License != null) License.OnDescription(e);
		}

		public IPRangeCollection Ranges
		{
			get { return _ranges; }
		}

		public override string Description
		{
			get { return ResourceStrings.GetString("M_IPLimitDescription"); }
		}

		public override string Name
		{
			get { return "IP Address"; }
		}

		public override ValidationResult Validate(LicenseSession context)
		{
			if (!IsAddressAllowed(context, true))
			{
				return ValidationResult.Failure;
			}

			return base.Validate(context);
		}

		/// <summary>
		/// Returns true as soon as any range contains any candidate address. A miss, and any
		/// exception, gives false, reporting an error only when report is set.
		/// </summary>
		protected bool IsAddressAllowed(LicenseSession context, bool report)
		{
			try
			{
				HttpContext httpContext = context.GetHttpContext();

				if (httpContext != null)
				{
					IPAddress ipLocal = IPAddress.Parse(httpContext.Request.ServerVariables["LOCAL_ADDR"]);

					foreach (IPRange range in Ranges)
					{
						if (range.Contains(ipLocal))
						{
							return true;
						}
					}

					if (report)
					{
						context.ReportError("E_InvalidRequestIP", this, ipLocal);
					}
				}
				else
				{
					// The lookup is cached in the session under a key that includes LimitId, so
					// each limit resolves the host name at most once per session.
					System.Net.IPHostEntry host = context.Items[LimitId + ".MachineIp"] as System.Net.IPHostEntry;
					if (host == null)
					{
						host = Dns.Resolve(Environment.MachineName);
						context.Items[LimitId + ".MachineIp"] = host;
					}

					foreach (System.Net.IPAddress a in host.AddressList)
					{
						foreach (IPRange range in Ranges)
						{
							if (range.Contains(a))
							{
								return true;
							}
						}
					}

					if (report)
					{
						context.ReportError("E_InvalidMachineIP", this);
					}
				}
			}

			catch (Exception ex)
			{
				if (report)
				{
					context.ReportError("E_InvalidMachineIP", this, ex, ErrorSeverity.High);
				}
			}

			return false;
		}

		public static int CompareAddresses(IPAddress left, IPAddress right)
		{
			if (left == null && right == null)
				return 0;
			if (left == null)
				return -1;
			if (right == null)
				return 1;

			if (left.AddressFamily != right.AddressFamily)
				return left.AddressFamily.CompareTo(right.AddressFamily);
			
			// Addresses of the same family have byte arrays of equal length, so indexing
			// rightBytes with leftBytes' bounds stays in range.
			byte[] leftBytes = left.GetAddressBytes();
			byte[] rightBytes = right.GetAddressBytes();
			
			for (int i = 0; i < leftBytes.Length; i++)
			{
				int v = leftBytes[i].CompareTo(rightBytes[i]);
				if (v != 0)
					return v;
			}

			return 0;
		}

		public override ValidationResult ValidateCore(LicenseSession context)
		{
			if (!IsAddressAllowed(context, true))
				return ValidationResult.Failure;

			return base.ValidateCore(context);
		}

		public override LicenseState ValidateWithoutReport(LicenseSession context)
		{
			if (!IsAddressAllowed(context, false))
				return LicenseState.Invalid;

			return base.ValidateWithoutReport(context);
		}

		protected override bool ReadLimitXml(XmlReader xmlReader)
		{
			// The ranges are cleared first so that reading replaces the list instead of appending
			// to it.
			_ranges.Clear();

			if (xmlReader.IsEmptyElement)
			{
				xmlReader.Read();
				return true;
			}

			xmlReader.Read();
			while (!xmlReader.EOF)
			{
				if (xmlReader.IsStartElement())
				{
					switch (xmlReader.Name)
					{
						case "Range":
							string first = xmlReader.GetAttribute("first");
							string last = xmlReader.GetAttribute("last");

							// A Range with an empty or missing endpoint aborts the read, but
							// ranges added before it stay in the list.
							if (first == null || first.Length == 0)
								return false;

							if (last == null || last.Length == 0)
								return false;

							// The IPRange constructor swaps reversed endpoints, so "first" may
							// legitimately be the higher address in the file.
							_ranges.Add(new IPRange(IPAddress.Parse(first), IPAddress.Parse(last)));

							xmlReader.Read();
							break;
						case "Limit":
							if (!ReadXmlLimit(xmlReader))
							{
								return false;
							}
							break;
						default:
							xmlReader.Skip();
							break;
					}
				}
				else
				{
					xmlReader.Read();
					break;
				}
			}

			return true;
		}

		protected override bool WriteLimitXml(XmlWriter xmlWriter, SerializationMode mode)
		{
			foreach (IPRange range in _ranges)
			{
				// A range with a null endpoint stops the write and returns false, after earlier
				// Range elements have already been written.
				if (range.First == null || range.Last == null)
					return false;

				xmlWriter.WriteStartElement("Range");
				xmlWriter.WriteAttributeString("first", range.First.ToString());
				xmlWriter.WriteAttributeString("last", range.Last.ToString());
				xmlWriter.WriteEndElement();
			}

			return true;
		}
	}
}
