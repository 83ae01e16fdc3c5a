/*
 * Shows a standard Windows Forms message box with an added "don't ask again" check box, and
 * returns the pressed button together with whether that box was ticked. Each static Show builds a
 * new instance. Its ShowMessage stores the check-box caption, attaches three handlers to a new
 * WindowWatcher just before MessageBox.Show, and destroys the watcher just after. createParams
 * records the handle of a dialog. unHookMessage enlarges that dialog and adds a native auto-check
 * button, or a Windows Forms CheckBox when the Win32 calls cannot be loaded. hookMessage reads the
 * box's state and forgets the handle. The handlers share state through messageBoxHandle,
 * btnDontAskAgainHandle, recursing and dontAskAgainChanged.
 */
using System;
using System.Drawing;
using System.Windows.Forms;
using System.Runtime.InteropServices;
namespace CodeSmith.Gui
{
		public class DontAskAgainMessageBox
		{
				/// <summary>
				/// The watcher whose events feed the three handlers; BindEvents replaces it before
				/// each message, and UnBindEvents destroys it and sets it to null afterwards.
				/// </summary>
				private WindowWatcher nativeWindow = null;
				#region Win32 Defines
				/// <summary>
				/// These styles are OR-ed together in unHookMessage to create the check box as a
				/// visible, tab-stop child button that toggles its own check state when clicked.
				/// </summary>
				private const int WS_VISIBLE = 0x10000000;
				private const int WS_CHILD = 0x40000000;
				private const int WS_TABSTOP = 0x00010000;
				private const int BS_AUTOCHECKBOX = 0x00000003;
				[DllImport("user32.dll", CharSet = CharSet.Ansi)]
				internal static extern void DestroyWindow(IntPtr hwnd);
				[DllImport("user32.dll", CharSet = CharSet.Ansi)]
				internal static extern IntPtr GetDlgItem(IntPtr hwnd, int item);
				[DllImport("user32.dll", CharSet = CharSet.Ansi)]
				internal static extern int GetWindowRect(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct), Out()] Rect lpRect);
				[DllImport("user32.dll", CharSet = CharSet.Ansi)]
				internal static extern int GetClientRect(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct), Out()] Rect lpRect);
				[DllImport("user32.dll", CharSet = CharSet.Ansi)]
				internal static extern void MoveWindow(IntPtr hwnd, int x, int y, int width, int height, bool repaint);
				[DllImport("user32.dll", CharSet = CharSet.Ansi)]
				internal static extern int ScreenToClient(IntPtr hwnd, [MarshalAs(UnmanagedType.LPStruct)]Point lpPoint);
				[DllImport("user32.dll")]
				internal static extern int MessageBox(IntPtr hwnd, string text, string caption, int type);
				[DllImport("user32.dll", CharSet = CharSet.Ansi)]
				internal static extern IntPtr SendMessage(IntPtr hwnd, int msg, IntPtr wp, IntPtr lp);
				[DllImport("user32.dll", CharSet = CharSet.Ansi)]
				internal static extern IntPtr CreateWindowEx(int exStyle, string className, string windowName, int style, int posX, int posY, int width, int height, IntPtr parent, IntPtr menu, IntPtr instance, IntPtr param);
				#endregion
				/// <summary>
				/// Handle of the dialog being decorated: createParams sets it and hookMessage
				/// resets it to zero. Both hookMessage and unHookMessage compare it against each
				/// event, so events for other windows are ignored.
				/// </summary>
				private IntPtr messageBoxHandle = IntPtr.Zero;
				/// <summary>
				/// Holds either a native BUTTON from CreateWindowEx or the Handle of the fallback
				/// CheckBox; hookMessage checks which kind it is before reading the state.
				/// </summary>
				private IntPtr btnDontAskAgainHandle = IntPtr.Zero;
				/// <summary>
				/// Starts false in each new instance and is only ever set to true, so the returned
				/// result is true exactly when the box was seen checked.
				/// </summary>
				private bool dontAskAgainChanged = false;
				/// <summary>
				/// Private, so instances come only from the static Show overloads, which create one
				/// per call; no handle or tick state carries over between messages.
				/// </summary>
				private DontAskAgainMessageBox()
				{
						nativeWindow = new WindowWatcher();
						nativeWindow.CreatingParamsEvent +=new WindowWatcher.WindowEventHandler(createParams);
						nativeWindow.HookMessageEvent +=new WindowWatcher.WindowEventHandler(hookMessage);
						nativeWindow.UnHookMessageEvent+=new WindowWatcher.WindowEventHandler(unHookMessage);
				}

				/// <summary>
				/// Called immediately before MessageBox.Show in every ShowMessage overload: it
				/// builds a fresh watcher, attaches the three handlers and calls CreateWindow on
				/// it.
				/// </summary>
				private void BindEvents()
				{
						nativeWindow = new WindowWatcher();
						nativeWindow.CreatingParamsEvent +=new WindowWatcher.WindowEventHandler(createParams);
						nativeWindow.HookMessageEvent +=new WindowWatcher.WindowEventHandler(hookMessage);
						nativeWindow.UnHookMessageEvent+=new WindowWatcher.WindowEventHandler(unHookMessage);
						nativeWindow.CreateWindow();
				}

				/// <summary>
				/// Removing the handlers with new delegate instances works because delegates
				/// compare equal when target and method match. The null check makes a repeated call
				/// do nothing.
				/// </summary>
				private void UnBindEvents()
				{
						if (nativeWindow != null)
						{
								nativeWindow.DestroyWindow();
								nativeWindow.CreatingParamsEvent -=new WindowWatcher.WindowEventHandler(createParams);
								nativeWindow.HookMessageEvent -=new WindowWatcher.WindowEventHandler(hookMessage);
								nativeWindow.UnHookMessageEvent-=new WindowWatcher.WindowEventHandler(unHookMessage);
								nativeWindow = null;
						}
				}

				/// <summary>
				/// Every overload follows the same sequence: store the check-box caption, bind,
				/// show the ordinary message box, unbind, then pair the DialogResult with the tick
				/// flag. The arguments after dontAskAgainText pass straight to the matching
				/// MessageBox.Show overload.
				/// </summary>
				private DontAskAgainDialogResult ShowMessage(IWin32Window owner, string text, string dontAskAgainText, string caption, MessageBoxButtons buttons,MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options)
				{
						dontAskAgainMessage = dontAskAgainText;
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon, defaultButton, options);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}
				private DontAskAgainDialogResult ShowMessage(IWin32Window owner, string text, string dontAskAgainText, string caption, MessageBoxButtons buttons,MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
				{
						dontAskAgainMessage = dontAskAgainText;
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon, defaultButton);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}
				private DontAskAgainDialogResult ShowMessage(IWin32Window owner, string text, string dontAskAgainText, string caption, MessageBoxButtons buttons,MessageBoxIcon icon)
				{
						dontAskAgainMessage = dontAskAgainText;
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons, icon);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}
				private DontAskAgainDialogResult ShowMessage(IWin32Window owner, string text, string dontAskAgainText, string caption, MessageBoxButtons buttons)
				{
						dontAskAgainMessage = dontAskAgainText;
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(owner, text, caption, buttons);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}
				private DontAskAgainDialogResult ShowMessage(IWin32Window owner, string text, string dontAskAgainText, string caption)
				{
						dontAskAgainMessage = dontAskAgainText;
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(owner, text, caption);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}
				private DontAskAgainDialogResult ShowMessage(IWin32Window owner, string text, string dontAskAgainText)		
				{
						dontAskAgainMessage = dontAskAgainText;
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(owner, text);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}
				/// <summary>
				/// With no caption argument, the check box keeps whatever dontAskAgainMessage
				/// already holds, which for a new instance is its initializer.
				/// </summary>
				private DontAskAgainDialogResult ShowMessage(IWin32Window owner, string text)		
				{
					BindEvents();
					DialogResult r = System.Windows.Forms.MessageBox.Show(owner, text);
					UnBindEvents();
					return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}

				private DontAskAgainDialogResult ShowMessage(string text, string dontAskAgainText, string caption, MessageBoxButtons buttons,MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options)
				{
						dontAskAgainMessage = dontAskAgainText;
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon, defaultButton, options);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}
				private DontAskAgainDialogResult ShowMessage(string text, string dontAskAgainText, string caption, MessageBoxButtons buttons,MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
				{
						dontAskAgainMessage = dontAskAgainText;
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon, defaultButton);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}
				private DontAskAgainDialogResult ShowMessage(string text, string dontAskAgainText, string caption, MessageBoxButtons buttons,MessageBoxIcon icon)
				{
						dontAskAgainMessage = dontAskAgainText;
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(text, caption, buttons, icon);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}
				private DontAskAgainDialogResult ShowMessage(string text, string dontAskAgainText, string caption, MessageBoxButtons buttons)
				{
						dontAskAgainMessage = dontAskAgainText;
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(text, caption, buttons);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}
				private DontAskAgainDialogResult ShowMessage(string text, string dontAskAgainText, string caption)
				{
						dontAskAgainMessage = dontAskAgainText;
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(text, caption);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}
				private DontAskAgainDialogResult ShowMessage(string text, string dontAskAgainText)		
				{
						dontAskAgainMessage = dontAskAgainText;
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(text);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}
				private DontAskAgainDialogResult ShowMessage(string text)		
				{
						BindEvents();
						DialogResult r = System.Windows.Forms.MessageBox.Show(text);
						UnBindEvents();
						return new DontAskAgainDialogResult(r, dontAskAgainChanged);
				}

				#region Static Methods
				/// <summary>
				/// Each overload creates a throwaway instance and forwards every argument to the
				/// ShowMessage overload with the same parameter list.
				/// </summary>
				public static DontAskAgainDialogResult Show(IWin32Window owner, string text, string dontAskAgainText, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(owner, text, dontAskAgainText, caption, buttons, icon, defaultButton, options);
				}
				public static DontAskAgainDialogResult Show(IWin32Window owner, string text, string dontAskAgainText, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(owner, text, dontAskAgainText, caption, buttons, icon, defaultButton);
				}
				public static DontAskAgainDialogResult Show(IWin32Window owner, string text, string dontAskAgainText, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(owner, text, dontAskAgainText, caption, buttons, icon);
				}
				public static DontAskAgainDialogResult Show(IWin32Window owner, string text, string dontAskAgainText, string caption, MessageBoxButtons buttons)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(owner, text, dontAskAgainText, caption, buttons);
				}
				public static DontAskAgainDialogResult Show(IWin32Window owner, string text, string dontAskAgainText, string caption)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(owner, text, dontAskAgainText, caption);
				}
				public static DontAskAgainDialogResult Show(IWin32Window owner, string text, string dontAskAgainText)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(owner, text, dontAskAgainText);
				}
				public static DontAskAgainDialogResult Show(IWin32Window owner, string text)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(owner, text);
				}

				public static DontAskAgainDialogResult Show(string text, string dontAskAgainText, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton, MessageBoxOptions options)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(text, dontAskAgainText, caption, buttons, icon, defaultButton, options);
				}
				public static DontAskAgainDialogResult Show(string text, string dontAskAgainText, string caption, MessageBoxButtons buttons, MessageBoxIcon icon, MessageBoxDefaultButton defaultButton)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(text, dontAskAgainText, caption, buttons, icon, defaultButton);
				}
				public static DontAskAgainDialogResult Show(string text, string dontAskAgainText, string caption, MessageBoxButtons buttons, MessageBoxIcon icon)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(text, dontAskAgainText, caption, buttons, icon);
				}
				public static DontAskAgainDialogResult Show(string text, string dontAskAgainText, string caption, MessageBoxButtons buttons)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(text, dontAskAgainText, caption, buttons);
				}
				public static DontAskAgainDialogResult Show(string text, string dontAskAgainText, string caption)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(text, dontAskAgainText, caption);
				}
				public static DontAskAgainDialogResult Show(string text, string dontAskAgainText)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(text, dontAskAgainText);
				}
				public static DontAskAgainDialogResult Show(string text)
				{
						DontAskAgainMessageBox messageBox = new DontAskAgainMessageBox();
						return messageBox.ShowMessage(text);
				}
				#endregion
				/// <summary>
				/// Initial check-box caption, used by the overloads that take no dontAskAgainText.
				/// </summary>
				private string dontAskAgainMessage = "Don't Ask Again";
				#region Event Handlers
				/// <summary>
				/// Only dialog windows are recorded. Storing the handle arms unHookMessage, and
				/// resetting recursing lets it run for this new dialog even if an earlier one left
				/// the flag set.
				/// </summary>
				private void createParams(object o, WindowEventArgs e)
				{
						if (e.IsDialog)
						{
								recursing = false;
								messageBoxHandle = e.Handle;
						}

				}
				/// <summary>
				/// Clearing messageBoxHandle first makes this read happen once per recorded dialog,
				/// because later events for that window then fail the comparison here and in
				/// unHookMessage.
				/// </summary>
				private void hookMessage(object o, WindowEventArgs e)
				{
						if (e.Handle == messageBoxHandle)
						{
								recursing = false;
								messageBoxHandle = IntPtr.Zero;
								// 0x00F0 queries the check state, and 1 means checked. The ticked
								// flag is only ever set to true here, never cleared.
								// On Mono the check box is a control of this program (see unHookMessage).
								CheckBox checkBox = Control.FromHandle(btnDontAskAgainHandle) as CheckBox;
								// The cast succeeds only for the CheckBox built in the catch
								// branch of unHookMessage. For the native button,
								// Control.FromHandle finds no managed control, so the state is
								// asked for by message instead.
								if (checkBox != null)
								{
										if (checkBox.Checked) dontAskAgainChanged = true;
								}
								else
								if (1 == (int)SendMessage(btnDontAskAgainHandle, 0x00F0, IntPtr.Zero, IntPtr.Zero))
								{
										dontAskAgainChanged = true;
								}
						}
				}
				/// <summary>
				/// Set before the layout work in unHookMessage and cleared only by createParams or
				/// hookMessage. Any further matching events in between return early, so the box is
				/// added once per dialog.
				/// </summary>
				private bool recursing = false;
				/// <summary>
				/// Adds the box to the recorded dialog: it takes the dialog's font, picks a left
				/// edge, grows the window by two text lines, and creates the check box in the new
				/// strip at the old bottom of the client area.
				/// </summary>
				private void unHookMessage(object o, WindowEventArgs e)
				{
						if (messageBoxHandle != e.Handle)
								return;
						if (recursing) return;
						recursing = true;
						// The catch takes TypeLoadException, which is also the base of
						// DllNotFoundException and EntryPointNotFoundException, so a missing
						// library or a missing function switches to the managed fallback; other
						// exceptions propagate.
						try {
						IntPtr hFont;
						// The font comes from the child with id 0xffff when the dialog has one,
						// and from the dialog itself otherwise. The handle returned by message
						// 0x0031 becomes a Font for measuring, and the same handle is later handed
						// to the new button.
						IntPtr hItemFont = GetDlgItem(messageBoxHandle, 0xffff);
						if (hItemFont != IntPtr.Zero)
						{
								hFont = SendMessage(hItemFont, 0x0031, IntPtr.Zero, IntPtr.Zero);
						}
						else
						{
								hFont = SendMessage(messageBoxHandle, 0x0031, IntPtr.Zero, IntPtr.Zero);
						}
						Font font = Font.FromHfont(hFont);

						int checkBoxLeft = 0;

						// When a child with id 0x14 exists, the box's left edge lines up with that
						// child's left edge in client coordinates. Otherwise it is indented by one
						// line height, for example 15 pixels for a 15-pixel font.
						IntPtr itemHandle = GetDlgItem(messageBoxHandle, 0x14);

						if(itemHandle != IntPtr.Zero)
						{
								Rect rcButton = new Rect();
								GetWindowRect(itemHandle, rcButton);
								Point topLeft = new Point();
								topLeft.X = rcButton.Left;
								topLeft.Y = rcButton.Top;
								// The Point passed here is a class marshalled by reference, so
								// ScreenToClient writes the converted coordinates back into topLeft.
								ScreenToClient(messageBoxHandle,topLeft);
								checkBoxLeft = topLeft.X;
						}
						else
						{
								checkBoxLeft = (int)font.GetHeight();
						}


						Rect rcDlg = new Rect();
						GetClientRect(messageBoxHandle, rcDlg);
						// The client height becomes the box's top, so it sits just below the
						// existing contents; with a client area running from 0 to 120, the box
						// starts at y 120.
						int chkboxTop = rcDlg.Bottom - rcDlg.Top;

						// rcDlg is reused for the window rectangle in screen coordinates. The move
						// keeps the position and adds two line heights, 30 pixels for a 15-pixel
						// font, and the box width is that window width minus checkBoxLeft.
						GetWindowRect(messageBoxHandle, rcDlg);	
						MoveWindow(messageBoxHandle, rcDlg.Left, rcDlg.Top,
							rcDlg.Right - rcDlg.Left, rcDlg.Bottom - rcDlg.Top + (int)font.GetHeight()*2, true);


						btnDontAskAgainHandle = CreateWindowEx(0, "BUTTON", dontAskAgainMessage,
																									 WS_VISIBLE | WS_CHILD | WS_TABSTOP | BS_AUTOCHECKBOX,
																									 checkBoxLeft, chkboxTop,
																									 (rcDlg.Right - rcDlg.Left - checkBoxLeft),
																									 (int)(font.GetHeight()),
																									 messageBoxHandle, IntPtr.Zero,
																									 IntPtr.Zero, IntPtr.Zero);

						SendMessage(btnDontAskAgainHandle, 0x0030, hFont, new IntPtr(1));
						}
						catch (TypeLoadException)
						{
								// Mono's user32 lacks these calls, and its message box is a form of this
								// program: it gets the same check box below its contents.
								Form form = (Form)Control.FromHandle(messageBoxHandle);
								CheckBox checkBox = new CheckBox();
								checkBox.Text = dontAskAgainMessage;
								// With Font.Height 13 and a 300 by 100 client area, the box gets
								// left 13, top 100, width 287 and height 17, at the old bottom.
								// The form then grows by 26 pixels to show it.
								checkBox.SetBounds(form.Font.Height, form.ClientSize.Height, form.ClientSize.Width - form.Font.Height, form.Font.Height + 4);
								form.Height += form.Font.Height * 2;
								form.Controls.Add(checkBox);
								// Reading Handle creates the control's window if needed, and
								// storing it lets hookMessage find this CheckBox through
								// Control.FromHandle.
								btnDontAskAgainHandle = checkBox.Handle;
						}
				}

				#region Win32
				/// <summary>
				/// Classes rather than structs, so the imports receive a pointer to the caller's
				/// object; sequential layout keeps the int fields in the order the native POINT and
				/// RECT use.
				/// </summary>
				[StructLayout(LayoutKind.Sequential)]
						internal class Point
				{
						public int X;
						public int Y;
				}
				[StructLayout(LayoutKind.Sequential)]
				internal class Rect
				{
						public int Left = 0;
						public int Top = 0;
						public int Right = 0;
						public int Bottom = 0;
				}

				#endregion

				#endregion
		}
}
