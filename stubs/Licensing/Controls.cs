// Stand-in for the licensing library's UI helpers that neither copy of the library in this code
// base holds: the drop shadow, theme fonts, skinned button, cross-fade, message box, proxy form and
// the error, information and online-registration pages. Plain working WinForms replacements of
// the members the present files use; the cross-fade shows its last frame without animating.
using System;
using System.ComponentModel;
using System.Drawing;
using System.Net;
using System.Windows.Forms;
using System.Xml;

namespace ZaltaVex.Licensing.v5
{
	internal enum ThemeFont
	{
		Normal,
		Bold,
		Medium,
		Title,
		Header,
		Field,
	}

	/// <summary>A blurred copy of text or an image drawn behind it; Size is the blur radius, Opacity 0-255.</summary>
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	internal sealed class DropShadow
	{
		private bool _visible = true;
		private Color _color = Color.Black;
		private int _opacity = 64, _offsetX = 1, _offsetY = 1, _size = 2;

		public event EventHandler Changed;

		public DropShadow()
		{
		}

		public DropShadow(DropShadow shadow)
		{
			_visible = shadow._visible;
			_color = shadow._color;
			_opacity = shadow._opacity;
			_offsetX = shadow._offsetX;
			_offsetY = shadow._offsetY;
			_size = shadow._size;
		}

		public bool Visible { get { return _visible; } set { Set(ref _visible, value); } }
		public Color Color { get { return _color; } set { Set(ref _color, value); } }
		public int Opacity { get { return _opacity; } set { Set(ref _opacity, value); } }
		public int OffsetX { get { return _offsetX; } set { Set(ref _offsetX, value); } }
		public int OffsetY { get { return _offsetY; } set { Set(ref _offsetY, value); } }
		public int Size { get { return _size; } set { Set(ref _size, value); } }

		private void Set<T>(ref T field, T value)
		{
			field = value;
			if (Changed != null)
				Changed(this, EventArgs.Empty);
		}

		public bool ShouldSerialize()
		{
			DropShadow standard = new DropShadow();
			return _visible != standard._visible || _color != standard._color || _opacity != standard._opacity
				|| _offsetX != standard._offsetX || _offsetY != standard._offsetY || _size != standard._size;
		}

		public void Reset()
		{
			DropShadow standard = new DropShadow();
			_visible = standard._visible;
			_color = standard._color;
			_opacity = standard._opacity;
			_offsetX = standard._offsetX;
			_offsetY = standard._offsetY;
			Set(ref _size, standard._size);
		}

		public bool WriteXml(XmlWriter writer, LicenseSaveType saveType)
		{
			writer.WriteStartElement("Shadow");
			writer.WriteAttributeString("visible", XmlConvert.ToString(_visible));
			writer.WriteAttributeString("color", ImageTools.ToHexString(_color));
			writer.WriteAttributeString("opacity", XmlConvert.ToString(_opacity));
			writer.WriteAttributeString("x", XmlConvert.ToString(_offsetX));
			writer.WriteAttributeString("y", XmlConvert.ToString(_offsetY));
			writer.WriteAttributeString("size", XmlConvert.ToString(_size));
			writer.WriteEndElement();
			return true;
		}

		public bool ReadXml(XmlReader reader)
		{
			if (reader.Name != "Shadow")
				return false;
			_visible = reader.GetAttribute("visible") != "false";
			_color = ImageTools.ParseColor(reader.GetAttribute("color") ?? "000000");
			_opacity = XmlConvert.ToInt32(reader.GetAttribute("opacity") ?? "64");
			_offsetX = XmlConvert.ToInt32(reader.GetAttribute("x") ?? "1");
			_offsetY = XmlConvert.ToInt32(reader.GetAttribute("y") ?? "1");
			_size = XmlConvert.ToInt32(reader.GetAttribute("size") ?? "2");
			reader.Skip();
			return true;
		}
	}

	/// <summary>A footer button of the license form; the theme's skin gives its text colour.</summary>
	internal class SkinnedButton : Button
	{
		private Skin _skin;

		public bool AcceptsFocus
		{
			get { return GetStyle(ControlStyles.Selectable); }
			set { SetStyle(ControlStyles.Selectable, value); }
		}

		public bool ShouldDrawFocus { get; set; } = true;

		public Skin Skin
		{
			get { return _skin; }
			set
			{
				_skin = value;
				if (value != null)
					ForeColor = value.TextColor;
			}
		}

