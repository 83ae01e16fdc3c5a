/*
 * Registers .cst files under the current user's registry classes so that opening one from the
 * shell starts this executable with the file's path, and checks whether that registration is still
 * in place.
 */
using System.Windows.Forms;
using Microsoft.Win32;

namespace CodeSmith.Gui
{
	/// <summary>
	/// The association of template files (.cst) with this program, for the current user.
	/// </summary>
	public static class FileAssociationManager
	{
		private const string Extension = @"Software\Classes\.cst";
		private const string FileType = "CodeSmith.Template";
		private const string OpenCommand = @"Software\Classes\" + FileType + @"\shell\open\command";

		private static string Command
		{
			// The executable path is quoted so a path with spaces works; the shell replaces %1
			// with the opened file's path.
			get { return "\"" + Application.ExecutablePath + "\" \"%1\""; }
		}

		public static bool IsAssociated
		{
			get
			{
				// OpenSubKey returns null for a missing key, and using accepts null; both default
				// values must match exactly, so a moved executable reads as not associated.
				using (RegistryKey extension = Registry.CurrentUser.OpenSubKey(Extension))
				using (RegistryKey command = Registry.CurrentUser.OpenSubKey(OpenCommand))
					return extension != null && command != null && FileType.Equals(extension.GetValue(null)) && Command.Equals(command.GetValue(null));
			}
		}

		public static void AddFileAssociation()
		{
			using (RegistryKey extension = Registry.CurrentUser.CreateSubKey(Extension))
				extension.SetValue(null, FileType);
			using (RegistryKey command = Registry.CurrentUser.CreateSubKey(OpenCommand))
				command.SetValue(null, Command);
		}
	}
}
