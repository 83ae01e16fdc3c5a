/*
 * Paints the panel as a linear, reflected or radial gradient between BackColor and BackColor2,
 * optionally scaled and shifted, then draws an optional image on top. Each appearance setter
 * stores its value and invalidates, and OnPaint reads the fields on the next paint. The private
 * ShouldSerialize/Reset pairs follow the WinForms designer convention for properties with no
 * simple default. The gradient is drawn only when there is no BackgroundImage and BackColor2
 * differs from BackColor; otherwise base painting is used.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Drawing2D;
using System.Windows.Forms;

namespace ZaltaVex.Licensing.v5
{
	/// <summary>
	/// A gradient display panel.
	/// </summary>
    [Serializable]
    class GradientPanel : BufferedPanel    
	{
		#region Private Instance fields
	
		/// <summary>
		/// Empty marks the colour as unset, and the BackColor2 getter then falls back to BackColor.
		/// </summary>
		private Color _backColor2 = Color.Empty;
		private float _gradientAngle;
		private GradientStyle _gradientStyle;
		private Point _gradientOffset;
		/// <summary>
		/// Per-axis percentages of the client size, so (100,100) means no scaling.
		/// </summary>
		private Point _scale = new Point(100, 100);
		private Image _image;
		private Point _imageOffset;

		#endregion

		public GradientPanel()
		{
			// ResizeRedraw is needed because the gradient rectangle is derived from the client
			// size.
			SetStyle(ControlStyles.ResizeRedraw | ControlStyles.SupportsTransparentBackColor, true);
		}

		[Category("Appearance")]
		public Color BackColor2
		{
			get {
				if (_backColor2 == Color.Empty) return BackColor;
				return _backColor2;
			}
			set
			{
				_backColor2 = value;
				Invalidate();
			}
		}

		private void ResetBackColor2()
		{
			_backColor2 = Color.Empty;
		}

		private bool ShouldSerializeBackColor2()
		{
			// False when the second colour is unset or equals BackColor; OnPaint also uses this to
			// decide whether a gradient is worth drawing.
			return (_backColor2 != Color.Empty && _backColor2 != BackColor);
		}

		[
		Category("Appearance"),
		DefaultValue(0.0f),
		NotifyParentProperty(true),
		Description("The angle of the gradient.")
		]
		public float GradientAngle
		{
			get {return _gradientAngle;}
			set
			{
				_gradientAngle = value;
				Invalidate();
			}
		}

		[
		Category("Appearance"),		
		DefaultValue(GradientStyle.Linear),
		NotifyParentProperty(true),
		Description("Style of gradient to use.")
		]
		public GradientStyle GradientStyle
		{
			get {return _gradientStyle;}
			set  
			{
				_gradientStyle = value;
				Invalidate();
			}
		}

		[	Category("Appearance"),
		NotifyParentProperty(true),
		Description("Offset of the starting point of the gradient.")
		]
		public Point GradientOffset
		{
			get {return _gradientOffset;}
			set
			{
				_gradientOffset = value;
				Invalidate();
			}
		}
	
		private bool ShouldSerializeGradientOffset()
		{
			return (_gradientOffset != Point.Empty);
		}

		private void ResetGradientOffset()
		{
			_gradientOffset = Point.Empty;
		}
		
		[Category("Appearance"),
		NotifyParentProperty(true),
		Description("Amount to scale the gradient.")
		]
		public Point GradientScale
		{
			get {return _scale;}
			set
			{
				_scale = value;
				Invalidate();
			}
		}

		private bool ShouldSerializeGradientScale()
		{
			return (_scale.X != 100 || _scale.Y != 100);
		}

		private void ResetGradientScale()
		{
			_scale = new Point(100, 100);
		}

		[
		Category("Appearance"),
		DefaultValue(null),
		NotifyParentProperty(true),
		Description("An image to display on the panel.")
		]
		public Image Image
		{
			get {return _image;}
			set
			{
				_image = value;
				Invalidate();
			}
		}

		[
		Category("Appearance"),
		NotifyParentProperty(true),
		Description("Offset of the image.")
		]
		public Point ImageOffset
		{
			get {return _imageOffset;}
			set
			{
				_imageOffset = value;
				Invalidate();
			}
		}
	
		private bool ShouldSerializeImageOffset()
		{
			return (_imageOffset != Point.Empty);
		}

		private void ResetImageOffset()
		{
			_imageOffset = Point.Empty;
		}
		
		protected override void OnPaint(PaintEventArgs e)
		{
            if ((BackgroundImage == null) && (ShouldSerializeBackColor2() == true) && (Width > 0) && (Height > 0))
			{
				Rectangle rect = ClientRectangle;
              
				// HighSpeed gives up antialiasing for faster fills.
				e.Graphics.SmoothingMode = SmoothingMode.HighSpeed;

				// The default scale of (100,100) is not empty, so with default settings this clear
				// normally runs.
				if (_scale.IsEmpty == false || _gradientOffset.IsEmpty == false || _gradientStyle == GradientStyle.Radial)
				{
					// Clear the background before we draw our new gradient
					// if there is an offset or a scale or drawing a radial gradient
					base.OnPaint(e);      
				}

				if (_scale.IsEmpty == false)
				{
					// A zero axis keeps that dimension unchanged; e.g. width 199 at 50 becomes
					// 199*50/100 = 99, since integer division truncates.
					if (_scale.X != 0)
					{
						rect.Width = rect.Width * _scale.X / 100;
					}
					if (_scale.Y != 0)
					{
						rect.Height = rect.Height * _scale.Y / 100;
					}
				}

				// Calculate the offset position of the gradient
				if (!_gradientOffset.IsEmpty)
				{
					// Fills cover only rect, so area left outside a shrunken or shifted rect keeps
					// the background cleared above.
					rect.X += _gradientOffset.X;
					rect.Y += _gradientOffset.Y;
				}

				switch(_gradientStyle)
				{
					case GradientStyle.Linear:
						using (LinearGradientBrush b = new LinearGradientBrush(rect, BackColor, BackColor2, _gradientAngle, false))
						{
							b.WrapMode = WrapMode.TileFlipXY;
							e.Graphics.FillRectangle (b, rect);  
						}
						break;

					case GradientStyle.Reflected:
						base.OnPaint(e);            
						using (LinearGradientBrush b = new LinearGradientBrush(rect, BackColor, BackColor2, _gradientAngle, false))
						{
							b.WrapMode = WrapMode.TileFlipXY;

							// Three stops put BackColor at both ends and BackColor2 in the middle,
							// so the gradient mirrors around its centre.
							ColorBlend cb = new ColorBlend(3);
							cb.Colors = new Color[] {BackColor, BackColor2, BackColor};
							cb.Positions = new float[] {0, 0.5f, 1};

							b.InterpolationColors = cb;

							e.Graphics.FillRectangle (b, rect);
						}
						break;

					case GradientStyle.Radial:
						using (GraphicsPath b = new GraphicsPath())
						{
							// The ellipse is inscribed in rect, so the corners stay unfilled;
							// radial is one reason the background is cleared first.
							b.AddEllipse(rect);

							using (PathGradientBrush c = new PathGradientBrush(b))
							{
								// The colour runs from BackColor2 at the centre out to BackColor
								// at the ellipse edge.
								c.CenterColor = BackColor2;
								c.SurroundColors = new Color[] { BackColor };

								e.Graphics.FillPath (c, b);
							}
						}
						break;

				}
			}
			else
			{
				// Clear the background normally
				base.OnPaint(e);      
			}
			
			// Now draw the image if there is one
			if (_image != null)
			{
				// The image is drawn at its own size at ImageOffset after either background path,
				// so it always sits above the gradient.
				e.Graphics.DrawImage(_image, _imageOffset);
			}
		}
	}
}