		protected override bool ShowFocusCues
		{
			get { return ShouldDrawFocus && base.ShowFocusCues; }
		}
	}

	/// <summary>The footer logo; it shows the hand cursor when it links somewhere.</summary>
	internal class SystemCursorPictureBox : PictureBox
	{
	}

	/// <summary>Covers the form while its content changes; the stand-in shows the new frame at once.</summary>
	internal class CrossFadeControl : Control
	{
		public event EventHandler Finished;

		public bool IsFading { get; private set; }

		public CrossFadeControl()
		{
			BackgroundImageLayout = ImageLayout.None;
		}

		public void Fade(Bitmap from, Bitmap to, int duration)
		{
			Fade(from, to, duration, false);
		}

		public void Fade(Bitmap from, Bitmap to, int duration, bool keepShowing)
		{
			BackgroundImage = to ?? from;
			Visible = to == null || keepShowing;
			BringToFront();
			if (to != null && !keepShowing && Finished != null)
				Finished(this, EventArgs.Empty);
		}
	}

	/// <summary>A message box in the form's look; the text is a string id or the text itself.</summary>
	internal sealed class MessageBoxEx : Form
	{
		public MessageBoxEx(string messageId, string text, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxExOptions options, object param)
		{
			Text = SR.GetString(caption ?? "UI_ValidationNoticeTitle");
			Message = param == null ? SR.GetString(text ?? messageId) : SR.GetString(text ?? messageId, param);
			FormBorderStyle = FormBorderStyle.FixedDialog;
			StartPosition = FormStartPosition.CenterParent;
			MinimizeBox = MaximizeBox = ShowInTaskbar = false;
			ClientSize = new Size(420, 150);

			FlowLayoutPanel buttonPanel = new FlowLayoutPanel { Dock = DockStyle.Bottom, FlowDirection = FlowDirection.RightToLeft, Height = 36 };
			DialogResult[] results = ResultsOf(buttons);
			for (int i = results.Length - 1; i >= 0; i--)
			{
				Button button = new Button { Text = results[i].ToString(), DialogResult = results[i] };
				buttonPanel.Controls.Add(button);
				if (i == (int)defaultButton >> 8)
					AcceptButton = button;
			}
			Controls.Add(new Label { Text = Message, Dock = DockStyle.Fill, Padding = new Padding(12) });
			Controls.Add(buttonPanel);
		}

		public string Message { get; private set; }
		public bool UsePanelStyle { get; set; }

		private static DialogResult[] ResultsOf(MessageBoxButtons buttons)
		{
			switch (buttons)
			{
				case MessageBoxButtons.OKCancel: return new[] { DialogResult.OK, DialogResult.Cancel };
				case MessageBoxButtons.AbortRetryIgnore: return new[] { DialogResult.Abort, DialogResult.Retry, DialogResult.Ignore };
				case MessageBoxButtons.YesNoCancel: return new[] { DialogResult.Yes, DialogResult.No, DialogResult.Cancel };
				case MessageBoxButtons.YesNo: return new[] { DialogResult.Yes, DialogResult.No };
				case MessageBoxButtons.RetryCancel: return new[] { DialogResult.Retry, DialogResult.Cancel };
				default: return new[] { DialogResult.OK };
			}
		}

		public static MessageBoxEx MakeExceptionMessageBox(IWin32Window owner, string message, Exception ex, string messageId, MessageBoxExOptions options, MessageBoxButtons buttons)
		{
			string text = (message == null ? null : message + Environment.NewLine + Environment.NewLine) + SecureLicenseException.DescribeException(ex);
			return new MessageBoxEx(messageId, text, null, buttons, MessageBoxIcon.Error, MessageBoxDefaultButton.Button1, options, null);
		}

		public static void ShowException(Exception ex)
		{
			using (MessageBoxEx box = MakeExceptionMessageBox(null, null, ex, null, MessageBoxExOptions.Default, MessageBoxButtons.OK))
				box.ShowDialog();
		}
	}

	/// <summary>Sets the web proxy that requests of this process go through.</summary>
	internal sealed class ProxyForm : Form
	{
		private readonly TextBox _address = new TextBox { Dock = DockStyle.Top };

