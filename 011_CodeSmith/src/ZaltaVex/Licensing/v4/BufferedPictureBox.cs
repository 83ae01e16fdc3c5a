using System;
using System.Windows.Forms;

namespace ZaltaVex.Licensing.v5
{
	[Serializable]
	internal class BufferedPictureBox : PictureBox
	{
		public BufferedPictureBox()
		{
			this.SetStyle(ControlStyles.UserPaint | ControlStyles.AllPaintingInWmPaint | ControlStyles.OptimizedDoubleBuffer, true);
			this.BackgroundImageLayout = ImageLayout.None;
		}

		private bool _offsetBackgroundImage;
		[System.ComponentModel.Category("Appearence")]
		public bool OffsetBackgroundImage
		{
			get { return _offsetBackgroundImage; }
			set 
			{ 
				_offsetBackgroundImage = value;
				this.Invalidate();
			}
		}

		protected override void OnPaintBackground(PaintEventArgs e)
		{
			if (this.BackgroundImage != null && _offsetBackgroundImage)
			{
				int left = this.Left;
				int top = this.Top;
				for (Control parent = this.Parent; parent != null && !(parent is Form); parent = parent.Parent)
				{
					left += parent.Left;
					top += parent.Top;
				}
				e.Graphics.DrawImage(this.BackgroundImage, 0, 0,
					new System.Drawing.Rectangle(left, top, this.Width, this.Height), System.Drawing.GraphicsUnit.Pixel);
			}
#if !COMPACT_FRAMEWORK && !WINDOWS_PHONE
			else
				base.OnPaintBackground(e);
#endif
		}
	}
}
