/*
 * Groups a color bag, an image bag and a property bag with an optional button skin and a form icon
 * location into one theme that can be copied, locked, and saved to or loaded from a Theme XML
 * element. A change in any bag reaches theme listeners as the same event object, with the bag
 * pushed onto its BubbleStack and Name set to that section. BeginUpdate and EndUpdate hold back
 * theme-level events until the outermost EndUpdate raises one Refresh. After loading, the palette
 * is rebuilt from the Base color or from DefaultBaseColor.
 */
using System;
using System.Drawing;
using System.IO;
using System.Text;
using System.Xml;

namespace ZaltaVex.Licensing.v5
{
	[Serializable()]
	internal sealed class SuperFormTheme : IChange, IXmlPersistable
	{
		public event ChangeEventHandler Changed;

		private void OnChanged(ChangeEventArgs e)
		{
			// Only the theme's own counter is checked here. Bag events that arrive during an
			// update are dropped, not queued.
			if (this.Changed != null && _updateCount == 0)
				this.Changed(this, e);
		}

		/// <summary>
		/// Palette seed that ReadFromXml uses when the loaded colors give Color.Empty for Base.
		/// </summary>
		public static readonly Color DefaultBaseColor = Color.FromArgb(55, 106, 162);

		private readonly ImageBag _images = new ImageBag();
		private readonly ColorBag _colors = new ColorBag();
		private readonly PropertyBag _properties = new PropertyBag();

		public SuperFormTheme()
		{
			_images.Changed += new ChangeEventHandler(_images_Changed);
			_colors.Changed += new ChangeEventHandler(_colors_Changed);
			_properties.Changed += new ChangeEventHandler(_properties_Changed);
		}

		private void _properties_Changed(object sender, ChangeEventArgs e)
		{
			e.BubbleStack.Push(sender);
			e.Name = "Properties";
			this.OnChanged(e);
		}

		private void _colors_Changed(object sender, ChangeEventArgs e)
		{
			e.BubbleStack.Push(sender);
			e.Name = "Colors";
			this.OnChanged(e);
		}

		private void _images_Changed(object sender, ChangeEventArgs e)
		{
			e.BubbleStack.Push(sender);
			e.Name = "Images";
			this.OnChanged(e);
		}

		public SuperFormTheme(Color baseColor) : this()
		{
			this.SetBaseColor(baseColor, true);
		}

		/// <summary>
		/// Entries go into the new, empty bags, so Dictionary.Add meets no duplicate key. The skin
		/// is built through its copy constructor and wired to this theme. Colors are copied before
		/// SetBaseColor runs with overwriteExisting false, and a Color.Empty newBase leaves the
		/// copied palette as it is. The cached icon is not copied; it is resolved again on first
		/// use.
		/// </summary>
		public SuperFormTheme(SuperFormTheme theme, Color newBase) : this()
		{
            foreach (System.Collections.DictionaryEntry entry in theme._colors.Dictionary)
                _colors.Dictionary.Add(entry.Key, entry.Value);
            foreach (System.Collections.DictionaryEntry entry in theme._images.Dictionary)
                _images.Dictionary.Add(entry.Key, entry.Value);
            foreach (System.Collections.DictionaryEntry entry in theme._properties.Dictionary)
                _properties.Dictionary.Add(entry.Key, entry.Value);
			if (theme._buttonSkin != null)
			{
				_buttonSkin = new Skin(theme._buttonSkin);
				_buttonSkin.Changed += new EventHandler(_buttonSkin_Changed);
			}

			if (newBase != Color.Empty)
				this.SetBaseColor(newBase, false);

			_formIconLocation = theme._formIconLocation;
		}

		public ImageBag Images
		{
			get { return _images; }
		}

		private object _formIcon;
		public Icon FormIcon
		{
			get
			{
				// The icon is resolved once and cached, and FormIconLocation and ReadFromXml reset
				// the cache. The as cast yields null if the resolved object is not an Icon.
				return (_formIcon ?? (_formIcon = this.ResolveFormIcon())) as Icon;
			}
		}

		private string _formIconLocation;
		public string FormIconLocation
		{
			get { return _formIconLocation; }
			set
			{
				// When the theme is read-only, the assignment is silently ignored, whereas
				// ButtonSkin throws.
				if (_formIconLocation == value || _isReadOnly) return;
				_formIconLocation = value;
				_formIcon = null;
				this.OnChanged(new ChangeEventArgs("FormIconLocation", this));
			}
		}

		private object ResolveFormIcon()
		{
			if (_formIconLocation != null)
			{
				string location = _formIconLocation;
				// A local copy is passed by ref, so any change GetResource makes to the location
				// leaves _formIconLocation as it was set.
				using (Stream stream = Toolbox.GetResource(ref location, null))
				{
					if (stream != null) return new Icon(stream);
				}
			}
			return ZaltaVex.Licensing.v5.Images.Shield_ico;
		}

		public ColorBag Colors
		{
			get { return _colors; }
		}

