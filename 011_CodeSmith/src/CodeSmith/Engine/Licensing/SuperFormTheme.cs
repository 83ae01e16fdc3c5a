/*
 * Gathers a theme's colours, images, properties, button skin and form icon location, and re-raises
 * changes from each as one Changed event. Each bag's event gets its section name and has the bag
 * pushed onto its bubble stack before the theme raises it, while BeginUpdate and EndUpdate hold
 * back theme events until the outermost EndUpdate raises one Refresh. ReadXml finishes by
 * regenerating the colour palette so derived colours absent from the XML return.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Threading;
using System.Xml;
using App.Imaging;

namespace CodeSmith.Engine.Licensing
{
	[Serializable]
	internal sealed class SuperFormTheme : IFreezable, IThemeSerializable
	{
		/// <summary>
		/// Base colour used when a theme has none; ColorBag writes no base attribute when the base
		/// equals it.
		/// </summary>
		public static readonly Color DefaultBaseColor = ColorTranslator.FromHtml("#376AA2");

		public event ChangeEventHandler Changed;

		private void OnChange( ChangeEventArgs e )
		{
			// CompareExchange with 0 and 0 only reads the count atomically; any count above zero
			// suppresses the event.
			if( this.Changed != null && System.Threading.Interlocked.CompareExchange(ref _updateCount, 0, 0) == 0 )
				this.Changed(this, e);
		}

		#region Fields
		private readonly ImageBag _images = new ImageBag();
		private readonly ColorBag _colors = new ColorBag();
		private readonly PropertyBag _properties = new PropertyBag();
		private object _formIcon = null;
		private string _formIconLocation = null;
		private Skin _buttonSkin = null;
		private int _updateCount = 0;
		private bool _isReadOnly = false;
		#endregion

		#region Constructors
		public SuperFormTheme()
		{
			_images.Changed += new ChangeEventHandler(images_Changed);
			_colors.Changed += new ChangeEventHandler(colors_Changed);
			_properties.Changed += new ChangeEventHandler(properties_Changed);
		}

		private void properties_Changed(object sender, ChangeEventArgs e)
		{
			e.BubbleStack.Push(sender);
			e.Name = "Properties";
			this.OnChange(e);
		}

		private void colors_Changed(object sender, ChangeEventArgs e)
		{
			e.BubbleStack.Push(sender);
			e.Name = "Colors";
			this.OnChange(e);
		}

		private void images_Changed(object sender, ChangeEventArgs e)
		{
			e.BubbleStack.Push(sender);
			e.Name = "Images";
			this.OnChange(e);
		}

		public SuperFormTheme(Color baseColor) : this()
		{
			this.ApplyBaseColor(baseColor, true);
		}

		/// <summary>
		/// Entries are added as the same object references, so images are shared with the source
		/// theme; a non-empty newBase regenerates the palette without force, keeping colours the
		/// source had customised.
		/// </summary>
		public SuperFormTheme(SuperFormTheme theme, Color newBase) : this()
		{
			//Clone from the given theme
			foreach( DictionaryEntry item in theme._colors.Dictionary )
				_colors.Dictionary.Add(item.Key, item.Value);
			foreach( DictionaryEntry item in theme._images.Dictionary )
				_images.Dictionary.Add(item.Key, item.Value);
			foreach( DictionaryEntry item in theme._properties.Dictionary )
				_properties.Dictionary.Add(item.Key, item.Value);
			if( theme._buttonSkin != null )
				_buttonSkin = new Skin(theme._buttonSkin);

			//Update our base color to the new color.
			if( newBase != Color.Empty )
				this.ApplyBaseColor(newBase, false);

			// Only the location is copied; the icon itself is loaded on first FormIcon access.
			_formIconLocation = theme._formIconLocation;
		}
		#endregion

		#region Properties
		public ImageBag Images
		{
			get { return _images; }
		}
		public System.Drawing.Icon FormIcon
		{
			get
			{
				// The result, including the fallback shield icon, is kept until FormIconLocation
				// changes.
				if(_formIcon == null)
					_formIcon = GetFormIcon();
				return _formIcon as System.Drawing.Icon;
			}
		}
		public string FormIconLocation
		{
			get { return _formIconLocation; }
			set
			{
				// A frozen theme ignores the assignment without throwing, and clearing _formIcon
				// makes the next FormIcon read reload.
				if( (_formIconLocation != value) && !_isReadOnly )
				{
					_formIconLocation = value;
					_formIcon = null;
					this.OnChange(new ChangeEventArgs("FormIconLocation", this));
				}
			}
		}
		private object GetFormIcon()
		{
			if(_formIconLocation != null)
			{
				string location = _formIconLocation;

				// The resolver gets a local copy of the location by ref, so any change it makes
				// never reaches the field; a null stream falls through to the shield icon.
				using(System.IO.Stream stream = Toolbox.ResolveAssetStream(ref location, null))
					if(stream != null)
						return new System.Drawing.Icon(stream);
			}

			return ImageResources.Shield_ico;
		}
		public ColorBag Colors
		{
			get { return _colors; }
		}
		public Skin ButtonSkin
		{
			get { return _buttonSkin; }
			set
			{
				if(_isReadOnly)
					throw new System.InvalidOperationException(ResourceStrings.GetString("E_ReadOnlyObject", "Theme"));
				// The old skin is unhooked first so it stops raising theme events; assigning a
				// skin raises no change itself.
				if(_buttonSkin != null)
					_buttonSkin.Changed -= new EventHandler(ButtonSkinChanged);
				_buttonSkin = value;
				if(value != null)
					_buttonSkin.Changed += new EventHandler(ButtonSkinChanged);
			}
		}
		private void ButtonSkinChanged(object sender, System.EventArgs e)
		{
			this.OnChange(new ChangeEventArgs("ButtonSkin", this));
		}
		public PropertyBag Properties
		{
			get { return _properties; }
		}
		#endregion

		#region Methods
		public void BeginUpdate()
		{
			Interlocked.Increment(ref _updateCount);
		}
		public void EndUpdate()
		{
			// Calls nest: Begin, Begin, End leaves the count at 1 and raises nothing, the final
			// End reaches 0 and raises one Refresh named [ALL]; an End without a Begin drops below
			// zero and throws.
			int count = Interlocked.Decrement(ref _updateCount);
			if(count < 0)
				throw new System.InvalidOperationException(ResourceStrings.GetString("E_UnbalancedUpdate"));
			if(count == 0)
				OnChange(new ChangeEventArgs("Theme", this, "[ALL]", System.ComponentModel.CollectionChangeAction.Refresh));
		}
		public void ApplyBaseColor(Color color, bool force)
		{
			_colors.GeneratePalette(color, force);
		}
		#endregion

		#region IFreezable Members
		public void Freeze()
		{
			_images.Freeze();
			_colors.Freeze();
			_properties.Freeze();
			if(_buttonSkin != null)
				_buttonSkin.MakeReadOnly();
			_isReadOnly = true;
		}
		#endregion

		#region IThemeSerializable Members
		public bool WriteXml( XmlWriter xmlWriter, SerializationMode filter )
		{
			ArgumentGuard.NotNull(xmlWriter, "writer");

			// With nothing to save, no Theme element is written and the call still reports
			// success.
			if(!this.HasContent())
				return true;
			
			xmlWriter.WriteStartElement("Theme");
			if(_formIconLocation != null)
				xmlWriter.WriteAttributeString("formIconLocation", _formIconLocation);
			_colors.WriteXmlContent(xmlWriter, filter);
			_images.WriteXmlContent(xmlWriter, filter);
			_properties.WriteXmlContent(xmlWriter, filter);

			if(_buttonSkin != null)
				_buttonSkin.WriteXml(xmlWriter, filter);

			xmlWriter.WriteEndElement();
			
			return true;
		}
		public bool HasContent()
		{
			if(_colors.HasItems()
				|| _images.HasItems()
				|| _properties.HasItems()
				|| (_buttonSkin != null && _buttonSkin.HasCustomValues(true))
				|| _formIconLocation != null)
				return true;
			return false;
		}
		public bool ReadXml( XmlReader xmlReader )
		{
			if(_isReadOnly)
				throw new System.InvalidOperationException(ResourceStrings.GetString("E_ReadOnlyObject", "Theme"));

			// The skin is unhooked and all three bags cleared before reading, so their old entries
			// do not mix with the loaded ones.
			if(_buttonSkin != null)
				_buttonSkin.Changed -= new EventHandler(ButtonSkinChanged);
			_buttonSkin = null;
			_colors.Dictionary.Clear();
			_images.Dictionary.Clear();
			_properties.Dictionary.Clear();
			if(_buttonSkin != null)
			{
				_buttonSkin.Changed -= new EventHandler(ButtonSkinChanged);
				_buttonSkin = null;
			}

			xmlReader.MoveToContent();
			_formIconLocation = xmlReader.GetAttribute("formIconLocation");
			if(xmlReader.Name == "Theme" && !xmlReader.IsEmptyElement)
			{
				xmlReader.Read();
				//read any child elements
				while( !xmlReader.EOF )
				{
					xmlReader.MoveToContent();
					if(!xmlReader.IsStartElement())
					{
						xmlReader.Read();
						break;
					}

					switch(xmlReader.Name)
					{
						case "Colors":
						{
							if(!_colors.ReadXmlContent(xmlReader))
								return false;
							break;
						}
						case "Images":
						{
							if(!_images.ReadXmlContent(xmlReader))
								return false;
							break;
						}
						case "Properties":
						{
							if(!_properties.ReadXmlContent(xmlReader))
								return false;
							break;
						}
						case "Skin":
						{
							_buttonSkin = new Skin();
							if(!_buttonSkin.ReadXml(xmlReader))
								return false;
							// Hooked only after a successful read; a failed read returns false
							// with the new skin unhooked and the bags partly filled.
							_buttonSkin.Changed += new EventHandler(ButtonSkinChanged);
							break;
						}
						default:
						{
							xmlReader.Skip();
							break;
						}
					}
				}
			}
			else
				xmlReader.Read();
			
			// ColorBag writes only colours that differ from the palette derived from the base, so
			// regenerating without force fills the omitted derived colours back in while keeping
			// loaded overrides; with no base, the default base is used.
			Color baseColor = _colors["Base"];
			if(baseColor == Color.Empty)
				_colors.GeneratePalette(DefaultBaseColor, false);
			else
				_colors.GeneratePalette(baseColor, false);

			return true;
		}
		#endregion
	 }
}
