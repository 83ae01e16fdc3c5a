/*
 * Lays out an optional image and optional text inside a rectangle and draws both with a drop
 * shadow. Callers fill in the Txt and Img settings, Bounds and TextImageRelation, then call Draw.
 * Draw validates them, derives a text format from the alignment if none was set, and asks
 * CalculateLayout for one rectangle per part. When both parts are present and not overlaid, the
 * text is measured in the space the image leaves, the combined block is aligned in Bounds, and
 * each part is aligned within its own strip. Otherwise each part is aligned on its own in the full
 * Bounds. Disabled rendering fades both parts.
 */
using System;
using System.Drawing;
using System.Windows.Forms;

using CodeSmith.Engine.Licensing;


namespace ZaltaVex.Licensing.v5
{
	internal class TextImageRenderer
	{
		/// <summary>
		/// Holds the text to draw; a Format left at Default is replaced in Draw using Alignment.
		/// </summary>
		public class TextSettings
		{
			private string value;

			private Color color;

			private Font font;

			private Point offset;

			private ContentAlignment alignment;

			private TextFormatFlags format;

			public string Value
			{
				get
				{
					return this.value;
				}
				set
				{
					this.value = value;
				}
			}

			public Color Color
			{
				get
				{
					return this.color;
				}
				set
				{
					this.color = value;
				}
			}

			public Font Font
			{
				get
				{
					return this.font;
				}
				set
				{
					this.font = value;
				}
			}

			public Point Offset
			{
				get
				{
					return this.offset;
				}
				set
				{
					this.offset = value;
				}
			}

			public ContentAlignment Alignment
			{
				get
				{
					return this.alignment;
				}
				set
				{
					this.alignment = value;
				}
			}

			public TextFormatFlags Format
			{
				get
				{
					return this.format;
				}
				set
				{
					this.format = value;
				}
			}
		}

		/// <summary>
		/// Holds the image to draw; Padding is the pixel gap between image and text when they are
		/// stacked or side by side.
		/// </summary>
		public class ImageSettings
		{
			private Image value;

			private ContentAlignment alignment;

			private int padding;

			private Point offset;

			public Image Value
			{
				get
				{
					return this.value;
				}
				set
				{
					this.value = value;
				}
			}

			public ContentAlignment Alignment
			{
				get
				{
					return this.alignment;
				}
				set
				{
					this.alignment = value;
				}
			}

			public int Padding
			{
				get
				{
					return this.padding;
				}
				set
				{
					this.padding = value;
				}
			}

			public Point Offset
			{
				get
				{
					return this.offset;
				}
				set
				{
					this.offset = value;
				}
			}
		}

		/// <summary>
		/// These are fields rather than properties so ApplyOffsets can call Rectangle.Offset on
		/// them in place; a property would hand back a copy of the struct.
		/// </summary>
		private class LayoutBounds
		{
			public Rectangle TextBounds;

			public Rectangle ImageBounds;
		}

		private TextImageRenderer.TextSettings textSettings;

		private TextImageRenderer.ImageSettings imageSettings;

		private TextImageRelation textImageRelation;

		/// <summary>
		/// Holds the Graphics last passed to Draw, which is stored before any validation.
		/// </summary>
		private Graphics graphics;

		private DropShadow shadow;

		private Rectangle bounds;

		private bool disabled;

		public TextImageRenderer.TextSettings Txt
		{
			get
			{
				return this.textSettings;
			}
			private set
			{
				this.textSettings = value;
			}
		}

		public TextImageRenderer.ImageSettings Img
		{
			get
			{
				return this.imageSettings;
			}
			private set
			{
				this.imageSettings = value;
			}
		}

		public TextImageRelation TextImageRelation
		{
			get
			{
				return this.textImageRelation;
			}
			set
			{
				this.textImageRelation = value;
			}
		}

		public Graphics Graphics
		{
			get
			{
				return this.graphics;
			}
			private set
			{
				this.graphics = value;
			}
		}

		public DropShadow Shadow
		{
			get
			{
				return this.shadow;
			}
			set
			{
				this.shadow = value;
			}
		}

		public Rectangle Bounds
		{
			get
			{
				return this.bounds;
			}
			set
			{
				this.bounds = value;
			}
		}

		public bool Disabled
		{
			get
			{
				return this.disabled;
			}
			set
			{
				this.disabled = value;
			}
		}

		public TextImageRenderer()
		{
			this.Txt = new TextImageRenderer.TextSettings();
			this.Img = new TextImageRenderer.ImageSettings();
		}

