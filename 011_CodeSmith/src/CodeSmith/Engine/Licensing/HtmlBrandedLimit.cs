/*
 * During a web request, this limit injects configured HTML into the hosting page after filling its
 * placeholders with license, support and theme-colour values. ValidateCore finds the host control,
 * and TryDisplayBrandedHtml rebuilds the current request URL with a fresh "__activate=LimitId"
 * argument. BuildTemplateValues then supplies one value per TemplateVariables name, and the
 * session injects the result at the configured HtmlLocation. Html and HtmlLocation can change only
 * while the limit is unlocked. They persist as a "location" attribute and a CDATA "Html" child
 * element.
 */
namespace CodeSmith.Engine.Licensing
{
	using System;
	using System.Web;
	using System.Web.UI;
	using System.Xml;

	using App.Imaging;

	[Serializable]
	internal class HtmlBrandedLimit : Limit
	{
		/// <summary>
		/// These names are passed to FormatTemplate together with the array from
		/// BuildTemplateValues, which lists its values in this same order. Adding or moving a name
		/// here needs the matching change there.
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

		private string _html;
		/// <summary>
		/// Inline is also the value the writer omits and the reader falls back to when the
		/// attribute is absent.
		/// </summary>
		private HtmlLocation _htmlLocation = HtmlLocation.Inline;

		public HtmlBrandedLimit()
		{
		}

		public string Html
		{
			get { return _html; }
			set
			{
				EnsureUnlocked();

				if (_html != value)
				{
					_html = value;
					OnPropertyValueChanged("Html");
				}
			}
		}

		public override string Description
		{
			get { return ResourceStrings.GetString("M_HtmlBrandedLimitDescription"); }
		}

		public override string Name
		{
			get { return "Html Branded"; }
		}

		public HtmlLocation HtmlLocation
		{
			get { return _htmlLocation; }
			set
			{
				EnsureUnlocked();

				if (_htmlLocation != value)
				{
					_htmlLocation = value;
					OnPropertyValueChanged("HtmlLocation");
				}
			}
		}

		public override ValidationResult ValidateCore(LicenseSession context)
		{
			// Outside a web request no HTML is shown, and validation goes straight to the base
			// check.
			if (Toolbox.IsWebRequest)
			{
				Control c = context.GetHostControl();
				// With no host control, a web service request continues silently to the base
				// check, while a page request reports a low-severity error instead.
				if (c == null)
				{
					if (!context.IsWebServiceRequest)
					{
						return context.ReportError("E_CouldNotGetPage", this, null, ErrorSeverity.Low);
					}
				}
				else
				{
					if (!TryDisplayBrandedHtml(context))
					{
						return ValidationResult.Failure;
					}
				}
			}

			return base.Validate(context);
		}

		protected bool TryDisplayBrandedHtml(LicenseSession context)
		{
			Control c = context.GetHostControl();

			string htmlString = _html;
			HttpContext httpContext = context.GetHttpContext();
			string requestUrl = httpContext == null ? null : httpContext.Request.Url.ToString();

			// Any existing __activate argument is stripped so that repeated displays don't stack.
			// For "p.aspx?a=1&__activate=X&b=2", tpos steps back onto the preceding '&' and tdelim
			// is the '&' before b, so Remove deletes "&__activate=X" and leaves "p.aspx?a=1&b=2".
			int tpos = requestUrl.IndexOf("__activate");
			if (tpos > -1)
			{
				int tdelim = requestUrl.IndexOf('&', tpos);
				if (requestUrl[tpos - 1] == '&' || requestUrl[tpos - 1] == '?')
				{
					tpos--;
				}
				// When the argument is last, everything from it onward is cut, so
				// "p.aspx?a=1&__activate=X" becomes "p.aspx?a=1".
				if (tdelim == -1)
				{
					requestUrl = requestUrl.Substring(0, tpos);
				}
				else
				{
					requestUrl = requestUrl.Remove(tpos, tdelim - tpos);
				}
			}

			// The separator depends on whether a query string is still present after stripping.
			if (requestUrl.IndexOf('?') == -1)
			{
				requestUrl = requestUrl + "?" + "__activate=" + LimitId;
			}
			else
			{
				requestUrl = requestUrl + "&" + "__activate=" + LimitId;
			}

			// The URL is HTML-encoded because it is placed into markup through the template.
			string[] props = BuildTemplateValues(context, HttpUtility.HtmlEncode(requestUrl), false);

			htmlString = TemplateHelper.FormatTemplate(htmlString, TemplateVariables, props);

			return context.InjectHtml(htmlString, LimitId, c, _htmlLocation, false);
		}

