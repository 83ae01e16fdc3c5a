/*
 * Adds branded HTML to an ASP.NET page as a step of the license check. Granted looks for the
 * page's top-level control; when one is found, AttachAspNetForm builds an activation URL from the
 * current request, fills the HTML template with values from MakeTemplateVariables and hands the
 * result to the context to render at the chosen HtmlLocation. Outside a web request nothing is
 * rendered and only base validation runs. The HTML and location persist through WriteToXml and
 * ReadFromXml, which treat Inline as the default when no location attribute is present.
 */
using System;
using System.ComponentModel.Design.Serialization;
using System.Web;
using System.Web.UI;
using System.Xml;

namespace ZaltaVex.Licensing.v5
{
    [Serializable]
    internal class HtmlBrandedLimit : Limit
    {
        /// <summary>
        /// TemplateHelper.FormatTemplate pairs these names with the array from MakeTemplateVariables by
        /// position. A new name needs a value at the same index there.
        /// </summary>
        public static readonly string[] TemplateVariables = new string[]
        {
            "LimitId",
            "LicenseId",
            "SerialNumber",
            "Url",
            "MachineCode",
            "SupportPhone",
            "SupportEmail",
            "SupportWebsite",
            "WebPanelColor",
            "WebTextColor",
            "WebLinkTextColor",
            "WebSideColor",
            "WebSideTextColor",
            "WebSideLinkTextColor",
            "WebSideSplitterFadeColor",
            "WebSupportTitleTextColor",
            "WebHeaderColor",
            "WebHeaderTextColor",
            "InstanceId"
        };
        
        /// <summary>
        /// Template HTML as stored; AttachAspNetForm replaces placeholders per request in a local
        /// copy, leaving this field unchanged.
        /// </summary>
        string _html;
        /// <summary>
        /// Inline is the starting value and the one WriteToXml leaves out of the XML.
        /// </summary>
        HtmlLocation _htmlLocation = HtmlLocation.Inline;

        public HtmlBrandedLimit()
        {
            
        }

        /// <summary>
        /// HTML to display
        /// </summary>
        public string Html
        {
            get
            {
                return _html;
            }
            set
            {
                // Changes are refused once the limit is read-only, and OnChanged fires only when
                // the value really differs.
                AssertNotReadOnly();
                if (_html != value)
                {
                    _html = value;
                    OnChanged ( "Html" );
                }
            }
        }

        public override string Description
        {
            get
            {
                return SR.GetString("M_HtmlBrandedLimitDescription");
            }
        }

        public override string Name
        {
            get
            {
                return "Html Branded";
            }
        }

        public HtmlLocation HtmlLocation
        {
            get
            {
                return _htmlLocation;
            }
            set
            {
                AssertNotReadOnly();
                if (_htmlLocation != value)
                {
                    _htmlLocation = value;
                    OnChanged ( "HtmlLocation" );
                }
            }
        }

        public override ValidationResult Granted(SecureLicenseContext context)
        {
            // On a web request without a page control, only a web service request goes on to
            // validation; other requests are reported as a low-severity error. When a control
            // exists, failure to attach the HTML makes the result Invalid.
            if (Toolbox.IsWebRequest)
            {
                Control control = context.FindWebControl();
                if (control == null)
                {
                    if (!context.IsWebServiceRequest)
                        return context.ReportError("E_CouldNotGetPage", this, null, ErrorSeverity.Low);
                }
                else
                {
                    if (!AttachAspNetForm(context))
                        return ValidationResult.Invalid;  
                }
            }
            
            // Once any injection is done, the outcome comes from base.Validate.
            return base.Validate(context);
        }

        /// <summary>
        /// Inject license information into page header and form.
        /// </summary>        
        protected bool AttachAspNetForm(SecureLicenseContext context)
        {
            Control topLevelControl = context.FindWebControl();
            // Local copy, so the template substitution below does not overwrite the stored HTML.
            string html = _html;

            var httpContext = context.GetHttpContext();
            var url = httpContext == null ? null : httpContext.Request.Url.ToString();

            // Removes any __activate parameter already in the URL, together with the '?' or '&'
            // before it. For "p.aspx?a=1&__activate=X&b=2" the span "&__activate=X" is cut,
            // leaving "p.aspx?a=1&b=2"; for "p.aspx?__activate=X" the URL is cut back to "p.aspx".
            int i = url.IndexOf("__activate");
            if (i > -1)
            {
                int end = url.IndexOf('&', i);
                if (url[i - 1] == '&' || url[i - 1] == '?')
                    i--;

                if (end == -1)
                    url = url.Substring(0, i);
                else
                    url = url.Remove(i, end - i);
            }
            
            // Appends this limit's own id as __activate, choosing '?' or '&' by whether a query
            // string remains, so "p.aspx" becomes "p.aspx?__activate=" followed by LimitId.
            if (url.IndexOf('?') == -1)
                url = url + "?__activate=" + this.LimitId;
            else
                url = url + "&__activate=" + this.LimitId;
                
            string[] variables = MakeTemplateVariables(context, url, false);
            html = TemplateHelper.FormatTemplate(html, TemplateVariables, variables);

            // Rendering is left to the context, placed at _htmlLocation and keyed by LimitId.
            return context.RenderHtml(html, this.LimitId, topLevelControl, _htmlLocation, false);
        }