		public ProxyForm(Uri server, string notice)
		{
			Text = SR.GetString("UI_ProxySettings");
			FormBorderStyle = FormBorderStyle.FixedDialog;
			ClientSize = new Size(400, 110);
			Uri proxy = WebRequest.DefaultWebProxy == null || server == null ? null : WebRequest.DefaultWebProxy.GetProxy(server);
			_address.Text = proxy == null || proxy == server ? string.Empty : proxy.ToString();
			Button ok = new Button { Text = DialogResult.OK.ToString(), DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			ok.Click += delegate { WebRequest.DefaultWebProxy = _address.Text.Trim().Length == 0 ? null : new WebProxy(_address.Text.Trim()); };
			AcceptButton = ok;
			Controls.Add(_address);
			Controls.Add(new Label { Text = SR.GetString(notice), Dock = DockStyle.Top, Height = 40 });
			Controls.Add(ok);
		}
	}

	/// <summary>Reports why a step failed: the message and the validation records.</summary>
	internal sealed class ErrorReportPanel : SplitPanel
	{
		public ErrorReportPanel(string html, string title, string text, ValidationRecordCollection records) : base(null)
		{
			DefaultIconName = "DefaultWarningIcon";
			Report = (text ?? html) + Environment.NewLine + Environment.NewLine + (records == null ? null : records.ToString());
			BodyPanel.Controls.Add(new ShadowLabel { Text = title ?? "#UI_ErrorReportTitle", ThemeFont = ThemeFont.Title, Bounds = new Rectangle(16, 16, 482, 34) });
			BodyPanel.Controls.Add(new TextBox { Text = Report, Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Bounds = new Rectangle(16, 60, 482, 330), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right });
		}

		public string Report { get; private set; }

		protected internal override void InitializePanel()
		{
			Button close = AddBottomButton("UI_Close");
			close.Click += delegate { Return(FormResult.Failure); };
			SuperForm.AcceptButton = SuperForm.CancelButton = close;
		}
	}

	/// <summary>Shows terms, or a text, and a link to more information.</summary>
	internal sealed class InfoPanel : SplitPanel
	{
		public InfoPanel(string url) : this(null, url == null ? null : new Uri(url))
		{
		}

		public InfoPanel(string terms, Uri url) : base(null)
		{
			DefaultIconName = "DefaultInfoIcon";
			BodyPanel.Controls.Add(new TextBox { Text = terms ?? (url == null ? null : url.ToString()), Multiline = true, ReadOnly = true, ScrollBars = ScrollBars.Vertical, Bounds = new Rectangle(16, 16, 482, 340), Anchor = AnchorStyles.Top | AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right });
			if (url != null)
			{
				ShadowLabel link = new ShadowLabel { Text = url.ToString(), Url = url.ToString(), Bounds = new Rectangle(16, 366, 482, 24), Anchor = AnchorStyles.Bottom | AnchorStyles.Left | AnchorStyles.Right };
				link.LinkClicked += delegate { SharedToolbox.OpenUrl(link.Url, true); };
				BodyPanel.Controls.Add(link);
			}
		}

		protected internal override void InitializePanel()
		{
			Button back = AddBottomButton("UI_Back");
			back.Click += delegate { Return(FormResult.Success); };
			SuperForm.AcceptButton = SuperForm.CancelButton = back;
		}
	}

	/// <summary>Sends a registration to the license server and waits for the answer.</summary>
	internal sealed class RegisterOnlinePanel : SplitPanel
	{
		private readonly LicenseValuesDictionary _values;
		private AsyncValidationRequest _request;

		public RegisterOnlinePanel(RegistrationLimit limit, LicenseValuesDictionary values) : base(limit)
		{
			_values = values;
			BodyPanel.Controls.Add(new ShadowLabel { Text = "#UI_RegisteringOnline", ThemeFont = ThemeFont.Medium, Bounds = new Rectangle(16, 16, 482, 60) });
		}

		protected internal override void InitializePanel()
		{
			Button cancel = AddBottomButton("UI_Cancel");
			cancel.Click += delegate { Return(FormResult.Failure); };
			SuperForm.CancelButton = cancel;
		}

		protected internal override void PanelShown(bool safeToChange)
		{
			base.PanelShown(safeToChange);
			if (safeToChange && _request == null)
				_request = ((RegistrationLimit)Limit).RegisterAsync(SuperForm.Context, true, _values, Completed);
		}

		private void Completed(object sender, EventArgs e)
		{
			switch (_request.GetResult())
			{
				case ValidationResult.Valid: Return(FormResult.Success); break;
				case ValidationResult.Retry: Return(FormResult.Retry); break;
				default: Return(FormResult.Incomplete); break;
			}
		}
	}
}
