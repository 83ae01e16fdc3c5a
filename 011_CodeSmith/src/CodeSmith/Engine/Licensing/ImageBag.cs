/*
 * Stores theme images by name, each entry holding either a Bitmap or a location string that is
 * resolved only when read. Lookups go through GetRealImage, which resolves locations and caches
 * the results in _externalImages. WriteToXml and ReadFromXml use an Images element whose Image
 * children carry either a url attribute or base64 PNG data in CDATA, so locations survive a read
 * and write as locations.
 */
using System;
using System.Collections;
using System.Drawing;
using System.Xml;
using App.Imaging;

namespace ZaltaVex.Licensing.v5
{
	[Serializable]
	internal sealed class ImageBag : Bag
	{
		#region Fields
		/// <summary>
		/// Maps a location string to its resolved image, or to a plain object marking a location
		/// that resolved to nothing, so failed lookups are not retried.
		/// </summary>
		private readonly System.Collections.Hashtable _externalImages = new System.Collections.Hashtable();
		#endregion

		#region Constructors
		public ImageBag() : base("Image")
		{
		}
		#endregion

		#region Properties
		public Bitmap this[string name]
		{
			get
			{
				return this.GetValue(name) as Bitmap;
			}
			set
			{
				// Looked up before SetValue replaces the entry; if the name held a location, its
				// cached image is dropped so a later use of that location resolves afresh.
				string assetLocation = GetImageUrl(name);
				if(assetLocation != null)
					_externalImages.Remove(assetLocation);
				this.SetValue(name, value);
			}
		}
		public Bitmap this[string match, params string[] fallbacks]
		{
			get
			{
				return this.GetValue(match, fallbacks) as Bitmap;
			}
		}
		#endregion

		#region IThemeSerializable Members
		internal override bool WriteToXml(XmlWriter xmlWriter, LicenseSaveType filter)
		{
			Check.NotNull(xmlWriter, "writer");
			if(!this.ShouldSerialize())
				return true;
			
			xmlWriter.WriteStartElement("Images");
			foreach(DictionaryEntry item in this.Dictionary)
			{
				Image img = item.Value as Image;
				string assetLocation = item.Value as string;
				string key = item.Key as string;
				// Entries that are neither an Image nor a location string are left out of the XML.
				if(img == null && assetLocation == null)
					continue;
				xmlWriter.WriteStartElement("Image");
				xmlWriter.WriteAttributeString("name", key);
				if(assetLocation != null)
					xmlWriter.WriteAttributeString("url", assetLocation);
				else
				{
					// The width times height capacity is only a starting size; for example a 16 by
					// 16 image starts at 256 bytes and the stream grows as the PNG needs.
					using(System.IO.MemoryStream stream = new System.IO.MemoryStream(img.Width * img.Height))
					{
						img.Save(stream, System.Drawing.Imaging.ImageFormat.Png);
						stream.Flush();
						string data = System.Convert.ToBase64String(stream.ToArray());
						xmlWriter.WriteCData(data);
					}
				}
				xmlWriter.WriteEndElement();
			}
			xmlWriter.WriteEndElement();
			return true;
		}
		internal override bool ReadFromXml(XmlReader xmlReader)
		{
			Check.NotNull(xmlReader, "reader");
			AssertNotReadOnly();
			this.Dictionary.Clear();

			if(xmlReader.Name != "Images")
				return false;
					
			if(xmlReader.IsEmptyElement)
			{
				xmlReader.Read();
				return true;
			}
			xmlReader.Read();
			while(!xmlReader.EOF)
			{
				xmlReader.MoveToContent();
				if(!xmlReader.IsStartElement())
				{
					xmlReader.Read();
					break;
				}

				switch(xmlReader.Name)
				{
					case "Image":
					{
						string imageName = xmlReader.GetAttribute("name");
						if(imageName == null)
							return false;
						imageName = imageName.Trim();

						string assetLocation = xmlReader.GetAttribute("url");
						if(assetLocation != null)
						{
							// The location is kept as a string and resolved only on first lookup;
							// Add, unlike assignment, rejects a name already present.
							this.Dictionary.Add(imageName, assetLocation);
							xmlReader.Read();
						}
						else
						{
							if(xmlReader.IsEmptyElement)
								return false;
							xmlReader.Read();
							byte[] buffer = System.Convert.FromBase64String(xmlReader.ReadString());
							//We read the base64 string as cdata.
							//So we need to get past the EndElement
							xmlReader.Read();
							// The stream must stay open for the lifetime of the image.
							System.IO.MemoryStream stream = new System.IO.MemoryStream(buffer);
							Image img = System.Drawing.Image.FromStream(stream);
							this.Dictionary.Add(imageName, img);
						}
						break;
					}
					default:
					{
						xmlReader.Skip();
						break;
					}
				}
			}
			return true;
		}
		#endregion

		#region Helpers
		public void SetImageUrl(string name, string assetLocation)
		{
			SetValue(name, assetLocation);
		}
		/// <summary>
		/// Each candidate goes through GetRealImage, so a name whose location cannot be resolved
		/// counts as missing and the next fallback is tried; for example this["Logo", "Default"]
		/// returns Default when Logo's location resolves to nothing.
		/// </summary>
		protected override object GetValue(string name, params string[] keys)
		{
			object val = GetRealImage(Dictionary[name]);
			if(val != null)
				return val;

			if(keys != null && keys.Length > 0)
				foreach(string fallback in keys)
				{
					val = GetRealImage(Dictionary[fallback]);
					if(val != null)
						return val;
				}
			return null;
		}
		private object GetRealImage(object val)
		{
			string assetLocation = val as string;
			if(assetLocation != null)
			{
				val = _externalImages[assetLocation];
				if(val == null)
				{
					val = Toolbox.ResolveAsset(assetLocation, null);
					//Cache all external locations except licensed resources.
					if(!assetLocation.StartsWith("licres://"))
					{
						if(val == null)
							_externalImages[assetLocation] = new object();
						else
							_externalImages[assetLocation] = val;
					}
				}
			}
			return val as Bitmap;
		}
		/// <summary>
		/// Returns the stored location for the first key present; a present key holding a Bitmap
		/// yields null rather than moving on to the fallbacks.
		/// </summary>
		public string GetImageUrl(string name, params string[] keys)
		{
			object val = Dictionary[name];
			if(val != null)
				return val as string;

			if(keys != null)
				foreach(string fallback in keys)
				{
					val = Dictionary[fallback];
					if(val != null)
						return val as string;
				}
			return null;
		}
		#endregion
	}
}
