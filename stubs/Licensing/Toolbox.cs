// Stand-in for the licensing library's helpers that neither copy of the library in this code base
// holds (Toolbox, SharedToolbox, Check, AssemblyHelper, OSRecord, MachineProfile, the profile
// entry types, the Generics and Security names, the blank art of Images). Working replacements of
// the members the present files use.
global using SR = CodeSmith.Engine.SR;

using System;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.Globalization;
using System.IO;
using System.Reflection;
using System.Runtime.InteropServices;
using System.Security.Cryptography;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;
using ZaltaVex.Licensing.v5;

namespace ZaltaVex.Licensing.v5
{
	internal static class Check
	{
		public static void NotNull(object value, string name)
		{
			if (value == null)
				throw new ArgumentNullException(name);
		}
	}

	internal static class Toolbox
	{
		private const string SortableDate = "yyyy-MM-ddTHH:mm:ss";

		/// <summary>
		/// Drawing effects are left out under a remote session (Windows names its session RDP-...),
		/// and by this stand-in altogether. Read without System.Windows.Forms, which .NET's MSBuild lacks.
		/// </summary>
		public static bool IsTerminalServices
		{
			get { return (Environment.GetEnvironmentVariable("SESSIONNAME") ?? "").StartsWith("RDP-", StringComparison.OrdinalIgnoreCase); }
		}

		public static bool IsWebRequest
		{
			get { return HttpContext.Current != null; }
		}

		/// <summary>Whether the form may use its animated effects; the stand-in draws none.</summary>
		public static bool CheckScriptingKey()
		{
			return false;
		}

		public static int FastParseInt32(string value)
		{
			return int.Parse(value, NumberStyles.Integer, CultureInfo.InvariantCulture);
		}

		public static DateTime FastParseSortableDate(string value)
		{
			return DateTime.ParseExact(value, SortableDate, CultureInfo.InvariantCulture, DateTimeStyles.AdjustToUniversal | DateTimeStyles.AssumeUniversal);
		}

		public static string FormatSortableDate(DateTime value)
		{
			return value.ToString(SortableDate, CultureInfo.InvariantCulture);
		}

		public static string XmlEncode(string value)
		{
			return Uri.EscapeDataString(value);
		}

		public static string XmlDecode(string value)
		{
			return Uri.UnescapeDataString(value);
		}

		/// <summary>A relative address is taken from the product's support website.</summary>
		public static Uri ResolveUrl(string url, SecureLicenseContext context)
		{
			Uri result;
			if (Uri.TryCreate(url, UriKind.Absolute, out result))
				return result;
			string website = context == null ? null : context.SupportInfo.Website;
			return website == null ? new Uri(url, UriKind.Relative) : new Uri(new Uri(website), url);
		}

		/// <summary>
		/// Opens a resource: a file, or a manifest resource ("assembly,name" or a name in the
		/// licensed assembly or this one). Null when there is none.
		/// </summary>
		public static Stream GetResource(ref string location, SecureLicenseContext context)
		{
			if (location == null)
				return null;
			Uri uri;
			string path = Uri.TryCreate(location, UriKind.Absolute, out uri) && uri.IsFile ? uri.LocalPath : location;
			if (File.Exists(path))
				return File.OpenRead(path);

			string[] parts = location.Split(new[] { ',' }, 2);
			Assembly assembly = parts.Length == 2 ? Assembly.Load(parts[0].Trim()) : context != null && context.LicensedType != null ? context.LicensedType.Assembly : typeof(Toolbox).Assembly;
			return assembly.GetManifestResourceStream(parts[parts.Length - 1].Trim()) ?? typeof(Toolbox).Assembly.GetManifestResourceStream(location);
		}

		public static Image GetImage(string location, SecureLicenseContext context)
		{
			using (Stream stream = GetResource(ref location, context))
				return stream == null ? null : new Bitmap(Image.FromStream(stream));
		}

		public static object ResolveAsset(string location, SecureLicenseContext context)
		{
			return GetImage(location, context);
		}

		public static Image GetImageFromUrl(string url, SecureLicenseContext context)
		{
			return GetImage(url, context);
		}

