/*
 * Turns embedded byte arrays into System.Drawing images and one icon, each decoded only when first
 * asked for. Every public getter follows one pattern: if its cache field is null, it wraps the
 * matching byte array in a MemoryStream, decodes it, stores the result and returns it. Later reads
 * return that same stored object. The byte arrays and cache fields are static and shared by the
 * whole process, and nothing here clears a cache once it is filled. The icon getter differs only
 * in building an Icon straight from the stream instead of copying through a Bitmap.
 */
using System.ComponentModel;
using System.Drawing;
using System.IO;
using System.Net.Mail;
using System.Resources;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;
using System.Security.Cryptography;
using System.Security.Cryptography.X509Certificates;
using System.Web.Services.Protocols;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Xml.Schema;
using System.Web;
using System.Net.NetworkInformation;
using System.ComponentModel.Design;
using System.Security.AccessControl;
using System.Security.Permissions;

namespace ZaltaVex.Licensing.v5
{
	[global::System.ComponentModel.EditorBrowsableAttribute(global::System.ComponentModel.EditorBrowsableState.Never)]
	internal sealed partial class Images
	{
		
		/// <summary>
		/// The constructor is private and every member is static, so the class is never
		/// instantiated and is used only through its type name.
		/// </summary>
		private Images()
		{
		}
		
