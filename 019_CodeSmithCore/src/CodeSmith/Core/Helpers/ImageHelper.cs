using System;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Windows.Forms;

namespace CodeSmith.Core.Helpers
{
	/// <summary>
	/// Screenshots of the screen or of this program's windows, and their JPEG bytes.
	/// </summary>
	public static class ImageHelper
	{
		public static Image CaptureDesktop()
		{
			return Capture(SystemInformation.VirtualScreen);
		}

		/// <summary>
		/// The window or control with the given handle; the whole desktop when the handle names
		/// none of this program's windows.
		/// </summary>
		public static Image CaptureWindow(IntPtr handle)
		{
			Control control = Control.FromHandle(handle);
			if (control == null)
				return CaptureDesktop();

			return Capture(control.Parent == null ? control.Bounds : control.RectangleToScreen(control.ClientRectangle));
		}

		/// <summary>
		/// The active window of this program; the whole desktop when none is active.
		/// </summary>
		public static Image CaptureForegroundWindow()
		{
			Form form = Form.ActiveForm;
			return form == null ? CaptureDesktop() : CaptureWindow(form.Handle);
		}

		public static byte[] GetBytes(Image image)
		{
			using (var stream = new MemoryStream())
			{
				image.Save(stream, ImageFormat.Jpeg);
				return stream.ToArray();
			}
		}

		private static Image Capture(Rectangle bounds)
		{
			var bitmap = new Bitmap(bounds.Width, bounds.Height);
			using (Graphics graphics = Graphics.FromImage(bitmap))
				graphics.CopyFromScreen(bounds.Location, Point.Empty, bounds.Size);

			return bitmap;
		}
	}
}