		private Skin _buttonSkin = null;
		public Skin ButtonSkin
		{
			get
			{
				return _buttonSkin;
			}
			set
			{
				if (_isReadOnly)
                    throw new InvalidOperationException(SR.GetString("E_ReadOnlyObject", "Theme")); 
				// Removing a newly built delegate works because delegates compare by target and
				// method, so the old skin stops forwarding to this theme.
				if (_buttonSkin != null)
					_buttonSkin.Changed -= new EventHandler(_buttonSkin_Changed);
				_buttonSkin = value;
				if (value != null)
					_buttonSkin.Changed += new EventHandler(_buttonSkin_Changed);
			}
		}
		private void _buttonSkin_Changed(object sender, EventArgs e)
		{
			this.OnChanged(new ChangeEventArgs("ButtonSkin", this));
		}

		public PropertyBag Properties
		{
			get { return _properties; }
		}

		private int _updateCount;

		public void BeginUpdate()
		{
			System.Threading.Interlocked.Increment(ref _updateCount);
		}

		public void EndUpdate()
		{
			int count = System.Threading.Interlocked.Decrement(ref _updateCount);
			if (count < 0)
				throw new InvalidOperationException(SR.GetString("E_UnbalancedUpdate"));
			if (count == 0)
				this.OnChanged(new ChangeEventArgs("Theme", this, "[ALL]", System.ComponentModel.CollectionChangeAction.Refresh));
		}

		public void SetBaseColor(Color color, bool overwriteExisting)
		{
			_colors.GeneratePalette(color, overwriteExisting);
		}

		private bool _isReadOnly;
		/// <summary>
		/// Locks each bag and the skin. Nothing in this class clears the flag again.
		/// </summary>
		public void MakeReadOnly()
		{
			_images.MakeReadOnly();
			_colors.MakeReadOnly();
			_properties.MakeReadOnly();
			if (_buttonSkin != null)
				_buttonSkin.MakeReadOnly();
			_isReadOnly = true;
		}

		public bool WriteToXml(XmlWriter writer, LicenseSaveType signing)
		{
			Check.NotNull(writer, "writer");
			// When there is nothing to write, no Theme element is emitted and the call still
			// reports success.
			if (!this.ShouldSerialize())
				return true;

			writer.WriteStartElement("Theme");
			if (_formIconLocation != null)
				writer.WriteAttributeString("formIconLocation", _formIconLocation);

			_colors.WriteToXml(writer, signing);
			_images.WriteToXml(writer, signing);
			_properties.WriteToXml(writer, signing);
			if (_buttonSkin != null)
				_buttonSkin.WriteToXml(writer, signing);
			writer.WriteEndElement();
			return true;
		}

		public bool ShouldSerialize()
		{
			if (_colors.ShouldSerialize() || _images.ShouldSerialize() || _properties.ShouldSerialize() || (_buttonSkin != null && _buttonSkin.ShouldSerialize(true)) || _formIconLocation != null)
				return true;
			return false;
		}

		public bool ReadFromXml(XmlReader reader)
		{
			if (_isReadOnly)
				throw new InvalidOperationException(SR.GetString("E_ReadOnlyObject", "Theme")); 
			// Existing content is cleared through the bags' dictionaries, so no Changed events
			// fire during the reset.
			if (_buttonSkin != null)
				_buttonSkin.Changed -= new EventHandler(_buttonSkin_Changed);
			_buttonSkin = null;
			_colors.Dictionary.Clear();
			_images.Dictionary.Clear();
			_properties.Dictionary.Clear();

			reader.MoveToContent();
			// The attribute is read before the name check. An element that is not Theme, or that
			// is empty, is consumed by one Read and no children are parsed.
			_formIconLocation = reader.GetAttribute("formIconLocation");
			_formIcon = null;
			if (reader.Name == "Theme" && !reader.IsEmptyElement)
			{
				reader.Read();
				// Each child element goes to its reader by name, and unknown ones are skipped. The
				// first non-element node, normally the closing Theme tag, is consumed and ends the
				// loop.
				while (!reader.EOF)
				{
					reader.MoveToContent();
					if (reader.IsStartElement())
					{
						switch (reader.Name)
						{
							case "Colors":
								// A failed section returns false at once, leaving the earlier
								// sections loaded and the palette not rebuilt.
								if (!_colors.ReadFromXml(reader))
									return false;
								break;
							case "Images":
								if (!_images.ReadFromXml(reader))
									return false;
								break;
							case "Properties":
								if (!_properties.ReadFromXml(reader))
									return false;
								break;
							case "Skin":
								_buttonSkin = new Skin();
								if (!_buttonSkin.ReadFromXml(reader))
									return false;
								// The handler is attached after loading, so this theme forwards no
								// skin change made during ReadFromXml.
								_buttonSkin.Changed += new EventHandler(_buttonSkin_Changed);
								break;
							default:
								reader.Skip();
								break;
						}
					}
					else
					{
						reader.Read();
						break;
					}
				}
			}
			else
				reader.Read();

			// The palette is regenerated with overwriteExisting false, from the loaded Base color
			// or from DefaultBaseColor when the bag gives Color.Empty.
			Color baseColor = _colors["Base"];
			if (baseColor == Color.Empty)
				_colors.GeneratePalette(DefaultBaseColor, false);
			else
				_colors.GeneratePalette(baseColor, false);

			return true;
		}
	}
}
