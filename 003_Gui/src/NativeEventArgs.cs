/*
 * Event data carrying a numeric code and two native pointer values as public fields.
 */
using System;

internal class NativeEventArgs : EventArgs
{
	public int EventCode;
	public IntPtr Handle;
	public IntPtr Data;
}
