using System;
using System.Collections;
using System.ComponentModel;
using System.Drawing;
using System.Threading;
using System.Xml;
using App.Imaging;

namespace ZaltaVex.Licensing.v5
{
	// Bag stands again in ZaltaVex/Licensing/v5/Bag.cs, the copy that is built.
#if false
	/// <summary>
	/// Keyed store for one section of a theme; keys are case-insensitive, so "base" and "Base" are
	/// the same entry.
	/// </summary>
	[Serializable]
	internal abstract class Bag : IFreezable, IThemeSerializable
	{
		#region Events
		public event ChangeEventHandler Changed;

		private void OnChange( ChangeEventArgs e )
		{
			// While updates are suspended, changes are dropped; ResumeUpdates raises a single
			// Refresh in their place.
			if(_suspendUpdates > 0)
				return;

			if( this.Changed != null )
				this.Changed(this, e);
		}
		#endregion

		#region Fields
		private readonly System.Collections.Hashtable _items = new System.Collections.Hashtable(new CaseInsensitiveHashCodeProvider(), new CaseInsensitiveComparer());
		private bool _isReadOnly = false;
		private readonly string _name;
		private int _suspendUpdates;
		#endregion

		#region Constructors
		protected Bag(string name)
		{
			_name = name;
		}
		#endregion

		#region Properties
		public IDictionary Dictionary
		{
			get { return _items; }
		}
		#endregion

		#region Methods
		/// <summary>
		/// Returns the first non-null value among name and then the fallbacks in order, or null if
		/// none is set.
		/// </summary>
		protected virtual object GetValue(string name, params string[] keys)
		{
			object val = _items[name];
			if(val != null)
				return val;

			if(keys != null)
				foreach(string fallback in keys)
				{
					val = _items[fallback];
					if(val != null)
						return val;
				}
			return val;
		}
		/// <summary>
		/// A null value removes the key; either way the change is reported with the Add action.
		/// </summary>
		protected void SetValue(string name, object bitmap)
		{
			this.EnsureWritable();
			if(bitmap == null)
				_items.Remove(name);
			else
				_items[name] = bitmap;
			OnChange(new ChangeEventArgs(null, this, name, CollectionChangeAction.Add));
		}
		/// <summary>
		/// Raises no change event.
		/// </summary>
		public void Clear()
		{
			this.EnsureWritable();
			_items.Clear();
		}
		protected void EnsureWritable()
		{
			if(_isReadOnly)
				throw new System.InvalidOperationException(ResourceStrings.GetString("E_ReadOnlyObject", _name + " Bag"));
		}
		#endregion

		#region IFreezable Members
		public void Freeze()
		{
			_isReadOnly = true;
		}
		#endregion

		#region IThemeSerializable Members
		bool IThemeSerializable.WriteXml(XmlWriter xmlWriter, SerializationMode filter)
		{
			return this.WriteXmlContent(xmlWriter, filter);
		}
		bool IThemeSerializable.ReadXml(XmlReader xmlReader)
		{
			return this.ReadXmlContent(xmlReader);
		}
		#endregion

		#region Serialization Helpers
		internal virtual bool HasItems()
		{
			return (this.Dictionary.Count > 0);
		}
		#endregion

		#region Change Helpers
		public void SuspendUpdates()
		{
			Interlocked.Increment(ref _suspendUpdates);
		}
		public void ResumeUpdates()
		{
			// Must match SuspendUpdates; the count returning to zero raises one Refresh named
			// "[ALL]".
			int count = Interlocked.Decrement(ref _suspendUpdates);
			if(count < 0)
				throw new System.InvalidOperationException(ResourceStrings.GetString("E_UnbalancedUpdate"));
			if(count == 0)
				OnChange(new ChangeEventArgs(null, this, "[ALL]", CollectionChangeAction.Refresh));
		}
		#endregion

		#region IThemeSerializable Abstract Members
		internal abstract bool WriteXmlContent(XmlWriter xmlWriter, SerializationMode filter);
		internal abstract bool ReadXmlContent(XmlReader xmlReader);
		#endregion
	}
#endif
	[Serializable]
	internal sealed class ColorBag : Bag
	{
		public ColorBag() : base("Color")
		{
		}
		/// <summary>
		/// A missing colour reads as Color.Empty, and assigning Color.Empty removes the entry.
		/// </summary>
		public Color this[string name]
		{
			get
			{
				object val = this.GetValue(name);
				if(val == null)
					return Color.Empty;
				return (Color)val;
			}
			set
			{
				if(string.Compare(name, "Base", true) == 0)
				{
					// Setting Base re-derives the palette first, so entries still equal to the old
					// derived values follow the new base.
					GeneratePalette(value, false);
					this.SetValue(name, value);
				}
				else if(value == Color.Empty)
					this.SetValue(name, null);
				else
					this.SetValue(name, value);
			}
		}
		public Color this[string match, params string[] fallbacks]
		{
			get
			{
				object val = this.GetValue(match, fallbacks);
				if(val == null)
					return Color.Empty;
				return (Color)val;
			}
		}

