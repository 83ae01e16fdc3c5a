using System;
using System.Runtime.InteropServices;
using System.ComponentModel;
using System.Windows.Forms;
using System.Text;
using System.Security;
using System.Security.Permissions;

namespace CodeSmith.Gui {
	/// <summary>
	/// Use this class, when the user needs to select a folder.
	/// <para>Depending on your Flags value, the user can select a different set of folders.</para> 
	/// </summary>
	public sealed class FolderBrowserDialog : Component {
		// Fields
		static readonly int MaxPath = 0x104; // = 260
		FolderID location = FolderID.Desktop;
		/// <summary>
		/// Bits 1 and 2 set: only file system folders, and network folders below the domain level
		/// hidden.
		/// </summary>
		int options = 3;
		int options2 = 0;
		string description = "Please select a folder below:";
		string selectedPath = string.Empty;

		// Methods
		public FolderBrowserDialog() {
		}

		private void CheckOption(int option, bool doSet) {
			if (doSet)
				options |= option; 
			else
				options &= ~option;
		}

		static private ShellInterop2.IMalloc GetMalloc() {
			ShellInterop2.IMalloc result = null;
			ShellInterop2.BrowseFolderNative.SHGetMalloc(out result);
			return result;
		}

		// Properties
		/// <summary>
		/// <para>Default value: true</para>
		/// <para>Only return file system directories. If the user selects folders that are not part of the file system, the OK button is grayed. </para> 
		/// </summary>
		[Category("Navigation"), DefaultValue(true), Description("Only return file system directories. If the user selects folders that are not part of the file system, the OK button is grayed.")]
		public bool OnlyFilesystem {
			get { return ((options & 1) != 0); }
			set { CheckOption(1, value); }
		}

		/// <summary>
		/// <para>Default value: false</para>
		/// <para>Include network folders below the domain level in the dialog box's tree view control.</para> 
		/// </summary>
		[Category("Navigation"), DefaultValue(false), Description("Include network folders below the domain level in the dialog box's tree view control.")]
		public bool ShowNetworkFolders {
			// Bit 2 is stored inverted: set means hide, so the default value 3 reads as false
			// here.
			get { return ((options & 2) == 0); }
			set { CheckOption(2, !value); }
		}

		/// <summary>
		/// <para>Default value: false</para>
		/// <para>Only return file system ancestors. An ancestor is a subfolder that is beneath the root folder in the namespace hierarchy.
		/// If the user selects an ancestor of the root folder that is not part of the file system, the OK button is grayed.</para> 
		/// </summary>
		[Category("Navigation"), DefaultValue(false), Description("Only return file system ancestors. An ancestor is a subfolder that is beneath the root folder in the namespace hierarchy. If the user selects an ancestor of the root folder that is not part of the file system, the OK button is grayed.")]
		public bool OnlySubfolders {
			get { return ((options & 8) != 0); }
			set { CheckOption(8, value); }
		}

		/// <summary>
		/// <para>Default value: false</para>
		/// <para>Include an edit control in the browse dialog box that allows the user to type the name of an item.  </para> 
		/// </summary>
		[DefaultValue(false), Description("Include an edit control in the browse dialog box that allows the user to type the name of an item.")]
		public bool ShowTextBox {
			get { return ((options & 16) != 0); }
			set { CheckOption(16, value); }
		}

		/// <summary>
		/// <para>Default value: false</para>
		/// <para>If the user types an invalid name into the edit box, the browse dialog box will call the application's BrowseCallbackProc with the BFFM_VALIDATEFAILED message. This flag is ignored if ShowTextBox is false.</para>
		/// </summary>
		[DefaultValue(false), Description("If the user types an invalid name into the edit box, the browse dialog box will call the application's BrowseCallbackProc with the BFFM_VALIDATEFAILED message. This flag is ignored if ShowTextBox is false.")]
		public bool ValidateUserInput {
			get { return ((options & 32) != 0); }
			set { CheckOption(32, value); }
		}

		/// <summary>
		/// <para>Default value: false</para>
		/// <para>Only return computers. If the user selects anything other than a computer, the OK button is grayed. </para>
		/// </summary>
		[Category("Selection Target"), DefaultValue(false), Description("Only return computers. If the user selects anything other than a computer, the OK button is grayed.")]
		public bool SelectComputer {
			get { return ((options & 4096) != 0); }
			set { CheckOption(4096, value); }
		}

