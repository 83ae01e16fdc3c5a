/*
 * Declares a COM dispatch event interface, imported by its GUID, whose members are bound by
 * DispId, not by their order, so each DispId must match the event source's dispatch numbering.
 */
using System;
using System.Runtime.InteropServices;
using System.Runtime.CompilerServices;
using System.Diagnostics.CodeAnalysis;
using System.Security;
using System.Security.Permissions;

namespace ZaltaVex.Licensing.v5
{
	[ComImport()]
	[Guid("34A715A0-6587-11D0-924A-0020AFC7AC4D")]
	[InterfaceType(ComInterfaceType.InterfaceIsIDispatch)]
	[TypeLibType(TypeLibTypeFlags.FNonExtensible | TypeLibTypeFlags.FDispatchable)]
	internal interface DWebBrowserEvents2
	{
		/// <summary>
		/// PreserveSig on every member keeps each signature as declared, so no HRESULT is turned
		/// into a managed exception.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(102)]
		void StatusTextChange([In, MarshalAs(UnmanagedType.BStr)] String Text);
		/// <summary>
		/// Reports a current value and a maximum, so a fraction is Progress divided by ProgressMax;
		/// for example 50 of 200 is 25%.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(108)]
		void ProgressChange([In] Int32 Progress, [In] Int32 ProgressMax);
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(105)]
		void CommandStateChange([In] Int32 Command, [In] Boolean Enable);
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(106)]
		void DownloadBegin();
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(104)]
		void DownloadComplete();
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(113)]
		void TitleChange([In, MarshalAs(UnmanagedType.BStr)] String Text);
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(112)]
		void PropertyChange([In, MarshalAs(UnmanagedType.BStr)] String szProperty);
		/// <summary>
		/// URL, flags, target frame, post data and headers arrive as VARIANT objects passed by
		/// reference; the in/out Cancel reference lets a handler ask for the navigation to be
		/// stopped by setting it to true.
		/// </summary>
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(250)]
		void BeforeNavigate2([In, MarshalAs(UnmanagedType.IDispatch)] Object pDisp, [In, MarshalAs(UnmanagedType.Struct)] ref Object URL, [In, MarshalAs(UnmanagedType.Struct)] ref Object Flags, [In, MarshalAs(UnmanagedType.Struct)] ref Object TargetFrameName, [In, MarshalAs(UnmanagedType.Struct)] ref Object PostData, [In, MarshalAs(UnmanagedType.Struct)] ref Object Headers, [In, Out] ref Boolean Cancel);
		[MethodImpl(MethodImplOptions.PreserveSig | MethodImplOptions.InternalCall)]
		[DispId(269)]
		void SetSecureLockIcon([In] Int32 SecureLockIcon);
	}
}