		#region IThemeSerializable Members
		internal override bool WriteToXml(XmlWriter xmlWriter, LicenseSaveType filter)
		{
			if(!this.ShouldSerialize())
				return true;

			//Useful: Creating a new temp colorbag forces the "base" calculations, and lets us see
			//which properties need to be written at all.
			ColorBag temp = new ColorBag();
			temp.GeneratePalette(this["Base"], true);

			xmlWriter.WriteStartElement("Colors");
			// The base is written only when it differs from the default, since reading falls back
			// to the default.
			if(this["Base"] != SuperFormTheme.DefaultBaseColor)
				xmlWriter.WriteAttributeString("base", ImageTools.ToHexString(this["Base"]));
			foreach(DictionaryEntry item in this.Dictionary)
			{
				Color c = (Color)item.Value;
				string key = item.Key as string;
				// Entries equal to the palette derived from the current base are skipped,
				// including Base itself, so only overrides are written; for example, a BaseLight
				// equal to BrightenColor(base, 32) is omitted.
				if(temp[key] == c)
					continue;
				xmlWriter.WriteAttributeString(key, ImageTools.ToHexString(c));
			}
			xmlWriter.WriteEndElement();
			return true;
		}
		#endregion

		/// <summary>
		/// Fills in the default base when missing, then is true only if the base or some entry
		/// differs from the derived default palette.
		/// </summary>
		internal override bool ShouldSerialize()
		{
			if(this["Base"] == Color.Empty)
				this["Base"] = SuperFormTheme.DefaultBaseColor;
			if(this["Base"] != SuperFormTheme.DefaultBaseColor)
				return true;

			ColorBag temp = new ColorBag();
			temp.GeneratePalette(this["Base"], true);
			foreach(DictionaryEntry item in this.Dictionary)
			{
				Color c = (Color)item.Value;
				string key = item.Key as string;
				if(temp[key] == c)
					continue;
				return true;
			}
			return false;
		}
		internal override bool ReadFromXml(XmlReader xmlReader)
		{
			Check.NotNull(xmlReader, "reader");
			AssertNotReadOnly();
			this.Dictionary.Clear();

			if(xmlReader.Name != "Colors")
				return false;
					
			if(xmlReader.MoveToFirstAttribute())
				do
				{
					// Every attribute becomes an entry, including "base", which lands on Base
					// because keys ignore case.
					this.Dictionary[xmlReader.Name] = ImageTools.ParseColor(xmlReader.Value);
				}
				while(xmlReader.MoveToNextAttribute());
			xmlReader.Read();
			return true;
		}

		#region Helpers
		/// <summary>
		/// With force, every derived entry is overwritten from color. Without it, entries still
		/// equal to the palette of the old base are first cleared under one suspended update, so
		/// they are re-derived below while customised entries survive.
		/// </summary>
		public void GeneratePalette(Color color, bool force)
		{
			if(!force)
			{
				ColorBag temp = new ColorBag();
				temp.GeneratePalette(this["Base"], true);
				this.BeginUpdate();
				foreach(DictionaryEntry item in temp.Dictionary)
				{
					if(string.Compare(item.Key as string, "Base", true) == 0)
						continue;
					if(this[item.Key as string] == temp[item.Key as string])
						this[item.Key as string] = Color.Empty;
				}
				this.EndUpdate();
			}
			this.SetValue("Base", color);

			//Base Lights
			if(force || this["BaseLight"] == Color.Empty)
				this["BaseLight"] = ImageTools.BrightenColor(color, 32);
			if(force || this["BaseLightLight"] == Color.Empty)
				this["BaseLightLight"] = ImageTools.BrightenColor(color, 64);

			//Base Highs
			if(force || this["BaseHigh"] == Color.Empty)
				this["BaseHigh"] = ImageTools.LightenColor(color, 32);
			if(force || this["BaseHighHigh"] == Color.Empty)
				this["BaseHighHigh"] = ImageTools.LightenColor(color, 64);
			if(force || this["BaseHighHighHigh"] == Color.Empty)
				this["BaseHighHighHigh"] = ImageTools.LightenColor(color, 160);

			//Base Darks
			if(force || this["BaseDark"] == Color.Empty)
				this["BaseDark"] = System.Windows.Forms.ControlPaint.Dark(color, 0.05f);
			if(force || this["BaseDarkDark"] == Color.Empty)
				this["BaseDarkDark"] = System.Windows.Forms.ControlPaint.Dark(color, 0.30f);

			//Highlighted Base
			if(force || this["BaseHighlight"] == Color.Empty)
				this["BaseHighlight"] = ImageTools.BrightenColor(color, 192);
			
			//The Rest
			if(force || this["Text"] == Color.Empty)
				this["Text"] = Color.White;
			if(force || this["GlassPanelText"] == Color.Empty)
				this["GlassPanelText"] = Color.Black;
			if(force || this["GlassPanelHighlightText"] == Color.Empty)
				this["GlassPanelHighlightText"] = color;
			if(force || this["FooterText"] == Color.Empty)
				this["FooterText"] = Color.Black;
			if(force || this["Footer"] == Color.Empty)
				this["Footer"] = Color.FromArgb(254, 254, 254);
			if(force || this["FooterFade"] == Color.Empty)
				this["FooterFade"] = Color.FromArgb(240, 240, 240);
			if(force || this["WebPanel"] == Color.Empty)
				this["WebPanel"] = Color.FromArgb(240, 240, 240);
			if(force || this["WebSide"] == Color.Empty)
				this["WebSide"] = color;
			if(force || this["WebText"] == Color.Empty)
				this["WebText"] = Color.Black;
			// Depends on Text being resolved above, so the order of these steps matters.
			if(force || this["WebSideText"] == Color.Empty)
				this["WebSideText"] = this["Text"];
			// PanelFade is derived only when a Panel colour has been set; Panel itself has no
			// default.
			if(this["Panel"] != Color.Empty) {
				if(force || this["PanelFade"] == Color.Empty)
					this["PanelFade"] = ImageTools.BrightenColor(this["Panel"], 32);
			}
		}
		#endregion
	}
}
