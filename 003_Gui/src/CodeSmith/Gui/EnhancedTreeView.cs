/*
 * Tree view that lets the base control handle its paint, non-client paint and size messages first,
 * then draws a two-tone one-pixel frame over the window edge. It uses a window device context from
 * User32 and releases it afterwards.
 */
using System;
using System.Drawing;
using System.Runtime.InteropServices;
using System.Windows.Forms;

namespace CodeSmith.Gui
{
	public class EnhancedTreeView : TreeView
	{
		private const int WM_SIZE = 0x0005;
		private const int WM_PAINT = 0x000F;
		private const int WM_NCPAINT = 0x0085;

		public EnhancedTreeView()
		{
		}

		[DllImport("User32.dll", CharSet=System.Runtime.InteropServices.CharSet.Auto)]
		public static extern IntPtr GetWindowDC(IntPtr handle);
	
		[DllImport("User32.dll", CharSet = System.Runtime.InteropServices.CharSet.Auto)]
		public static extern IntPtr ReleaseDC(IntPtr handle, IntPtr hDC);

		/// <summary>
		/// Whatever value is assigned, the base style becomes FixedSingle.
		/// </summary>
		public new BorderStyle BorderStyle 
		{
			get
			{
				return base.BorderStyle;
			}
			set
			{
				base.BorderStyle = BorderStyle.FixedSingle;
			}
		}

		protected override void WndProc(ref Message m)
		{
			// The base control paints first, so the frame drawn afterwards stays on top.
			if (m.Msg == WM_NCPAINT || WM_SIZE == m.Msg || WM_PAINT == m.Msg)
			{
				
				base.WndProc(ref m);

				IntPtr hDC = GetWindowDC(m.HWnd);
				Graphics g = Graphics.FromHdc(hDC);

				//Draw our custom border
				Pen outerPen = new Pen(SystemColors.ControlDark);
				Pen innerPen = new Pen(SystemColors.Window);

				int width  = Bounds.Width  - 1;
				int height = Bounds.Height - 1;

				// For WM_SIZE, the new size in LParam is used instead of Bounds. The width is in
				// the low word and the height in the high word: 0x00C80064 gives a width of 100
				// and a height of 200.
				if (WM_SIZE == m.Msg)
				{
					width = GetLoWord((int)m.LParam);
					height= GetHiWord((int)m.LParam);
				}
				
				g.DrawRectangle(outerPen, 0, 0, width, height);
				// The inner rectangle is inset by one pixel and drawn in the window colour, just
				// inside the dark outer line.
				g.DrawRectangle(innerPen, 1, 1, width - 2, height - 2);

				outerPen.Dispose();
				innerPen.Dispose();
				g.Dispose();
				ReleaseDC(m.HWnd, hDC);

				// The message is reported as handled with a zero result.
				m.Result = IntPtr.Zero;
			}
			else
			{
				base.WndProc (ref m);				
			}
		}

		/// <summary>
		/// Extracts bits 16 to 31 as an unsigned 16-bit value.
		/// </summary>
		private int GetHiWord(int MakeLong)
		{
			return (MakeLong >> 16) & 0xffff;
		}

		private int GetLoWord(int MakeLong)
		{
			return MakeLong & 0xffff;
		}
	}
}