		public void Draw(Graphics g)
		{
			if (g == null)
			{
				throw new ArgumentNullException("g");
			}
			this.Graphics = g;
			// Nothing is drawn when the text is null or empty and there is no image. Font and
			// Bounds are checked only after this test.
			if (this.Txt.Value == null || this.Txt.Value.Length == 0)
			{
				if (this.Img.Value == null)
				{
					return;
				}
			}
			if (this.Txt.Font == null)
			{
				throw new ArgumentNullException("font", "Must provide font");
			}
			if (this.Bounds == Rectangle.Empty)
			{
				throw new ArgumentNullException("bounds", "Must provide bounds");
			}
			// The derived flags are written back into Txt.Format, so later changes to
			// Txt.Alignment have no effect until Format is reset to Default.
			if (this.Txt.Format == TextFormatFlags.Default)
			{
				this.Txt.Format = ImageTools.ToTextFormatFlags(this.Txt.Alignment, false);
			}
			TextImageRenderer.LayoutBounds layout = this.CalculateLayout();
			Image image = this.Img.Value;
			try
			{
				// SetOpacity's result is drawn in place of the caller's image. The finally block
				// disposes it only when the reference differs from Img.Value, leaving the caller's
				// image untouched.
				if (this.Disabled && image != null)
				{
					image = ImageTools.SetOpacity(image, 80);
				}
				ImageTools.DrawImageWithShadow(g, image, this.Shadow, layout.ImageBounds);
				Color color = this.Txt.Color;
				Color textColor = color;
				// Disabled text keeps its RGB values but its alpha becomes 128.
				if (this.Disabled)
				{
					textColor = Color.FromArgb(128, color);
				}
				ImageTools.DrawTextWithShadow(g, this.Txt.Value, this.Txt.Font, textColor, layout.TextBounds, this.Shadow, this.Txt.Format);
			}
			finally
			{
				if ((object)image != (object)this.Img.Value)
				{
					image.Dispose();
				}
			}
		}

		private TextImageRenderer.LayoutBounds CalculateLayout()
		{
			TextImageRenderer.LayoutBounds layout = new TextImageRenderer.LayoutBounds()
			{
				ImageBounds = this.Bounds,
				TextBounds = this.Bounds
			};
			// Relative placement needs a non-empty image and non-empty text. With Overlay, or with
			// either part missing, the else branch runs: each part is aligned in the full Bounds,
			// they may overlap, and offsets are not applied.
			if (this.Img.Value != null && !(this.Img.Value.Size == Size.Empty) && this.Txt.Value != null && this.Txt.Value.Length != 0 && this.TextImageRelation != TextImageRelation.Overlay)
			{
				Rectangle available = this.GetTextAvailableBounds();
				Size size = TextRenderer.MeasureText(this.Txt.Value, this.Txt.Font, available.Size, this.Txt.Format);
				// Both rectangles start at the origin with only their sizes meaningful;
				// ArrangeRelative assigns their positions.
				layout.TextBounds = new Rectangle(0, 0, size.Width, size.Height);
				layout.ImageBounds = new Rectangle(0, 0, this.Img.Value.Width, this.Img.Value.Height);
				this.ArrangeRelative(layout);
				this.ApplyOffsets(layout);
			}
			else
			{
				if (this.Img.Value != null)
				{
					layout.ImageBounds = TextImageRenderer.AlignWithin(this.Img.Value.Size, this.Bounds, this.Txt.Format);
				}
				// An empty but non-null string is still measured and aligned here.
				if (this.Txt.Value != null)
				{
					layout.TextBounds = TextImageRenderer.AlignWithin(TextRenderer.MeasureText(this.Txt.Value, this.Txt.Font, this.Bounds.Size, this.Txt.Format), this.Bounds, this.Txt.Format);
				}
			}
			return layout;
		}

		private void ApplyOffsets(TextImageRenderer.LayoutBounds layout)
		{
			layout.ImageBounds.Offset(this.Img.Offset);
			layout.TextBounds.Offset(this.Txt.Offset);
		}

