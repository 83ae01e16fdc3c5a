/*
 * Paints a picture box with double buffering and, when OffsetBackgroundImage is set, draws the
 * part of BackgroundImage that sits under the control's position within its form, so controls
 * sharing one image show matching slices of it.
 */
using System;
using System.ComponentModel;
using System.Windows.Forms;

namespace CodeSmith.Engine.Licensing
{
	/// <summary>
	/// A picture box with double buffer enabled.
	/// </summary>
    [Serializable]
    class BufferedPictureBox : PictureBox
	{
		#region Private Instance fields
		
		private bool _offsetBackgroundImage;

		#endregion

		/// <summary>
		/// Initializes a new instance of the <see cref="BufferedPictureBox"/> class.
		/// </summary>
		public BufferedPictureBox()
		{
			// UserPaint with AllPaintingInWmPaint sends background and foreground painting through
			// one buffered paint pass, which reduces flicker.
			SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
            // None keeps the base background painting from tiling or stretching the image.
            BackgroundImageLayout = ImageLayout.None;
		}

		[Category("Appearence")]
		public bool OffsetBackgroundImage
		{
			get {return _offsetBackgroundImage;}
			set
			{
				_offsetBackgroundImage = value;
				// Invalidate forces a repaint so the new mode shows at once.
				Invalidate();
			}
		}

        protected override void OnPaintBackground(PaintEventArgs pevent)
        {
            if (BackgroundImage != null && _offsetBackgroundImage)
            {
                // Offsets add up along the parent chain until a Form is hit, and the form's own
                // location is left out; e.g. a control at (10,20) inside a panel at (5,5) on a
                // form takes its source rectangle from (15,25).
                int top = Top;
                int left = Left;

                Control parent = Parent;
                while(parent != null)
                {
                    if (parent is Form)
                        break;

                    top += parent.Top;
                    left += parent.Left;
                    parent = parent.Parent;
                }

                // draw the background at the top left of the control
                pevent.Graphics.DrawImage(BackgroundImage, 0, 0, new System.Drawing.Rectangle(left, top, Width, Height), System.Drawing.GraphicsUnit.Pixel);
            }
            else
                base.OnPaintBackground(pevent);
        }
	}
}