        /// <summary>
        /// With sample set, the support phone, email and website are fixed placeholder values
        /// instead of the context's support info; the url argument is passed through unchanged as
        /// the Url value.
        /// </summary>
        public string[] MakeTemplateVariables(SecureLicenseContext context, string url, bool sample)
        {                                                  
            string website = sample ? "http://www.company.com" : context.SupportInfo.Website;
            if (website != null)
            {
                int index = website.IndexOf("://");
                if (index == -1)
                    website = "http://" + website;

                // resolve to relative url if applicable
                website = Toolbox.ResolveUrl ( website, context ).ToString();
            }

            // When the license file carries no theme, a default theme built from
            // SuperFormTheme.DefaultBaseColor supplies the colours.
            var theme = License.LicenseFile.SuperFormTheme;
            if (theme == null)
                theme = new SuperFormTheme(SuperFormTheme.DefaultBaseColor);
            
            // Each colour entry passes a colour name and a list of theme key names to theme.Colors
            // and turns the result into a hex string; the last entry takes a new instance id from
            // the context.
            string[] values = new string[]
            {
                LimitId,
                License.LicenseId,
                License.SerialNumber,
                url,
                MachineProfile.Profile.Hash,
                sample ? "(123) 456-7890" : context.SupportInfo.Phone,
                sample ? "support@company.com" : context.SupportInfo.Email,
                website,
                ImageTools.ToHexString(theme.Colors["buttonface", new string[] {"WebPanel", "WebBase", "Panel", "Back", "Base"}]),
                ImageTools.ToHexString(theme.Colors["button", new string[] { "WebText", "Text" }]),
                ImageTools.ToHexString(theme.Colors["blue", new string[] { "WebLinkText", "WebText", "LinkText", "Text" }]),
                ImageTools.ToHexString(theme.Colors["buttonface", new string[] {"WebSide", "WebPanel", "WebBase", "Panel", "Back", "Base"}]),
                ImageTools.ToHexString(theme.Colors["buttonface", new string[] { "WebSideText", "WebText", "Text" }]),
                ImageTools.ToHexString(theme.Colors["buttonface", new string[] { "WebSideLinkText", "WebLinkText", "LinkText", "Text" }]),
                ImageTools.ToHexString(theme.Colors["white", new string[] { "WebSideSplitterFade", "SideSplitterFade", "BaseHighlight" }]),
                ImageTools.ToHexString(theme.Colors["button", new string[] { "WebSupportTitleText", "SupportTitleText", "HeaderText", "Text" }]),
                ImageTools.ToHexString(theme.Colors["button", new string[] { "WebHeaderColor", "WebPanel", "WebBase", "Panel", "Back", "Base" }]),
                ImageTools.ToHexString(theme.Colors["button", new string[] { "WebHeaderTextColor", "WebText", "Text" }]),  
                TemplateHelper.NextTemplateInstanceId(context)              
            };

            return values;
        }
        
        protected override bool WriteToXml(System.Xml.XmlWriter writer, LicenseSaveType signing)
        {
            // Inline is left out, matching ReadFromXml, which falls back to Inline when the
            // attribute is absent; other locations are written as their integer value.
            if (_htmlLocation != HtmlLocation.Inline)
                writer.WriteAttributeString("location", ((int)_htmlLocation).ToString());

            if (_html != null)
            {
                writer.WriteStartElement("Html");
                // The HTML is written as CDATA, so its markup is kept as text instead of being
                // parsed as child elements.
                writer.WriteCData(_html);
                writer.WriteEndElement();
            }
            
            return true;
        }

        protected override bool ReadFromXml(XmlReader reader)
        {
            // Cleared first, so a saved limit without an Html element does not keep earlier HTML.
            this._html = null;
                
            string location = reader.GetAttribute("location");
            if (location != null)
                _htmlLocation = (HtmlLocation)Toolbox.FastParseInt32(location);
            else
                _htmlLocation = HtmlLocation.Inline;

            // An empty element has no Html or child limits to read; Read moves past it.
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
                        case "Html":
                        {
                            // Steps into the Html element, takes its text content, then reads past
                            // the end tag.
                            reader.Read();
                            _html = reader.ReadString();
                            reader.Read();
                            break;
                        }
                        case "Limit":
                        {
                            // Nested Limit elements go to ReadChildLimit, and its failure fails
                            // the whole read.
                            if (!ReadChildLimit(reader))
                                return false;
                            break;
                        }
                        default:
                        {
                            reader.Skip();
                            break;
                        }
                    }
                }
                else
                {
                    // The first node that is not a start element is this limit's end tag; it is
                    // consumed and reading stops.
                    reader.Read();
                    break;
                }
            }
            
            return true;
        }
    }
}