		/// <summary>
		/// Aligns the combined block in Bounds, then aligns each part inside a strip of that block.
		/// The strip spans the block's width when the parts are stacked, or its height when they
		/// are side by side.
		/// </summary>
		private void ArrangeRelative(TextImageRenderer.LayoutBounds layout)
		{
			if (layout.ImageBounds == Rectangle.Empty)
			{
				return;
			}
			Rectangle content = this.GetContentBounds(layout);
			switch (this.TextImageRelation)
			{
				case TextImageRelation.Overlay:
				{
					return;
				}
				case TextImageRelation.ImageAboveText:
				{
					// For example, with an image of 16x16, text of 40x13, padding 4, Bounds
					// (0,0,100,50) and centered flags, the content is (30,8,40,33). The image
					// strip (30,8,40,16) places the image at (42,8), and the text strip starts at
					// Y 8+16+4=28, placing the text at (30,28).
					layout.ImageBounds = TextImageRenderer.AlignWithin(layout.ImageBounds.Size, new Rectangle(content.X, content.Y, content.Width, layout.ImageBounds.Height), this.Txt.Format);
					layout.TextBounds = TextImageRenderer.AlignWithin(layout.TextBounds.Size, new Rectangle(content.X, content.Y + layout.ImageBounds.Height + this.Img.Padding, content.Width, layout.TextBounds.Height), this.Txt.Format);
					return;
				}
				case TextImageRelation.TextAboveImage:
				{
					layout.ImageBounds = TextImageRenderer.AlignWithin(layout.ImageBounds.Size, new Rectangle(content.X, content.Y + layout.TextBounds.Height + this.Img.Padding, content.Width, layout.ImageBounds.Height), this.Txt.Format);
					layout.TextBounds = TextImageRenderer.AlignWithin(layout.TextBounds.Size, new Rectangle(content.X, content.Y, content.Width, layout.TextBounds.Height), this.Txt.Format);
					return;
				}
				case TextImageRelation.ImageBeforeText:
				{
					layout.ImageBounds = TextImageRenderer.AlignWithin(layout.ImageBounds.Size, new Rectangle(content.X, content.Y, layout.ImageBounds.Width, content.Height), this.Txt.Format);
					layout.TextBounds = TextImageRenderer.AlignWithin(layout.TextBounds.Size, new Rectangle(content.X + layout.ImageBounds.Width + this.Img.Padding, content.Y, layout.TextBounds.Width, content.Height), this.Txt.Format);
					return;
				}
				case TextImageRelation.TextBeforeImage:
				{
					layout.ImageBounds = TextImageRenderer.AlignWithin(layout.ImageBounds.Size, new Rectangle(content.X + layout.TextBounds.Width + this.Img.Padding, content.Y, layout.ImageBounds.Width, content.Height), this.Txt.Format);
					layout.TextBounds = TextImageRenderer.AlignWithin(layout.TextBounds.Size, new Rectangle(content.X, content.Y, layout.TextBounds.Width, content.Height), this.Txt.Format);
					return;
				}
				default:
				{
					return;
				}
			}
		}

		/// <summary>
		/// Sums the two sizes along the stacking axis, with Padding between them, and takes the
		/// larger size across it. Any other relation keeps Size.Empty, which is then aligned like a
		/// zero-sized block.
		/// </summary>
		private Rectangle GetContentBounds(TextImageRenderer.LayoutBounds layout)
		{
			Size size = Size.Empty;
			switch (this.TextImageRelation)
			{
				case TextImageRelation.Overlay:
				{
					size = new Size(Math.Max(layout.ImageBounds.Width, layout.TextBounds.Width), Math.Max(layout.ImageBounds.Height, layout.TextBounds.Height));
					break;
				}
				case TextImageRelation.ImageAboveText:
				case TextImageRelation.TextAboveImage:
				{
					size = new Size(Math.Max(layout.ImageBounds.Width, layout.TextBounds.Width), layout.ImageBounds.Height + layout.TextBounds.Height + this.Img.Padding);
					break;
				}
				case TextImageRelation.ImageBeforeText:
				case TextImageRelation.TextBeforeImage:
				{
					size = new Size(layout.ImageBounds.Width + this.Img.Padding + layout.TextBounds.Width, Math.Max(layout.ImageBounds.Height, layout.TextBounds.Height));
					break;
				}
			}
			return TextImageRenderer.AlignWithin(size, this.Bounds, this.Txt.Format);
		}

		/// <summary>
		/// Reduces Bounds by the image's extent plus Padding along the stacking axis, so the text
		/// is measured in the room the image leaves. Overlay and no image leave Bounds whole.
		/// </summary>
		private Rectangle GetTextAvailableBounds()
		{
			Rectangle available = this.Bounds;
			if (this.Img.Value != null)
			{
				switch (this.TextImageRelation)
				{
					case TextImageRelation.ImageAboveText:
					case TextImageRelation.TextAboveImage:
					{
						available.Height -= this.Img.Value.Height + this.Img.Padding;
						break;
					}
					case TextImageRelation.ImageBeforeText:
					case TextImageRelation.TextBeforeImage:
					{
						available.Width -= this.Img.Value.Width + this.Img.Padding;
						break;
					}
				}
			}
			return available;
		}

		/// <summary>
		/// Starts at the container's top-left, so with no alignment flags the result stays
		/// top-left. Centering adds half the spare space with integer division: a 40-wide size in a
		/// 101-wide container gets 61/2=30. Right and Bottom add all of the spare space, and when
		/// both a centering flag and its edge flag are set, the two shifts add together.
		/// </summary>
		private static Rectangle AlignWithin(Size size, Rectangle container, TextFormatFlags format)
		{
			Rectangle rectangle = new Rectangle(container.X, container.Y, size.Width, size.Height);
			if ((format & TextFormatFlags.HorizontalCenter) == TextFormatFlags.HorizontalCenter)
			{
				rectangle.X += (container.Width - rectangle.Width) / 2;
			}
			if ((format & TextFormatFlags.Right) == TextFormatFlags.Right)
			{
				rectangle.X += container.Width - rectangle.Width;
			}
			if ((format & TextFormatFlags.VerticalCenter) == TextFormatFlags.VerticalCenter)
			{
				rectangle.Y += (container.Height - rectangle.Height) / 2;
			}
			if ((format & TextFormatFlags.Bottom) == TextFormatFlags.Bottom)
			{
				rectangle.Y += container.Height - rectangle.Height;
			}
			return rectangle;
		}
	}
}
