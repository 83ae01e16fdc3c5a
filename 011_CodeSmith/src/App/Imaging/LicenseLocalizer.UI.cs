/*
 * Shows license message text in a docked control that switches between a browser child and a
 * shadowed label child. The Text setter chooses the child. When Toolbox.smethod_10 accepts the
 * value, a browser is created once and navigated to the address built by Toolbox.smethod_18;
 * otherwise a label is created once and given the text. Both children stay in Controls, and the
 * one brought to the front is the one shown. Message 791 sets a flag that the next paint uses to
 * forward the same message to the browser.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CodeSmith.Engine.Licensing;


namespace App.Imaging
{
	internal class LicenseMessagePanel : Control
	{
		private WebBrowserHost browser;
		private Label label;
		private bool showingUrl;
		private bool printRequested;

		public LicenseMessagePanel()
		{
			this.SetStyle(ControlStyles.SupportsTransparentBackColor, true);
		}

		protected override void Dispose(bool disposing)
		{
			// Children are disposed after the base call. Any exception from the browser's Dispose
			// is swallowed, so the label is still disposed.
			base.Dispose(disposing);

			if (this.browser != null)
			{
				try
				{
					this.browser.Dispose();
					this.browser = null;
				}
				catch
				{
				}
			}

			if (this.label != null)
			{
				this.label.Dispose();
				this.label = null;
			}
		}

		public override string Text
		{
			get
			{
				if (this.DesignMode)
					return base.Text;

				// While the browser is the front child, its current location is returned rather
				// than the text last assigned.
				if (this.showingUrl && this.browser != null)
				{
					return this.browser.LocationUrl;
				}

				if (this.label != null)
					return this.label.Text;

				return null;
			}
			set
			{
				if (this.DesignMode)
				{
					base.Text = value;
					this.Invalidate();
					return;
				}

				lock (this)
				{
					if (Toolbox.smethod_10(value))
					{
						// The browser is built only once; later URL values reuse it and just
						// navigate again.
						if (!this.showingUrl && this.browser == null)
						{
							this.browser = new WebBrowserHost();
							this.browser.Dock = DockStyle.Fill;

							this.Controls.Add(this.browser);
						}

						this.showingUrl = true;
						this.browser.BringToFront();
						this.browser.Navigate(Toolbox.smethod_18(value, LicenseSession.ResolveContext).ToString());
					}
					else
					{
						this.EnsureLabel();
						this.showingUrl = false;
						this.label.BringToFront();
						this.label.Text = value;
					}
				}
			}
		}

		private void EnsureLabel()
		{
			if (this.label == null)
			{
				this.label = new ShadowLabel();
				// BackColor is copied only when the label is created, while ForeColor and Font are
				// also forwarded later by the change overrides below.
				this.label.BackColor = this.BackColor;
                this.label.ForeColor = this.ForeColor;
                this.label.Font = this.Font;
				this.label.Dock = DockStyle.Fill;

				this.Controls.Add(this.label);
			}
		}

		protected override void WndProc(ref Message m)
		{
			if (m.Msg == 791)
			{
				this.printRequested = true;
			}
			base.WndProc(ref m);
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			

			// The flag is cleared after one paint, so each message 791 forwards at most one
			// request to the browser, passing this paint's device context and the value 22.
			if (this.printRequested)
			{
				if (this.showingUrl)
				{
					IntPtr intPtr = e.Graphics.GetHdc();
					NativeMethods.SendMessage(this.browser.Handle, 791u, intPtr, (IntPtr)22);
					e.Graphics.ReleaseHdc(intPtr);
				}
				this.printRequested = false;
			}

			// In design mode no children are created, so placeholder text is painted instead.
			if (this.DesignMode)
			{
				if (Toolbox.smethod_10(base.Text))
				{
					using (SolidBrush solidBrush = new SolidBrush(this.ForeColor))
					{
						e.Graphics.DrawString("*Will display URL in browser.*", this.Font, solidBrush, 0f, 0f, StringFormat.GenericDefault);
					}
				}
				else
				{
					using (SolidBrush solidBrush2 = new SolidBrush(this.ForeColor))
					{
						e.Graphics.DrawString(base.Text, this.Font, solidBrush2, new RectangleF(0f, 0f, (float)base.Width, (float)base.Height), StringFormat.GenericDefault);
					}
				}
			}
		}
		protected override void OnForeColorChanged(EventArgs e)
		{
			if (this.label != null)
			{
				this.label.ForeColor = this.ForeColor;
			}
			base.OnForeColorChanged(e);
		}

		protected override void OnFontChanged(EventArgs e)
		{
			if (this.label != null)
			{
				this.label.Font = this.Font;
			}
			base.OnFontChanged(e);
		}
	}
}
