/*
 * Declares the shell32 SHGetFileInfo function, which fills the passed FileEntry structure for a
 * path according to the given attributes and flags.
 */
using System.Runtime.InteropServices;
using System.Windows.Forms;


internal class ShellInterop
{
	[DllImport("shell32.dll", EntryPoint="SHGetFileInfo")]
	public static extern System.IntPtr SHGetFileInfo(string path, uint fileAttributes, ref FileEntry fileInfo, uint fileInfoSize, uint flags);
}