		public static Bitmap GetControlAsBitmap(Control control)
		{
			if (control.Width <= 0 || control.Height <= 0)
				return null;
			Bitmap bitmap = new Bitmap(control.Width, control.Height, PixelFormat.Format32bppArgb);
			control.DrawToBitmap(bitmap, new Rectangle(Point.Empty, control.Size));
			return bitmap;
		}

		/// <summary>Raises the thread's priority until the result is disposed.</summary>
		public static IDisposable ThreadBoost(ThreadPriority priority)
		{
			return new PriorityScope(priority);
		}

		private sealed class PriorityScope : IDisposable
		{
			private readonly ThreadPriority _previous = Thread.CurrentThread.Priority;

			public PriorityScope(ThreadPriority priority)
			{
				Thread.CurrentThread.Priority = priority;
			}

			public void Dispose()
			{
				Thread.CurrentThread.Priority = _previous;
			}
		}

		/// <summary>What support needs to know about a failed validation.</summary>
		public static string MakeDiagnosticReportString(string message, ValidationRecordCollection records, SecureLicenseContext context)
		{
			StringBuilder text = new StringBuilder();
			if (!string.IsNullOrEmpty(message))
				text.AppendLine(message);
			if (context != null)
			{
				text.AppendLine(string.Format("{0} {1}", context.SupportInfo.Product, context.SupportInfo.ProductVersion));
				text.AppendLine("Licensed type: " + (context.LicensedType == null ? null : context.LicensedType.AssemblyQualifiedName));
				text.AppendLine("Search paths: " + string.Join(Path.PathSeparator.ToString(), context.RequestInfo.SearchPaths));
			}
			text.AppendLine("OS: " + Environment.OSVersion + ", CLR " + Environment.Version);
			text.Append(records ?? (context == null ? null : context.ValidationRecords));
			return text.ToString();
		}
	}

	internal static class SharedToolbox
	{
		public static void OpenUrl(string url, bool newWindow)
		{
			try
			{
				Process.Start(url);
			}
			catch (Exception ex)
			{
				MessageBoxEx.ShowException(ex);
			}
		}

		public static void SetClipboard(string format, string text)
		{
			if (text == null)
				Clipboard.Clear();
			else
				Clipboard.SetData(format, text);
		}

		public static object GetClipboard(string format)
		{
			return Clipboard.GetData(format);
		}
	}

	/// <summary>
	/// The Win32 calls of the controls. Where the system has no gdi32/user32 (Mono on Linux) a
	/// call does nothing and returns its neutral value, and the control keeps its managed drawing.
	/// </summary>
	internal static class SafeNativeMethods
	{
		private const int WM_SETCURSOR = 0x20, IDC_HAND = 32649;

		private static T Call<T>(Func<T> call, T neutral)
		{
			try
			{
				return call();
			}
			catch (DllNotFoundException)
			{
			}
			catch (EntryPointNotFoundException)
			{
			}
			return neutral;
		}

		/// <summary>Shows the system's hand cursor over a link; true when the message was handled.</summary>
		public static bool PreFilterMessage(ref Message m)
		{
			return m.Msg == WM_SETCURSOR && Call(() => SetCursor(LoadCursor(IntPtr.Zero, IDC_HAND)) != IntPtr.Zero, false);
		}

		public static bool DeleteObject(IntPtr handle) { return handle != IntPtr.Zero && Call(() => NativeDeleteObject(handle), false); }
		public static IntPtr SelectObject(IntPtr hdc, IntPtr handle) { return Call(() => NativeSelectObject(hdc, handle), IntPtr.Zero); }
		public static int SetBkMode(IntPtr hdc, int mode) { return Call(() => NativeSetBkMode(hdc, mode), 0); }
		public static int SetTextColor(IntPtr hdc, int color) { return Call(() => NativeSetTextColor(hdc, color), 0); }
		public static IntPtr CreatePatternBrush(IntPtr bitmap) { return Call(() => NativeCreatePatternBrush(bitmap), new IntPtr(-1)); }
		public static int FillRect(IntPtr hdc, byte[] rect, IntPtr brush) { return Call(() => NativeFillRect(hdc, rect, brush), 0); }
		public static bool GetTextExtentPoint32(IntPtr hdc, string text, int length, byte[] size) { return Call(() => NativeGetTextExtentPoint32(hdc, text, length, size), false); }
		public static bool TextOut(IntPtr hdc, int x, int y, string text, int length) { return Call(() => NativeTextOut(hdc, x, y, text, length), false); }
		public static bool MessageBeep(int type) { return Call(() => NativeMessageBeep(type), false); }

