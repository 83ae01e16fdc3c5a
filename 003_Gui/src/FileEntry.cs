/*
 * Native-interop record laid out sequentially: two pointers, an attribute mask, and inline name
 * buffers of 260 and 80 characters.
 */
using System;
using System.Runtime.InteropServices;

[StructLayout(LayoutKind.Sequential, CharSet=CharSet.Auto)]
internal struct FileEntry
{
	public IntPtr Context;
	public IntPtr Owner;
	public UInt32 Attributes;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst=260)]
	public String FileName;
	[MarshalAs(UnmanagedType.ByValTStr, SizeConst=80)]
	public String AlternateFileName;
}
