using System;
using System.Collections;
using System.Windows.Forms;

namespace CodeSmith.Gui
{
	/// <summary>
	/// Watches the windows of this thread's message loop, modal loops included (the message box
	/// is a form of the loop here), from CreateWindow to DestroyWindow: CreatingParamsEvent when
	/// a window shows for the first time, UnHookMessageEvent for each of its messages after that,
	/// HookMessageEvent when it is closing, while its child windows still exist.
	/// </summary>
	public class WindowWatcher : IMessageFilter
	{
		public delegate void WindowEventHandler(object sender, WindowEventArgs e);

		public event WindowEventHandler CreatingParamsEvent;
		public event WindowEventHandler HookMessageEvent;
		public event WindowEventHandler UnHookMessageEvent;

		private readonly ArrayList _windows = new ArrayList();

		public void CreateWindow()
		{
			Application.AddMessageFilter(this);
		}

		public void DestroyWindow()
		{
			Application.RemoveMessageFilter(this);
		}

		bool IMessageFilter.PreFilterMessage(ref Message m)
		{
			Form form = Control.FromHandle(m.HWnd) as Form;
			if (form == null)
				return false;

			if (!_windows.Contains(form))
			{
				_windows.Add(form);
				form.FormClosing += new FormClosingEventHandler(OnClosing);
				Raise(CreatingParamsEvent, form);
			}

			Raise(UnHookMessageEvent, form);
			return false;
		}

		private void OnClosing(object sender, FormClosingEventArgs e)
		{
			Raise(HookMessageEvent, (Form)sender);
		}

		private void Raise(WindowEventHandler handler, Form form)
		{
			if (handler != null)
				handler(this, new WindowEventArgs(form.Handle, form.Modal));
		}
	}

	public class WindowEventArgs : EventArgs
	{
		private readonly IntPtr _handle;
		private readonly bool _isDialog;

		public WindowEventArgs(IntPtr handle, bool isDialog)
		{
			_handle = handle;
			_isDialog = isDialog;
		}

		public IntPtr Handle
		{
			get { return _handle; }
		}

		public bool IsDialog
		{
			get { return _isDialog; }
		}
	}
}
