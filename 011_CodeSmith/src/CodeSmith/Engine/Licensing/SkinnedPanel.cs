/*
 * Paints a panel background from a bitmap cut into nine parts. The four corners are copied at
 * their own size, the top, bottom, left and right strips are stretched along the panel's sides,
 * and the middle is stretched to fill the rest. A bundled resource image is used until Skin is set
 * to another bitmap, and assigning a new one repaints the panel.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.Windows.Forms;

using App.Imaging;

namespace ZaltaVex.Licensing.v5
{
	[Serializable]
	sealed class SkinnedPanel : BufferedPanel
	{
		/// <summary>
		/// Shared by every instance; Skin returns it while _skin is null.
		/// </summary>
		static readonly Bitmap _defaultSkin = Images.PanelBack_png as Bitmap;
		Bitmap _skin;

		public SkinnedPanel()
		{
			// ResizeRedraw repaints the whole panel on every resize, because the stretched parts
			// depend on the full size.
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
		}

		[Category("Appearance")]
		public Bitmap Skin
		{
			get { return _skin ?? _defaultSkin; }
			set
			{
				if (_skin == value)
					return;
				_skin = value;
				Invalidate();
			}
		}
		/// <summary>
		/// The designer writes only a bitmap that was set explicitly and is not the default;
		/// ResetSkin returns to the default.
		/// </summary>
		private bool ShouldSerializeSkin()
		{
			return _skin != null && _skin != _defaultSkin;
		}
		void ResetSkin()
		{
			_skin = null;
		}

		protected override void OnPaint(PaintEventArgs e)
		{
			base.OnPaint(e);
			Graphics g = e.Graphics;

			// Fixed slice sizes in pixels, used in both the skin bitmap and the panel: the bottom
			// band is 20 high and the others are 16.
			int edgeLeftWidth = 16;
			int edgeTopHeight = 16;
			int edgeBottomHeight = 20;
			int edgeRightWidth = 16;

			// For a 100 by 80 skin on a 300 by 200 panel, the top strip takes source x 16 with
			// width 100 - 16 - 16 - 1 = 67 and stretches it to width 300 - 32 = 268. The corners
			// are cloned into 32-bit ARGB bitmaps, drawn at their own size, and disposed after
			// each draw.
			Bitmap skin = Skin;
			Rectangle clientRectangle = ClientRectangle;

			// Below 32 pixels wide or 36 high the corners would overlap, so nothing is drawn
			// beyond the base painting.
			if (clientRectangle.Width < edgeLeftWidth + edgeRightWidth)
				return;
			if (clientRectangle.Height < edgeTopHeight + edgeBottomHeight)
				return;

			// Top Left
			using (Image image = ImageTools.Clone(skin, new Rectangle(0, 0, edgeLeftWidth, edgeTopHeight), PixelFormat.Format32bppArgb))
				g.DrawImage(image, 0, 0);
			// Top Right
			using (Image image = ImageTools.Clone(skin, new Rectangle(skin.Width - edgeRightWidth, 0, edgeRightWidth, edgeTopHeight), PixelFormat.Format32bppArgb))
				g.DrawImage(image, clientRectangle.Right - edgeRightWidth, 0);
			// Bottom Right
			using (Image image = ImageTools.Clone(skin, new Rectangle(skin.Width - edgeRightWidth, skin.Height - edgeBottomHeight, edgeRightWidth, edgeBottomHeight), PixelFormat.Format32bppArgb))
				g.DrawImage(image, clientRectangle.Right - edgeRightWidth, clientRectangle.Bottom - edgeBottomHeight);
			// Bottom Left
			using (Image image = ImageTools.Clone(skin, new Rectangle(0, skin.Height - edgeBottomHeight, edgeLeftWidth, edgeBottomHeight), PixelFormat.Format32bppArgb))
				g.DrawImage(image, 0, clientRectangle.Bottom - edgeBottomHeight);

			// Top
			g.DrawImage(skin, new RectangleF(edgeLeftWidth, 0, clientRectangle.Width - edgeLeftWidth - edgeRightWidth, edgeTopHeight),
				new RectangleF(edgeLeftWidth, 0, skin.Width - edgeLeftWidth - edgeRightWidth - 1, edgeTopHeight), GraphicsUnit.Pixel);
			// Bottom
			g.DrawImage(skin, new RectangleF(edgeLeftWidth, clientRectangle.Bottom - edgeBottomHeight, clientRectangle.Width - edgeLeftWidth - edgeRightWidth, edgeBottomHeight),
				new RectangleF(edgeLeftWidth, skin.Height - edgeBottomHeight, skin.Width - edgeLeftWidth - edgeRightWidth - 1, edgeBottomHeight), GraphicsUnit.Pixel);
			// Left
			g.DrawImage(skin, new RectangleF(0, edgeTopHeight, edgeLeftWidth, clientRectangle.Height - edgeTopHeight - edgeBottomHeight),
				new RectangleF(0, edgeTopHeight, edgeLeftWidth, skin.Height - edgeTopHeight - edgeBottomHeight - 1), GraphicsUnit.Pixel);
			// Right
			g.DrawImage(skin, new RectangleF(clientRectangle.Right - edgeRightWidth, edgeTopHeight, edgeRightWidth, clientRectangle.Height - edgeTopHeight - edgeBottomHeight),
				new RectangleF(skin.Width - edgeRightWidth, edgeTopHeight, edgeRightWidth, skin.Height - edgeTopHeight - edgeBottomHeight - 1), GraphicsUnit.Pixel);
			// Center
			g.DrawImage(skin, new RectangleF(edgeLeftWidth, edgeTopHeight, clientRectangle.Right - edgeRightWidth - edgeLeftWidth, clientRectangle.Height - edgeTopHeight - edgeBottomHeight),
				new RectangleF(edgeLeftWidth, edgeTopHeight, skin.Width - edgeRightWidth - edgeLeftWidth - 1, skin.Height - edgeTopHeight - edgeBottomHeight - 1), GraphicsUnit.Pixel);
		}
	}
}