		/// <summary>
		/// <para>Default value: false</para>
		/// <para>Only return printers. If the user selects anything other than a printer, the OK button is grayed.</para> 
		/// </summary>
		[Category("Selection Target"), DefaultValue(false), Description("Only return printers. If the user selects anything other than a printer, the OK button is grayed.")]
		public bool SelectPrinter {
			get { return ((options & 8192) != 0); }
			set { CheckOption(8192, value); }
		}

		/// <summary>
		/// <para>Default value: false</para>
		/// <para>The browse dialog box will display files as well as folders.</para> 
		/// </summary>
		[Category("Selection Target"), DefaultValue(false), Description("The browse dialog box will display files as well as folders.")]
		public bool SelectFiles {
			get { return ((options & 16384) != 0); }
			set { CheckOption(16384, value); }
		}

		/// <summary>
		/// <para>Gets the selected folder.</para> 
		/// </summary>
		[Description("Contains the directory path of the folder the user picked.")]
		public string SelectedPath {
			// The path-discovery demand runs on every read of a non-empty path; an empty path
			// before any selection is returned without a demand.
			get {
				if (selectedPath.Length != 0)
					(new FileIOPermission(FileIOPermissionAccess.PathDiscovery, selectedPath)).Demand();
				return selectedPath;
			}
		}

		/// <summary>
		/// <para>Gets or sets the root folder where the browsing starts from.
		/// <para>Default value: FolderID ⇒ Desktop</para></para> 
		/// </summary>
		[Category("Navigation"), DefaultValue(typeof(FolderID), "0"), Description("Location of the root folder from which to start browsing. Only the specified folder and any subfolders beneath it in the namespace hierarchy will appear in the dialog box.")]
		public FolderID StartLocation {
			get { return location; }
			set { 
				(new UIPermission(UIPermissionWindow.AllWindows)).Demand();
				location = value;
			}
		}

		/// <summary>
		/// <para>Gets or sets descriptive text displayed above the tree view control in the dialog box.</para> 
		/// </summary>
		[DefaultValue("Please select a folder below:"), Description("Description to be displayed above the folders tree view. It can provide instructions for selecting a folder.")]
		public string Description {
			get { return description; }
			set {
				(new UIPermission(UIPermissionWindow.AllWindows)).Demand();
				// Null is stored as an empty string, so the title passed to the shell is never
				// null.
				description = (value == null) ? string.Empty : value; 
			}
		}

		public DialogResult ShowDialog() {
			return ShowDialog(null);
		}

		public DialogResult ShowDialog(IWin32Window owner) {
			IntPtr root = IntPtr.Zero;
			IntPtr hwnd;
			if (owner != null)
				hwnd = owner.Handle;
			else
				try { hwnd = ShellInterop2.GetActiveWindow(); } catch (TypeLoadException) { hwnd = IntPtr.Zero; }
			
			// If the start location cannot be resolved the dialog is never shown and Cancel is
			// returned.
			try {
			ShellInterop2.BrowseFolderNative.SHGetSpecialFolderLocation(hwnd, (int)this.location, out root);
			} catch (TypeLoadException) { return ShowFrameworkDialog(owner); }
			if (root == IntPtr.Zero)
				return DialogResult.Cancel;

			// options2 is always 0 here, so the flags come from options alone.
			int mOptions = this.options | this.options2;
			// Bit 64 asks the shell for the newer dialog style, which needs OLE initialized on
			// this thread before the call.
			if ((mOptions & 64) != 0)
				Application.OleRequired();

			IntPtr pidlRet = IntPtr.Zero;
			ShellInterop2.BrowseFolderNative.BrowseInfo bi;
			try {
				// Setting up the BROWSEINFO struct
				bi = new ShellInterop2.BrowseFolderNative.BrowseInfo();
				// The shell writes the display name of the chosen item into this buffer; room for
				// 260 characters is allocated.
				IntPtr pszTitle = Marshal.AllocHGlobal(MaxPath * Marshal.SystemDefaultCharSize);
				bi.RootFolder = root;
				bi.Owner = hwnd;
				bi.DisplayName = pszTitle;
				bi.Title = description;
				bi.Flags = mOptions;

				// Show the dialog
				pidlRet = ShellInterop2.BrowseFolderNative.SHBrowseForFolder(ref bi);
				// The display-name buffer is freed as soon as the dialog closes; its contents are
				// never read.
				Marshal.FreeHGlobal(pszTitle);

				// If the user click on Cancel → return
				if (pidlRet == IntPtr.Zero)
					return DialogResult.Cancel;

				// Getting the Path
				StringBuilder sPath = new StringBuilder(MaxPath);
				// A pidl that has no file system path, such as a printer or computer, returns 0
				// here and is reported as Cancel.
				if (ShellInterop2.BrowseFolderNative.SHGetPathFromIDList(pidlRet, sPath) == 0)
					return DialogResult.Cancel;

				selectedPath = sPath.ToString();
			}
			finally {
				// Both item lists were allocated by the shell, so they must go back through the
				// shell allocator; root is always non-zero by this point.
				ShellInterop2.IMalloc oMalloc = GetMalloc();
				oMalloc.Free(root);				
				// pidlRet is zero when the user cancelled, and nothing is freed for it then.
				if (pidlRet != IntPtr.Zero)
					oMalloc.Free(pidlRet);
			}

			return DialogResult.OK;
		}
		