		[DllImport("user32")] private static extern IntPtr SetCursor(IntPtr cursor);
		[DllImport("user32")] private static extern IntPtr LoadCursor(IntPtr instance, int name);
		[DllImport("user32", EntryPoint = "MessageBeep")] private static extern bool NativeMessageBeep(int type);
		[DllImport("user32", EntryPoint = "FillRect")] private static extern int NativeFillRect(IntPtr hdc, byte[] rect, IntPtr brush);
		[DllImport("gdi32", EntryPoint = "DeleteObject")] private static extern bool NativeDeleteObject(IntPtr handle);
		[DllImport("gdi32", EntryPoint = "SelectObject")] private static extern IntPtr NativeSelectObject(IntPtr hdc, IntPtr handle);
		[DllImport("gdi32", EntryPoint = "SetBkMode")] private static extern int NativeSetBkMode(IntPtr hdc, int mode);
		[DllImport("gdi32", EntryPoint = "SetTextColor")] private static extern int NativeSetTextColor(IntPtr hdc, int color);
		[DllImport("gdi32", EntryPoint = "CreatePatternBrush")] private static extern IntPtr NativeCreatePatternBrush(IntPtr bitmap);
		[DllImport("gdi32", EntryPoint = "GetTextExtentPoint32W", CharSet = CharSet.Unicode)] private static extern bool NativeGetTextExtentPoint32(IntPtr hdc, string text, int length, byte[] size);
		[DllImport("gdi32", EntryPoint = "TextOutW", CharSet = CharSet.Unicode)] private static extern bool NativeTextOut(IntPtr hdc, int x, int y, string text, int length);
	}

	internal static class AssemblyHelper
	{
		public static Version GetFileVersion(Assembly assembly)
		{
			AssemblyFileVersionAttribute attribute = Attribute.GetCustomAttribute(assembly, typeof(AssemblyFileVersionAttribute)) as AssemblyFileVersionAttribute;
			return attribute == null ? assembly.GetName().Version : new Version(attribute.Version);
		}

		/// <summary>A type by its assembly-qualified name, or by its full name in any loaded assembly.</summary>
		public static Type ResolveType(string typeName, bool throwOnError)
		{
			Type type = Type.GetType(typeName, false);
			if (type == null)
				foreach (Assembly assembly in AppDomain.CurrentDomain.GetAssemblies())
					if ((type = assembly.GetType(typeName, false)) != null)
						break;
			if (type == null && throwOnError)
				throw new TypeLoadException(typeName);
			return type;
		}
	}

	internal sealed class OSRecord
	{
		private static OSRecord _thisMachine;

		public OSProduct Product { get; private set; }

		public static OSRecord ThisMachine
		{
			get { return _thisMachine ?? (_thisMachine = new OSRecord { Product = ProductOf(Environment.OSVersion) }); }
		}

		private static OSProduct ProductOf(OperatingSystem os)
		{
			if (os.Platform != PlatformID.Win32NT)
				return os.Platform == PlatformID.Win32Windows ? OSProduct.Windows9x : OSProduct.Unknown;
			switch (os.Version.Major * 10 + os.Version.Minor)
			{
				case 40: return OSProduct.WindowsNT;
				case 50: return OSProduct.Windows2000;
				case 51: return OSProduct.WindowsXP;
				case 52: return OSProduct.Windows2003;
				case 60: return OSProduct.WindowsVista;
				case 61: return OSProduct.Windows7;
				default: return OSProduct.Unknown;
			}
		}
	}

	/// <summary>Identifies this machine by a hash of its name and user.</summary>
	internal sealed class MachineProfile
	{
		private static MachineProfile _profile;

		public string Hash { get; private set; }

