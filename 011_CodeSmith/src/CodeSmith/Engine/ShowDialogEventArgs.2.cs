/*
 * Serializable event arguments that carry a name and a native parent window handle.
 */
using System;

namespace CodeSmith.Engine
{
	[Serializable]
	public class ShowDialogEventArgs : EventArgs
	{
		public string Name { get; set; }
		public IntPtr ParentWindow { get; set; }
	}
}