		/// <summary>
		/// With isPreview, fixed sample support details replace the session's SupportInfo, so a
		/// template can be shown without real support data.
		/// </summary>
		public string[] BuildTemplateValues(LicenseSession context, string requestUrl, bool isPreview)
		{
			string website = isPreview ? "http://www.company.com" : context.SupportInfo.Website;
			if (website != null)
			{
				int schemeIndex = website.IndexOf("://");
				if (schemeIndex == -1) website = "http://" + website;
				website = Toolbox.CreateUri(website, context).ToString();
			}

			SuperFormTheme superTheme = License.LicenseFile.SuperFormTheme;
			// A license file without a theme falls back to one built from the default base colour,
			// so the colour lookups below always have a theme.
			if (superTheme == null) superTheme = new SuperFormTheme(SuperFormTheme.DefaultBaseColor);

			// The positions follow TemplateVariables: ids, serial number, URL, machine hash, the
			// three support fields, then ten theme colours as hex strings, and finally a new
			// instance id.
			var props = new string[]{LimitId, License.LicenseId, License.SerialNumber, requestUrl, MachineProfiles.Profile.Hash, isPreview ? "(123) 456-7890" : context.SupportInfo.Phone, isPreview ? "support@company.com" : context.SupportInfo.Email, website,
										ImageTools.ToHexString(superTheme.Colors["buttonface", "WebPanel", "WebBase", "Panel", "Back", "Base"]),
										ImageTools.ToHexString(superTheme.Colors["button", "WebText", "Text"]),
										ImageTools.ToHexString(superTheme.Colors["blue", "WebLinkText", "WebText", "LinkText", "Text"]),
										ImageTools.ToHexString(superTheme.Colors["buttonface", "WebSide", "WebPanel", "WebBase", "Panel", "Back", "Base"]),
										ImageTools.ToHexString(superTheme.Colors["buttonface", "WebSideText", "WebText", "Text"]),
										ImageTools.ToHexString(superTheme.Colors["buttonface", "WebSideLinkText", "WebLinkText", "LinkText", "Text"]),
										ImageTools.ToHexString(superTheme.Colors["white", "WebSideSplitterFade", "SideSplitterFade", "BaseHighlight"]),
										ImageTools.ToHexString(superTheme.Colors["button", "WebSupportTitleText", "SupportTitleText", "HeaderText", "Text"]),
										ImageTools.ToHexString(superTheme.Colors["button", "WebHeaderColor", "WebPanel", "WebBase", "Panel", "Back", "Base"]),
										ImageTools.ToHexString(superTheme.Colors["button", "WebHeaderTextColor", "WebText", "Text"]),
										TemplateHelper.NextTemplateInstanceId(context)
									};

			return props;
		}

		protected override bool WriteLimitXml(XmlWriter xmlWriter, SerializationMode mode)
		{
			// The location is stored as its integer value and written only when it differs from
			// the default.
			if (_htmlLocation != HtmlLocation.Inline)
			{
				xmlWriter.WriteAttributeString("location", ((int)_htmlLocation).ToString());
			}

			if (_html != null)
			{
				xmlWriter.WriteStartElement("Html");
				xmlWriter.WriteCData(_html);
				xmlWriter.WriteEndElement();
			}

			return true;
		}

		protected override bool ReadLimitXml(XmlReader xmlReader)
		{
			// Html is reset first so that a document without an Html element leaves it null rather
			// than keeping an earlier value.
			_html = null;

			string value = xmlReader.GetAttribute("location");
			if (value != null)
			{
				_htmlLocation = (HtmlLocation)Toolbox.ToInt32(value);
			}
			else
			{
				_htmlLocation = HtmlLocation.Inline;
			}

			// A self-closing element has no children, so the reader just moves past it.
			if (xmlReader.IsEmptyElement)
			{
				xmlReader.Read();
				return true;
			}

			xmlReader.Read();
			// Child elements are handled in any order. Html is read as text, a nested Limit goes
			// to ReadXmlLimit and aborts the read on failure, and anything else is skipped. The
			// first non-start node, the closing tag, is consumed and ends the loop.
			while (!xmlReader.EOF)
			{
				if (xmlReader.IsStartElement())
				{
					switch (xmlReader.Name)
					{
						case "Html":
							// The first Read enters the Html element, and the second steps past
							// its end tag after the text has been read.
							xmlReader.Read();
							_html = xmlReader.ReadString();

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
	}
}
