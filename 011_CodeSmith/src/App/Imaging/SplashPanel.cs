/*
 * Shows a license limit's splash screen. LoadPanel places the limit's splash image, centred, over
 * the whole panel, or a message naming the resource when no image comes back. InitializePanel adds
 * a Continue button that acts as both the accept and cancel button. When the limit sets a positive
 * delay, it disables the button and clears CanClose, and a one-second timer counts down on the
 * button text until both are restored. Clicking Continue returns Retry to the hosting form.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Text;
using System.ComponentModel;
using CodeSmith.Engine.Licensing;


namespace ZaltaVex.Licensing.v5
{
	internal class SplashPanel : SuperFormPanel
	{
		private IContainer components;
		private Timer continueTimer;
		private int remainingSeconds = 0;
		private Button continueButton;

		public SplashPanel(SplashLimit limit) : base(limit)
		{
            this.InitializeComponent();
        }

		protected override void Dispose(bool disposing)
		{
			// InitializeComponent never creates a container, so components stays null unless set
			// elsewhere.
			if (disposing && (this.components != null))
			{
				this.components.Dispose();
			}
			base.Dispose(disposing);
		}

		private void InitializeComponent()
		{
            base.SuspendLayout();
            base.Name = "SplashPanel";
            base.DockPadding.All = 0;
            base.ResumeLayout(false);
		}

		protected internal override void LoadPanel(SecureLicenseContext session)
		{
			base.LoadPanel(session);
			SplashLimit splashLimit = this.Limit as SplashLimit;
			Image image = Toolbox.GetImage(splashLimit.SplashResource, session);
			if (image != null)
			{
				BufferedPictureBox bufferedPictureBox = new BufferedPictureBox();
				// Sized to the panel's current bounds, so it covers the whole panel.
				bufferedPictureBox.SetBounds(0, 0, this.Width, this.Height);
				bufferedPictureBox.Image = image;
				bufferedPictureBox.BackColor = Color.Transparent;
				bufferedPictureBox.SizeMode = PictureBoxSizeMode.CenterImage;
				this.Controls.Add(bufferedPictureBox);
			}
			else
			{
				ShadowLabel shadowLabel = new ShadowLabel();
				shadowLabel.TextAlign = ContentAlignment.MiddleCenter;
				shadowLabel.Text = SR.GetString("E_CouldNotGetResource", new object[] { splashLimit.SplashResource});
				shadowLabel.Dock = DockStyle.Fill;
				shadowLabel.BackColor = Color.Transparent;
				this.Controls.Add(shadowLabel);
			}
		}

		protected internal override void InitializePanel()
		{
			this.continueButton = this.AddBottomButton("#UI_Continue");
			this.continueButton.Click += new EventHandler(this.continueButton_Click);
			this.SuperForm.AcceptButton = this.continueButton;
			// Escape is bound to the same button, so it cannot skip the countdown while the button
			// is disabled.
			this.SuperForm.CancelButton = this.continueButton;
			SplashLimit splashLimit = this.Limit  as SplashLimit;
			if (splashLimit.ContinueDelay > 0)
			{
				// The timer is reused when InitializePanel runs again, so the Tick handler is
				// attached only once.
				if (this.continueTimer == null)
				{
					this.continueTimer = new Timer();
					this.continueTimer.Tick += new EventHandler(this.continueTimer_Tick);
				}
				this.continueTimer.Interval = 1000;
				this.remainingSeconds = splashLimit.ContinueDelay;
				this.continueTimer.Start();
				this.continueButton.Enabled = false;
				this.CanClose = false;
			}
		}

		private void continueButton_Click(object sender, EventArgs e)
		{
			this.Return(FormResult.Retry);
		}

		private void continueTimer_Tick(object sender, EventArgs e)
		{
			// With a delay of 3, the ticks show "(2)" and then "(1)", and the third tick
			// re-enables the button, about three seconds in.
			this.remainingSeconds--;
			if (this.remainingSeconds > 0)
			{
				this.continueButton.Text = string.Format("{0} ({1})", SR.GetString("UI_Continue", new object[0]), this.remainingSeconds);
			}
			else
			{
				this.continueTimer.Stop();
				this.continueButton.Enabled = true;
				this.continueButton.Text = SR.GetString("UI_Continue", new object[0]);
				// Restores the closing that InitializePanel blocked for the countdown.
				this.CanClose = true;
			}
		}
	}
}
