/*
 * Holds the settings for drawing a bitmap as a framed, scalable background: edge widths and
 * heights, a scaling mode for each edge and for the centre, text colour, text offsets, offsets for
 * pushed text, an image and a drop shadow. Most setters, and any change on the shadow, raise
 * Changed so that owners can redraw. WriteToXml and ReadFromXml round-trip this state as a Skin
 * element. They write only values that differ from the defaults and restore those same defaults
 * when an attribute is missing. The image is kept either as a URL or as a cached base64 PNG
 * string, and both are cleared whenever a new bitmap is assigned.
 */
using System;
using System.ComponentModel;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Xml;
using App.Imaging;

namespace ZaltaVex.Licensing.v5
{
	[Serializable]
	[TypeConverter(typeof(ExpandableObjectConverter))]
	sealed class Skin : IXmlPersistable
	{
		/// <summary>
		/// Exposed by IsReadOnly and set through MakeReadOnly or the internal SetReadOnly.
		/// </summary>
		bool _isReadOnly = false;
		Bitmap _image = null;
		/// <summary>
		/// Base64 PNG text of _image, filled on the first write or on read and reused by later
		/// writes until Image is set again.
		/// </summary>
		string _imageEncoding;
		/// <summary>
		/// When set, WriteToXml writes only this URL instead of the image data.
		/// </summary>
		string _imageUrl;
		/// <summary>
		/// Not copied by the copy constructor and neither written to nor read from XML.
		/// </summary>
		Bitmap _flatImage = null;

		Color _textColor = Color.Black;
		EdgeScaling _edgeScalingTop;
		EdgeScaling _edgeScalingBottom;
		EdgeScaling _edgeScalingRight;
		EdgeScaling _edgeScalingLeft;
		EdgeScaling _edgeScalingCenter;
		int _textOffsetX = 0;
		int _textOffsetY = 0;
		/// <summary>
		/// Edge sizes start at 1, which is the smallest value the setters accept and the value that
		/// is left out of the XML.
		/// </summary>
		int _edgeLeftWidth = 1, _edgeRightWidth = 1, _edgeTopHeight = 1, _edgeBottomHeight = 1;
		int _downTextDeltaY = 1;
		int _downTextDeltaX = 1;
		/// <summary>
		/// Created here so that _shadow is never null from construction onward; the Shadow setter
		/// keeps that true.
		/// </summary>
		DropShadow _shadow = new DropShadow();

		public event EventHandler Changed;
		/// <summary>
		/// Raised both by setters on this skin and, through OnShadowChanged, by changes on the
		/// shadow.
		/// </summary>
		void OnChanged(EventArgs eventArgs)
		{
			if (Changed != null)
				Changed(this, eventArgs);
		}

		public Skin()
		{
			// Forwards shadow changes so that listeners on the skin see them too.
			_shadow.Changed += OnShadowChanged;
		}

		/// <summary>
		/// Copies the edge sizes, scaling, text colour, text and push offsets. The bitmap reference is
		/// shared, but the shadow is a fresh copy, so changing it does not affect the source skin.
		/// </summary>
		public Skin(Skin skin)
		{
			// This constructor does not chain to the parameterless one, but the field initializers
			// have already run, so _shadow is a default shadow at this point. The read-only flag
			// and FlatImage are not copied and keep their defaults.
			_downTextDeltaX = skin._downTextDeltaX;
			_downTextDeltaY = skin._downTextDeltaY;
			_edgeBottomHeight = skin._edgeBottomHeight;
			_edgeLeftWidth = skin._edgeLeftWidth;
			_edgeRightWidth = skin._edgeRightWidth;
			_edgeScalingBottom = skin._edgeScalingBottom;
			_edgeScalingCenter = skin._edgeScalingCenter;
			_edgeScalingLeft = skin._edgeScalingLeft;
			_edgeScalingRight = skin._edgeScalingRight;
			_edgeScalingTop = skin._edgeScalingTop;
			_edgeTopHeight = skin._edgeTopHeight;
			_image = skin._image;
			_imageEncoding = skin._imageEncoding;
			_imageUrl = skin._imageUrl;
			_textColor = skin._textColor;
			_textOffsetX = skin._textOffsetX;
			_textOffsetY = skin._textOffsetY;

			// Moves the handler from the initializer's shadow to the copy, so that changes on the
			// copy raise this skin's Changed.
			_shadow.Changed -= OnShadowChanged;
			_shadow = new DropShadow(skin.Shadow);
			_shadow.Changed += OnShadowChanged;
		}