		/// <summary>
		/// The framework's folder dialog, where the shell's is missing (Mono has no shell32).
		/// </summary>
		private DialogResult ShowFrameworkDialog(IWin32Window owner) {
			using (System.Windows.Forms.FolderBrowserDialog dialog = new System.Windows.Forms.FolderBrowserDialog()) {
				dialog.Description = description;
				DialogResult result = dialog.ShowDialog(owner);
				if (result == DialogResult.OK)
					selectedPath = dialog.SelectedPath;
				return result;
			}
		}

		// Nested Types
		public enum FolderID {
			Desktop = 0, 
			Printers = 4, 
			MyDocuments = 5, 
			Favorites = 6, 
			Recent = 8, 
			SendTo = 9, 
			StartMenu = 11, 
			MyComputer = 17, 
			NetworkNeighborhood = 18, 
			Templates = 21, 
			MyPictures = 39, 
			NetAndDialUpConnections = 49
		}
	}
}

internal class ShellInterop2 {
	// Methods
	[DllImport("User32.DLL")]
	public static extern IntPtr GetActiveWindow();

	public class BrowseFolderNative {
		// Methods
		[DllImport("Shell32.DLL")]
		public static extern int SHGetMalloc(out IMalloc ppMalloc);
		[DllImport("Shell32.DLL")]
		public static extern int SHGetSpecialFolderLocation(IntPtr hwnd, int csidl, out IntPtr ppidl);
		[DllImport("Shell32.DLL", CharSet = CharSet.Auto)]
		public static extern int SHGetPathFromIDList(IntPtr pidl, StringBuilder pszPath);
		[DllImport("Shell32.DLL", CharSet = CharSet.Auto)]
		public static extern IntPtr SHBrowseForFolder(ref BrowseInfo lbi);

		public delegate int BrowseCallbackProc(IntPtr hwnd, uint uMsg, IntPtr lParam, IntPtr lpData);

		// Structs
		[StructLayout(LayoutKind.Sequential, Pack = 8)]
		public struct BrowseInfo {
			public IntPtr Owner;
			public IntPtr RootFolder;
			public IntPtr DisplayName;
			[MarshalAs(UnmanagedType.LPTStr)]
			public string Title;
			public int Flags;
			[MarshalAs(UnmanagedType.FunctionPtr)]
			public BrowseCallbackProc Callback;
			public IntPtr Param;
			public int Image;
		}
	}

	/// <summary>
	/// The IID of the COM IMalloc interface; method order must match its vtable.
	/// </summary>
	[InterfaceType(ComInterfaceType.InterfaceIsIUnknown), Guid("00000002-0000-0000-C000-000000000046")]
	public interface IMalloc {
		[PreserveSig]
		IntPtr Alloc([In] int cb);
		[PreserveSig]
		IntPtr Realloc([In] IntPtr pv, [In] int cb);
		[PreserveSig]
		void Free([In] IntPtr pv);
		[PreserveSig]
		int GetSize([In] IntPtr pv);
		[PreserveSig]
		int DidAlloc(IntPtr pv);
		[PreserveSig]
		void HeapMinimize();
	}
}
