using System;
using System.Runtime.InteropServices;
using System.Text;

namespace CodeSmith.Core
{
	/// <summary>
	/// Windows kernel32 functions. They exist only on Windows; callers catch the failure elsewhere.
	/// </summary>
	public static class NativeMethods
	{
		[DllImport("kernel32.dll")]
		public static extern int GetCurrentProcessId();

		[DllImport("kernel32.dll")]
		public static extern int GetCurrentThreadId();

		[DllImport("kernel32.dll")]
		public static extern IntPtr GetCurrentProcess();

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern IntPtr GetModuleHandle(string moduleName);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		public static extern int GetModuleFileName(IntPtr module, StringBuilder fileName, int size);

		[DllImport("kernel32.dll", SetLastError = true)]
		[return: MarshalAs(UnmanagedType.Bool)]
		public static extern bool IsWow64Process(IntPtr process, [MarshalAs(UnmanagedType.Bool)] out bool wow64Process);

		[DllImport("kernel32.dll", CharSet = CharSet.Ansi)]
		private static extern IntPtr GetProcAddress(IntPtr module, string procName);

		[DllImport("kernel32.dll", CharSet = CharSet.Auto)]
		private static extern IntPtr LoadLibrary(string fileName);

		/// <summary>
		/// True when the library loads and exports the function; false where it does not, or where
		/// the library cannot be loaded at all (any system but Windows).
		/// </summary>
		public static bool MethodExists(string libraryName, string methodName)
		{
			try
			{
				IntPtr library = LoadLibrary(libraryName);
				return library != IntPtr.Zero && GetProcAddress(library, methodName) != IntPtr.Zero;
			}
			catch (Exception)
			{
				return false;
			}
		}
	}
}