		void OnShadowChanged(object sender, EventArgs e)
		{
			OnChanged(e);
		}

		public bool IsReadOnly
		{
			get { return _isReadOnly; }
		}

		public Bitmap Image
		{
			get { return _image; }
			set
			{
				// Clearing the URL and the cached encoding makes the next WriteToXml encode this
				// bitmap instead of writing the old data.
				_image = value;
				_imageEncoding = null;
				_imageUrl = null;
				OnChanged(EventArgs.Empty);
			}
		}

		public Bitmap FlatImage
		{
			get { return _flatImage; }
			set
			{
				_flatImage = value;
				OnChanged(EventArgs.Empty);
			}
		}

		public Color TextColor
		{
			get { return _textColor; }
			set
			{
				// Unlike the other setters, this one raises Changed only when the value actually
				// differs.
				if (_textColor != value)
				{
					_textColor = value;
					OnChanged(EventArgs.Empty);
				}
			}
		}

		/// <summary>
		/// Each DefaultValue matches the value WriteToXml omits and ReadFromXml restores, so the
		/// designer and the XML agree on what counts as unchanged.
		/// </summary>
		[DefaultValue(1)]
		public int EdgeLeftWidth
		{
			get { return _edgeLeftWidth; }
			set
			{
				// Zero and negative sizes are rejected here; ReadFromXml assigns the field
				// directly and does not pass through this check.
				if (value < 1)
					throw new ArgumentOutOfRangeException("value");
				_edgeLeftWidth = value;
				OnChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(1)]
		public int EdgeRightWidth
		{
			get { return _edgeRightWidth; }
			set
			{
				if (value < 1)
					throw new ArgumentOutOfRangeException("value");
				_edgeRightWidth = value;
				OnChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(1)]
		public int EdgeTopHeight
		{
			get { return _edgeTopHeight; }
			set
			{
				if (value < 1)
					throw new ArgumentOutOfRangeException("value");
				_edgeTopHeight = value;
				OnChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(1)]
		public int EdgeBottomHeight
		{
			get { return _edgeBottomHeight; }
			set
			{
				if (value < 1)
					throw new ArgumentOutOfRangeException("value");
				_edgeBottomHeight = value;
				OnChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(EdgeScaling.Stretch)]
		public EdgeScaling EdgeScalingTop
		{
			get { return _edgeScalingTop; }
			set
			{
				_edgeScalingTop = value;
				OnChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(EdgeScaling.Stretch)]
		public EdgeScaling EdgeScalingBottom
		{
			get { return _edgeScalingBottom; }
			set
			{
				_edgeScalingBottom = value;
				OnChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(EdgeScaling.Stretch)]
		public EdgeScaling EdgeScalingRight
		{
			get { return _edgeScalingRight; }
			set
			{
				_edgeScalingRight = value;
				OnChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(EdgeScaling.Stretch)]
		public EdgeScaling EdgeScalingLeft
		{
			get { return _edgeScalingLeft; }
			set
			{
				_edgeScalingLeft = value;
				OnChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(EdgeScaling.Stretch)]
		public EdgeScaling EdgeScalingCenter
		{
			get { return _edgeScalingCenter; }
			set
			{
				_edgeScalingCenter = value;
				OnChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(0)]
		public int TextOffsetX
		{
			get { return _textOffsetX; }
			set
			{
				_textOffsetX = value;
				OnChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(0)]
		public int TextOffsetY
		{
			get { return _textOffsetY; }
			set
			{
				_textOffsetY = value;
				OnChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(1)]
		public int DownTextDeltaY
		{
			get { return _downTextDeltaY; }
			set
			{
				_downTextDeltaY = value;
				OnChanged(EventArgs.Empty);
			}
		}

		[DefaultValue(1)]
		public int DownTextDeltaX
		{
			get { return _downTextDeltaX; }
			set
			{
				_downTextDeltaX = value;
				OnChanged(EventArgs.Empty);
			}
		}

		public DropShadow Shadow
		{
			get { return _shadow; }
			set
			{
				// The old shadow is detached so it no longer raises Changed on this skin, and a
				// null value becomes a default shadow so _shadow is never null. Replacing the
				// shadow does not itself raise Changed.
				if (_shadow != null)
					_shadow.Changed -= OnShadowChanged;
				if (value == null)
					value = new DropShadow();
				_shadow = value;
				_shadow.Changed += OnShadowChanged;
			}
		}
		/// <summary>
		/// The designer finds this method and ResetShadow through the ShouldSerialize and Reset
		/// naming pattern. WriteToXml and ShouldSerialize also use it to decide whether the shadow
		/// counts as custom.
		/// </summary>
		bool ShouldSerializeShadow()
		{
			return _shadow.ShouldSerialize();
		}
		void ResetShadow()
		{
			_shadow.Reset();
		}

		/// <summary>
		/// An empty string leaves the property grid row beside the expandable node blank.
		/// </summary>
		public override string ToString()
		{
			return "";
		}

		#region IThemeSerializable Members

		/// <summary>
		/// Returns false and writes nothing when ShouldSerialize(true) finds every value, the
		/// shadow included, at its default. protectLevel is passed on only to the shadow.
		/// </summary>
		public bool WriteToXml(XmlWriter writer, LicenseSaveType protectLevel)
		{
			Check.NotNull(writer, "writer");

			if (!ShouldSerialize(true))
				return false;

			writer.WriteStartElement("Skin"); // Skin

			// When only the shadow differs, this is false, and the Skin element is written with no
			// attributes and only the Shadow child.
			if (ShouldSerialize(false))
			{
				// Attributes are written before any child element, as XmlWriter requires. Each one
				// is left out when it holds the same default that ReadFromXml restores for a
				// missing attribute.
				if (_textColor != Color.Black)
					writer.WriteAttributeString("tc", ImageTools.ToHexString(_textColor));

				if (_edgeLeftWidth != 1)
					writer.WriteAttributeString("elw", XmlConvert.ToString(_edgeLeftWidth));
				if (_edgeRightWidth != 1)
					writer.WriteAttributeString("erw", XmlConvert.ToString(_edgeRightWidth));
				if (_edgeTopHeight != 1)
					writer.WriteAttributeString("eth", XmlConvert.ToString(_edgeTopHeight));
				if (_edgeBottomHeight != 1)
					writer.WriteAttributeString("ebh", XmlConvert.ToString(_edgeBottomHeight));

				// Scaling modes are stored as their integer values.
				if (_edgeScalingLeft != EdgeScaling.Stretch)
					writer.WriteAttributeString("els", XmlConvert.ToString((int)_edgeScalingLeft));
				if (_edgeScalingRight != EdgeScaling.Stretch)
					writer.WriteAttributeString("ers", XmlConvert.ToString((int)_edgeScalingRight));
				if (_edgeScalingTop != EdgeScaling.Stretch)
					writer.WriteAttributeString("ets", XmlConvert.ToString((int)_edgeScalingTop));
				if (_edgeScalingBottom != EdgeScaling.Stretch)
					writer.WriteAttributeString("ebs", XmlConvert.ToString((int)_edgeScalingBottom));
				if (_edgeScalingCenter != EdgeScaling.Stretch)
					writer.WriteAttributeString("ecs", XmlConvert.ToString((int)_edgeScalingCenter));

				if (_textOffsetX != 0)
					writer.WriteAttributeString("ox", XmlConvert.ToString(_textOffsetX));
				if (_textOffsetY != 0)
					writer.WriteAttributeString("oy", XmlConvert.ToString(_textOffsetY));

				if (_downTextDeltaX != 1)
					writer.WriteAttributeString("dox", XmlConvert.ToString(_downTextDeltaX));
				if (_downTextDeltaY != 1)
					writer.WriteAttributeString("doy", XmlConvert.ToString(_downTextDeltaY));

				if (_image != null || _imageEncoding != null || _imageUrl != null)
				{
					writer.WriteStartElement("Image"); // Image
					// A URL takes precedence: the element then has only the url attribute and no
					// text.
					if (_imageUrl != null)
						writer.WriteAttributeString("url", _imageUrl);
					if (_imageUrl == null)
					{
						// This branch is reached only with a non-null _image, because the
						// enclosing check needs one of the three fields and both the URL and the
						// encoding are null here. The PNG text is cached so later writes skip
						// encoding, and width times height is only the stream's starting capacity.
						if (_imageEncoding == null)
						{
							using (MemoryStream stream = new MemoryStream(_image.Width * _image.Height))
							{
								_image.Save(stream, ImageFormat.Png);
								_imageEncoding = Convert.ToBase64String(stream.ToArray());
							}
						}
						writer.WriteString(_imageEncoding);
					}
					writer.WriteEndElement(); // Image
				}
			}

			// The shadow is written after the image, inside the Skin element.
			if (ShouldSerializeShadow())
				_shadow.WriteXml(writer, protectLevel);

			writer.WriteEndElement(); // Skin

			return true;
		}

		/// <summary>
		/// Checks the bitmap, the cached encoding and the URL. includeSubObjects also counts
		/// a non-default shadow as custom.
		/// </summary>
		public bool ShouldSerialize(bool includeSubObjects)
		{
			// Any non-default value returns true at once, and the shadow matters only when
			// everything else is default. For example, a skin with TextOffsetX 3 returns true
			// either way, while an all-default skin with a custom shadow returns true only when
			// includeSubObjects is set.
			if (TextColor == Color.Black
			&& EdgeLeftWidth == 1
			&& EdgeRightWidth == 1
			&& EdgeTopHeight == 1
			&& EdgeBottomHeight == 1
			&& EdgeScalingLeft == EdgeScaling.Stretch
			&& EdgeScalingRight == EdgeScaling.Stretch
			&& EdgeScalingTop == EdgeScaling.Stretch
			&& EdgeScalingBottom == EdgeScaling.Stretch
			&& EdgeScalingCenter == EdgeScaling.Stretch
			&& TextOffsetX == 0
			&& TextOffsetY == 0
			&& DownTextDeltaX == 1
			&& DownTextDeltaY == 1
			&& _image == null
			&& _imageEncoding == null
			&& _imageUrl == null)
			{
				if (!includeSubObjects)
					return false;
				if (!ShouldSerializeShadow())
					return false;
			}

			return true;

		}

		/// <summary>
		/// Expects the reader on a Skin start element and otherwise returns false without moving
		/// it. Attributes are assigned straight to the fields, so no Changed event is raised and
		/// the setters' range checks are not applied.
		/// </summary>
		public bool ReadFromXml(XmlReader reader)
		{
			Check.NotNull(reader, "reader");

			if (reader.Name != "Skin")
				return false;

			// Each missing attribute resets its field to the default that WriteToXml leaves out,
			// so reading replaces all earlier state rather than merging with it.
			string value = reader.GetAttribute("tc");
			if (value != null)
				_textColor = ImageTools.ParseColor(value);
			else
				_textColor = Color.Black;

			value = reader.GetAttribute("elw");
			if (value != null)
				_edgeLeftWidth = Toolbox.FastParseInt32(value);
			else
				_edgeLeftWidth = 1;
			value = reader.GetAttribute("erw");
			if (value != null)
				_edgeRightWidth = Toolbox.FastParseInt32(value);
			else
				_edgeRightWidth = 1;
			value = reader.GetAttribute("eth");
			if (value != null)
				_edgeTopHeight = Toolbox.FastParseInt32(value);
			else
				_edgeTopHeight = 1;
			value = reader.GetAttribute("ebh");
			if (value != null)
				_edgeBottomHeight = Toolbox.FastParseInt32(value);
			else
				_edgeBottomHeight = 1;

			value = reader.GetAttribute("els");
			if (value != null)
				_edgeScalingLeft = (EdgeScaling)Toolbox.FastParseInt32(value);
			else
				_edgeScalingLeft = EdgeScaling.Stretch;
			value = reader.GetAttribute("ers");
			if (value != null)
				_edgeScalingRight = (EdgeScaling)Toolbox.FastParseInt32(value);
			else
				_edgeScalingRight = EdgeScaling.Stretch;
			value = reader.GetAttribute("ets");
			if (value != null)
				_edgeScalingTop = (EdgeScaling)Toolbox.FastParseInt32(value);
			else
				_edgeScalingTop = EdgeScaling.Stretch;
			value = reader.GetAttribute("ebs");
			if (value != null)
				_edgeScalingBottom = (EdgeScaling)Toolbox.FastParseInt32(value);
			else
				_edgeScalingBottom = EdgeScaling.Stretch;
			value = reader.GetAttribute("ecs");
			if (value != null)
				_edgeScalingCenter = (EdgeScaling)Toolbox.FastParseInt32(value);
			else
				_edgeScalingCenter = EdgeScaling.Stretch;

			value = reader.GetAttribute("ox");
			if (value != null)
				_textOffsetX = Toolbox.FastParseInt32(value);
			else
				_textOffsetX = 0;
			value = reader.GetAttribute("oy");
			if (value != null)
				_textOffsetY = Toolbox.FastParseInt32(value);
			else
				_textOffsetY = 0;

			value = reader.GetAttribute("dox");
			if (value != null)
				_downTextDeltaX = Toolbox.FastParseInt32(value);
			else
				_downTextDeltaX = 1;
			value = reader.GetAttribute("doy");
			if (value != null)
				_downTextDeltaY = Toolbox.FastParseInt32(value);
			else
				_downTextDeltaY = 1;

			// The image state is cleared first, so a Skin element without an Image child keeps no
			// image from before.
			_image = null;
			_imageUrl = null;
			_imageEncoding = null;

			// A self-closing Skin element has no children, so the shadow is reset to its default
			// and the reader is moved past the element.
			if (reader.IsEmptyElement)
			{
				_shadow.Reset();
				reader.Read();
				return true;
			}

			reader.Read();
			// Reads child elements until the first node that is not a start element, which for
			// well-formed input is the Skin end tag; that node is consumed before the loop ends.
			while (!reader.EOF)
			{
				reader.MoveToContent();
				if (!reader.IsStartElement())
				{
					reader.Read();
					break;
				}
				else
				{
					string elementName = reader.Name;
					switch (elementName)
					{
						case "Image":
							// With a URL, the image is loaded from it and the element, including
							// any content, is skipped. A result that is null or not a Bitmap makes
							// the whole read fail.
							_imageUrl = reader.GetAttribute("url");
							if (_imageUrl != null)
							{
								_image = Toolbox.GetImageFromUrl(_imageUrl, null) as Bitmap;

								if (_image == null)
									return false;

								reader.Skip();
							}
							else
							{
								// Without a URL, the element must hold base64 text, and an empty
								// Image element fails the read. ReadString reads that text and
								// stops at the Image end tag, which the following Read consumes.
								if (reader.IsEmptyElement)
									return false;
								reader.Read();
								_imageEncoding = reader.ReadString();
								reader.Read();
								// The stream must stay open for the lifetime of the image.
								_image = System.Drawing.Image.FromStream(new MemoryStream(Convert.FromBase64String(_imageEncoding))) as Bitmap;
								reader.Read();
							}
							break;
						case "Shadow":
							// The shadow parses its own element, and a failure there aborts the
							// whole read.
							if (!_shadow.ReadXml(reader))
								return false;
							break;
						default:
							// Unknown child elements are skipped along with their content, so
							// later siblings are still read.
							reader.Skip();
							break;
					}
				}
			}

			return true;
		}

		#endregion

		/// <summary>
		/// Only sets the flag; the internal SetReadOnly can also clear it.
		/// </summary>
		public void MakeReadOnly()
		{
			SetReadOnly(true);
		}

		internal void SetReadOnly(bool value)
		{
			_isReadOnly = value;
		}
	}
}