		/// <summary>
		/// Cache for BigError_png. Null means the image has not been decoded yet, and the getter
		/// fills it on the first read.
		/// </summary>
		private static global::System.Drawing.Image BigError_png_img = null;
		/// <summary>
		/// Raw encoded image data. Being static readonly, it can only be assigned by a field
		/// initializer or by a static constructor of this partial class. Unlike most of the arrays
		/// here it is internal, so other code in the assembly can read the bytes directly.
		/// </summary>
		internal static readonly byte[] BigError_png_;

		
		public static global::System.Drawing.Image BigError_png
		{
			get
			{
				// A null check is the only guard. If decoding throws, the field stays null and the
				// next read tries again from the bytes.
				if ((BigError_png_img == null))
				{
					// A null array makes the MemoryStream constructor throw ArgumentNullException.
					// Bytes that are not a readable image make FromStream throw ArgumentException.
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(BigError_png_))
					{
						// GDI+ keeps reading from the source stream for the lifetime of an image
						// loaded with FromStream, so this decoded image cannot be used on its own
						// once the using block ends.
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						// Copying into a new Bitmap of the same size gives pixels that no longer
						// depend on the stream, which lets the stream be disposed. A 32 by 32
						// source yields a 32 by 32 bitmap, with no scaling.
						BigError_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				// The same instance goes to every caller, so callers share it. None of them may
				// dispose or alter it, or every later read gets the disposed or changed image.
				return BigError_png_img;
			}
		}
		
		private static global::System.Drawing.Image BigError7_png_img = null;
		private static readonly byte[] BigError7_png_;
		/// <summary>
		/// Same lazy decode as BigError_png, reading BigError7_png_ and caching into
		/// BigError7_png_img.
		/// </summary>
		public static global::System.Drawing.Image BigError7_png
		{
			get
			{
				if ((BigError7_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(BigError7_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						BigError7_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return BigError7_png_img;
			}
		}

		private static global::System.Drawing.Image BigInfo_png_img = null;
		private static readonly byte[] BigInfo_png_;
		/// <summary>
		/// Each getter pairs one cache field with one byte array. When adding an image by copying a
		/// block, missing one of the three renamed names makes the getter read or cache another
		/// image's data.
		/// </summary>
		public static global::System.Drawing.Image BigInfo_png
		{
			get
			{
				if ((BigInfo_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(BigInfo_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						BigInfo_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return BigInfo_png_img;
			}
		}
		
		private static global::System.Drawing.Image BigKeys_png_img = null;
		private static readonly byte[] BigKeys_png_;
		/// <summary>
		/// As with the other PNG getters, the first read pays the decode cost and later reads only
		/// compare the field with null.
		/// </summary>
		public static global::System.Drawing.Image BigKeys_png
		{
			get
			{
				if ((BigKeys_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(BigKeys_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						BigKeys_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return BigKeys_png_img;
			}
		}

		private static global::System.Drawing.Image BigWarning_png_img = null;
		private static readonly byte[] BigWarning_png_;
		public static global::System.Drawing.Image BigWarning_png
		{
			get
			{
				if ((BigWarning_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(BigWarning_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						BigWarning_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return BigWarning_png_img;
			}
		}

		private static global::System.Drawing.Image Bullet_png_img = null;
		private static readonly byte[] Bullet_png_;
		public static global::System.Drawing.Image Bullet_png
		{
			get
			{
				if ((Bullet_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(Bullet_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						Bullet_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return Bullet_png_img;
			}
		}

		private static global::System.Drawing.Image Error_png_img = null;
		private static readonly byte[] Error_png_;
		public static global::System.Drawing.Image Error_png
		{
			get
			{
				if ((Error_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(Error_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						Error_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return Error_png_img;
			}
		}

		private static global::System.Drawing.Image Go_png_img = null;
		private static readonly byte[] Go_png_;
		/// <summary>
		/// Decodes Go_png_ once and keeps the Bitmap copy, not the stream-bound image, in
		/// Go_png_img.
		/// </summary>
		public static global::System.Drawing.Image Go_png
		{
			get
			{
				if ((Go_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(Go_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						Go_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return Go_png_img;
			}
		}

		private static global::System.Drawing.Image Help_png_img = null;
		private static readonly byte[] Help_png_;
		public static global::System.Drawing.Image Help_png
		{
			get
			{
				if ((Help_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(Help_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						Help_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return Help_png_img;
			}
		}

		private static global::System.Drawing.Image License_png_img = null;
		private static readonly byte[] License_png_;
		public static global::System.Drawing.Image License_png
		{
			get
			{
				if ((License_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(License_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						License_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return License_png_img;
			}
		}

		private static global::System.Drawing.Image Notice_png_img = null;
		private static readonly byte[] Notice_png_;
		public static global::System.Drawing.Image Notice_png
		{
			get
			{
				if ((Notice_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(Notice_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						Notice_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return Notice_png_img;
			}
		}
		
		private static global::System.Drawing.Image PanelBack_png_img = null;
		private static readonly byte[] PanelBack_png_;
		/// <summary>
		/// Decodes PanelBack_png_ once. The resulting Bitmap stays alive for the life of the
		/// process, since no code here resets the field.
		/// </summary>
		public static global::System.Drawing.Image PanelBack_png
		{
			get
			{
				if ((PanelBack_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(PanelBack_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						PanelBack_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return PanelBack_png_img;
			}
		}

		private static global::System.Drawing.Image ProtectedSmall_png_img = null;
		/// <summary>
		/// Internal like BigError_png_, so this byte array can be reached from elsewhere in the
		/// assembly as well as through ProtectedSmall_png.
		/// </summary>
		internal static readonly byte[] ProtectedSmall_png_;
		public static global::System.Drawing.Image ProtectedSmall_png
		{
			get
			{
				if ((ProtectedSmall_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(ProtectedSmall_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						ProtectedSmall_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return ProtectedSmall_png_img;
			}
		}

		private static global::System.Drawing.Image Required_png_img = null;
		private static readonly byte[] Required_png_;
		public static global::System.Drawing.Image Required_png
		{
			get
			{
				if ((Required_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(Required_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						Required_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return Required_png_img;
			}
		}

		private static global::System.Drawing.Icon Shield_ico_ico = null;
		private static readonly byte[] Shield_ico_;
		/// <summary>
		/// Returns an Icon rather than an Image, and is cached in its own Icon-typed field.
		/// </summary>
		public static global::System.Drawing.Icon Shield_ico
		{
			get
			{
				if ((Shield_ico_ico == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(Shield_ico_))
					{
						// The Icon is built straight from the stream, without the Bitmap copy the
						// PNG getters make. The stream is disposed as soon as the constructor
						// returns.
						Shield_ico_ico = new global::System.Drawing.Icon(resourceStream);
					}
				}
				return Shield_ico_ico;
			}
		}

		private static global::System.Drawing.Image Warning_png_img = null;
		private static readonly byte[] Warning_png_;
		public static global::System.Drawing.Image Warning_png
		{
			get
			{
				if ((Warning_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(Warning_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						Warning_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return Warning_png_img;
			}
		}

		private static global::System.Drawing.Image WebLink_png_img = null;
		private static readonly byte[] WebLink_png_;
		/// <summary>
		/// Last getter in the class. It follows the same check, decode, copy and cache steps as
		/// BigError_png.
		/// </summary>
		public static global::System.Drawing.Image WebLink_png
		{
			get
			{
				if ((WebLink_png_img == null))
				{
					using (global::System.IO.MemoryStream resourceStream = new global::System.IO.MemoryStream(WebLink_png_))
					{
						System.Drawing.Image raw = System.Drawing.Image.FromStream(resourceStream);
						WebLink_png_img = new System.Drawing.Bitmap(raw, raw.Size);
					}
				}
				return WebLink_png_img;
			}
		}

		
	}
}
