/*
 * Serializable payload naming a dialog to show and the handle of its parent window.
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