		public static MachineProfile Profile
		{
			get
			{
				if (_profile == null)
					using (SHA1 sha = SHA1.Create())
						_profile = new MachineProfile { Hash = BitConverter.ToString(sha.ComputeHash(Encoding.UTF8.GetBytes(Environment.MachineName + "\\" + Environment.UserName))).Replace("-", "") };
				return _profile;
			}
		}

		/// <summary>0 when the hash belongs to the profile.</summary>
		public static int CompareHash(string hash, MachineProfile profile, bool partial)
		{
			return string.Compare(hash, profile.Hash, StringComparison.OrdinalIgnoreCase);
		}
	}

	[Serializable]
	internal sealed class ActivationProfile
	{
		public int ReferenceId { get; set; }
	}

	[Serializable]
	internal sealed class MachineProfileEntry
	{
	}

	/// <summary>
	/// The pictures of the license form: blank placeholders of their size, transparent but for
	/// the glass panel's skin, which is plain white so the text on it stays readable.
	/// </summary>
	internal sealed partial class Images
	{
		static Images()
		{
			BigError_png_ = BigError7_png_ = BigInfo_png_ = BigKeys_png_ = BigWarning_png_ = Blank(48, 48, Color.Transparent);
			Bullet_png_ = Error_png_ = Go_png_ = Help_png_ = License_png_ = Notice_png_ = Warning_png_ = WebLink_png_ = ProtectedSmall_png_ = Blank(16, 16, Color.Transparent);
			Required_png_ = Blank(8, 8, Color.Transparent);
			PanelBack_png_ = Blank(64, 64, Color.WhiteSmoke);
			Shield_ico_ = BlankIcon();
		}

		private static byte[] Blank(int width, int height, Color color)
		{
			using (Bitmap bitmap = new Bitmap(width, height, PixelFormat.Format32bppArgb))
			using (MemoryStream stream = new MemoryStream())
			{
				using (Graphics graphics = Graphics.FromImage(bitmap))
					graphics.Clear(color);
				bitmap.Save(stream, ImageFormat.Png);
				return stream.ToArray();
			}
		}

		/// <summary>A 16x16 transparent icon: header, one directory entry, the bitmap header, pixels and mask.</summary>
		private static byte[] BlankIcon()
		{
			using (MemoryStream stream = new MemoryStream())
			using (BinaryWriter writer = new BinaryWriter(stream))
			{
				writer.Write((short)0); writer.Write((short)1); writer.Write((short)1);
				writer.Write((byte)16); writer.Write((byte)16); writer.Write((short)0); writer.Write((short)1); writer.Write((short)32);
				writer.Write(40 + 16 * 16 * 4 + 16 * 4); writer.Write(22);
				writer.Write(40); writer.Write(16); writer.Write(32); writer.Write((short)1); writer.Write((short)32);
				writer.Write(0); writer.Write(16 * 16 * 4); writer.Write(0); writer.Write(0); writer.Write(0); writer.Write(0);
				writer.Write(new byte[16 * 16 * 4 + 16 * 4]);
				writer.Flush();
				return stream.ToArray();
			}
		}
	}
}

namespace ZaltaVex.Generics
{
	// The two-column page names its side panel and logo under this namespace; they are the
	// library's own controls.
	internal class GradientPanel : ZaltaVex.Licensing.v5.GradientPanel
	{
	}

	internal class BufferedPictureBox : ZaltaVex.Licensing.v5.BufferedPictureBox
	{
	}

	internal static class GradientStyle
	{
		public const ZaltaVex.Licensing.v5.GradientStyle Linear = ZaltaVex.Licensing.v5.GradientStyle.Linear;
		public const ZaltaVex.Licensing.v5.GradientStyle Reflected = ZaltaVex.Licensing.v5.GradientStyle.Reflected;
		public const ZaltaVex.Licensing.v5.GradientStyle Radial = ZaltaVex.Licensing.v5.GradientStyle.Radial;
	}
}

namespace ZaltaVex.Security
{
	/// <summary>Where license files shared by the users of this machine are kept.</summary>
	internal static class Config
	{
		public static string SharedFolder
		{
			get
			{
				string folder = Path.Combine(Environment.GetFolderPath(Environment.SpecialFolder.CommonApplicationData), "Licenses");
				Directory.CreateDirectory(folder);
				return folder;
			}
		}
	}
}
