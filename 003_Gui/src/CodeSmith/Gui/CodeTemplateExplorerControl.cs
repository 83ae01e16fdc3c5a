/*
 * Shows the configured template folders in a tree and lets the user create, rename, delete,
 * exclude, edit and run templates from a toolbar and a context menu. The tree has two layouts: one
 * mirrors each folder's directories, the other groups .cst templates by target language.
 * RefreshFolders_Internal rebuilds the whole tree from Configuration.TemplateFolders and, when
 * WatchForChanges is set, attaches a FileSystemWatcher to each existing folder. Watcher callbacks
 * either patch a single node or set refreshTreeView, and a three-second UI timer later performs
 * that deferred rebuild. Menu-driven file operations pause watching so their own changes are not
 * echoed back. View mode and TopMost are loaded on Load and saved on toolbar changes and when the
 * parent form closes.
 */
using System;
using System.ComponentModel;

using System.Runtime.InteropServices;
using System.Drawing;
using System.Resources;
using System.Reflection;
using System.Collections;
using System.Collections.Specialized;
using System.IO;
using System.Windows.Forms;
using System.Diagnostics;
using CodeSmith.Engine;

namespace CodeSmith.Gui
{
	public class CodeTemplateExplorerControl : System.Windows.Forms.UserControl
	{
		/// <summary>
		/// Shell flags passed together to SHGetFileInfo in GetFileInfoIcon, asking it to return a
		/// handle to the file's small icon.
		/// </summary>
		private const uint SHGFI_ICON = 0x100;
		private const uint SHGFI_SMALLICON = 0x1;

		/// <summary>
		/// Node the tooltip text was last set for; MouseMove compares against it so the text is
		/// only replaced when the pointer moves onto a different node.
		/// </summary>
		private System.Windows.Forms.TreeNode lastToolTipNode = null;
		private ToolTip CodeTemplateExplorerToolTip;
		/// <summary>
		/// Earliest time at which a watcher event may patch the tree directly;
		/// ItemChangedEventHandler moves it two seconds ahead after each handled event, and events
		/// inside that window only flag a full rebuild.
		/// </summary>
		private System.DateTime refreshDate;
		private System.Windows.Forms.ToolBar CodeTemplateExplorerToolBar;
		private System.Windows.Forms.ToolBarButton toolBarButtonConfigureFolders;
		private System.Windows.Forms.ToolBarButton toolBarButtonFolderView;
		private System.Windows.Forms.ToolBarButton toolBarButtonTargetLanguageView;
		private System.Windows.Forms.ToolBarButton toolBarButton512;
		private System.Windows.Forms.ToolBarButton toolBarButtonSeperator2;
		private System.Windows.Forms.ImageList CodeTemplateIconImageList;
		private System.Windows.Forms.ImageList CodeTemplateExplorerTreeViewImageList;
		/// <summary>
		/// Pending full-rebuild flag, set by the watcher handlers and by paused events, and cleared
		/// by RefreshTimer_Tick after it rebuilds.
		/// </summary>
		private bool refreshTreeView = false;
		protected System.Windows.Forms.TreeView CodeTemplateExplorerTreeView;
		private System.Windows.Forms.ToolBarButton toolBarButtonTopMost;
		private System.Windows.Forms.ContextMenu CodeTemplateExplorerContextMenu;
		private System.Windows.Forms.MenuItem contextMenuPreviewTemplate;
		private System.Windows.Forms.ToolBarButton toolBarButtonWatcherEnabled;
		private System.Windows.Forms.ToolBarButton toolBarButtonAbout;
		private System.Windows.Forms.MenuItem contextMenuRename;
		private System.Windows.Forms.MenuItem menuItem2;
		private System.Windows.Forms.MenuItem contextMenuCodeTemplateFolderAddNewFolder;
		private System.Windows.Forms.MenuItem contextMenuCodeTemplateFolderToggleSubFolders;
		private System.Windows.Forms.MenuItem contextMenuCodeTemplateFolderAddNewCodeTemplate;
		private System.Windows.Forms.MenuItem contextMenuCodeTemplateFolderAddNewCSharpTemplate;
		private System.Windows.Forms.MenuItem contextMenuCodeTemplateFolderAddNewVBTemplate;
		private System.Windows.Forms.MenuItem contextMenuCodeTemplateFolderAddNewJSTemplate;
		private System.Windows.Forms.MenuItem contextMenuCodeTemplateFolderAddNewFile;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.MenuItem contextMenuEdit;
		private System.Windows.Forms.MenuItem contextMenuDelete;
		private System.Windows.Forms.MenuItem contextMenuCodeBehindEdit;
		private System.Windows.Forms.ToolBarButton toolBarButtonSeperator1;
		private System.Windows.Forms.MenuItem contextMenuRemoveFromTemplatesFolderObject;
		private System.Windows.Forms.MenuItem contextMenuRemoveFromTemplatesFolderObjectName;
		private System.Windows.Forms.MenuItem contextMenuRemoveFromTemplatesFolderObjectExtension;
		private System.Windows.Forms.MenuItem contextMenuRemoveFromTemplatesFolderFile;
		private System.Windows.Forms.MenuItem contextMenuRemoveFromTemplatesFolderFileName;
		private System.Windows.Forms.MenuItem contextMenuRemoveFromTemplatesFolderFileExtension;
		private System.Windows.Forms.MenuItem contextMenuCode;
		private System.Windows.Forms.MenuItem contextMenuRefresh;
		private System.ComponentModel.IContainer components;
		/// <summary>
		/// Time of the last accepted watcher event; together with lastFileSystemWatcherItem it
		/// drops repeats of the same path that arrive within 50 ms.
		/// </summary>
		private System.DateTime lastFileSystemWatcherEvent;
		/// <summary>
		/// Read only inside RefreshFolders_Internal, so changing it takes effect on the next
		/// rebuild, not immediately.
		/// </summary>
		private bool watchingFolders = false;
		/// <summary>
		/// Watchers attached for the current tree; cleared on every rebuild and walked by
		/// Pause/ResumeWatchingFolders.
		/// </summary>
		private ArrayList watchList = new ArrayList();
		private bool showAllFiles = false;
		/// <summary>
		/// Polls refreshTreeView; created in the constructor and never stopped here.
		/// </summary>
		private System.Windows.Forms.Timer refreshTimer = null;
		private string lastFileSystemWatcherItem = string.Empty;
		/// <summary>
		/// False while a menu operation has watching paused; watcher events then only set
		/// refreshTreeView and the timer skips rebuilding.
		/// </summary>
		private bool refreshEnabled = true;
		/// <summary>
		/// Maps a lower-case file extension to its image index in the tree's image list, so each
		/// distinct extension adds exactly one image.
		/// </summary>
		private ListDictionary FileIconsTable = new ListDictionary();

		#region Constructor

		/// <summary>
		/// Starts the refresh poll as soon as the control is built, before Load has loaded
		/// configuration or filled the tree.
		/// </summary>
		public CodeTemplateExplorerControl()
		{
			InitializeComponent();
			// Setting refreshDate to now lets the first watcher event be handled directly instead
			// of being deferred.
			refreshDate = System.DateTime.Now;
			refreshTimer = new System.Windows.Forms.Timer();
			// Every three seconds the Windows Forms timer raises Tick on the UI thread, which is
			// where deferred rebuilds run.
			refreshTimer.Interval = 3000;
			refreshTimer.Tick += new EventHandler(RefreshTimer_Tick);
			refreshTimer.Start();
		}

		#endregion

		#region Private Methods

		/// <summary>
		/// Persists the current view mode and TopMost state into the shared configuration; called
		/// after view or folder changes and when the parent form closes.
		/// </summary>
		private void SaveConfiguration()
		{
			//Don't save in the designer!!!
			if (this.Site == null || !this.Site.DesignMode)
			{
				// The two view buttons are plain buttons kept mutually exclusive by the toolbar
				// handler, so only the Folder button's state decides the saved mode.
				this.Configuration.ViewMode = toolBarButtonFolderView.Pushed ? ExplorerViewMode.Folder : ExplorerViewMode.TargetLanguage;
				this.Configuration.TopMost = toolBarButtonTopMost.Pushed;
				
				this.Configuration.Save();
			}
		}

        /// <summary>
        /// Runs once from Load, before the first rebuild, so the view buttons it sets decide which
        /// layout RefreshFolders_Internal builds.
        /// </summary>
        private void LoadConfiguration()
        {
            //Don't load in the designer!!!
            if (this.Site == null || !this.Site.DesignMode)
            {
                // The prompt appears at most once: whatever the answer, EditApplicationConfirmed
                // is set and saved. The check is a case-insensitive substring match on the
                // configured editor path.
                if (!this.Configuration.EditApplicationConfirmed && Configuration.EditApplication.ToLower().IndexOf("devenv.exe") >= 0)
                {
                    DialogResult result = MessageBox.Show(this,
                        "The built in editor belonging to CodeSmith cannot edit codebehind classes.\r\n\r\n" +
                        "Do you wish to reset the edit application and codebehind edit application location to the default?\r\n" +
                        "You can reset the edit application at any time by clicking the 'T' (set editor) icon on the tools.",
                        "CodeSmith",
                        MessageBoxButtons.YesNo,
                        MessageBoxIcon.Question);

                    if (result == DialogResult.Yes)
                    {
                        // An empty edit application makes CodeTemplateEditClick and
                        // CodeBehindEditClick fall back to GetDefaultEditApplication.
                        Configuration.EditApplication = string.Empty;
                    }

                    Configuration.EditApplicationConfirmed = true;
                    Configuration.Save();
                }
				
                toolBarButtonFolderView.Pushed = this.Configuration.ViewMode == ExplorerViewMode.Folder;
                toolBarButtonTargetLanguageView.Pushed = this.Configuration.ViewMode == ExplorerViewMode.TargetLanguage;

                // TopMost is applied only when its button is visible; this branch uses ParentForm
                // directly, so enabling the button requires the control to sit on a form when Load
                // fires.
                if (EnableTopMostToolBarButton)
                {
                    toolBarButtonTopMost.Pushed = Configuration.TopMost;
                    this.ParentForm.TopMost = toolBarButtonTopMost.Pushed;
                }
            }
            
        }
		#endregion

		#region Public Properties

		/// <summary>
		/// Every read goes through the static GetConfiguration; the control stores no configuration
		/// reference of its own.
		/// </summary>
		public Configuration Configuration
		{
			get
			{
				return Configuration.GetConfiguration();
			}
		}

		/// <summary>
		/// When false, FolderView lists only .cst files; the value is read during the next rebuild,
		/// so set it before Load or call RefreshFolders after changing it.
		/// </summary>
		public bool ShowAllFiles
		{
			get
			{
                return showAllFiles;
			}
			set
			{
                showAllFiles = value;
			}
		}

		/// <summary>
		/// The TopMost button starts hidden in InitializeComponent, so the host must turn this on
		/// for the TopMost state to be loaded and applied.
		/// </summary>
		public bool EnableTopMostToolBarButton
		{
			get
			{
				return toolBarButtonTopMost.Visible;
			}
			set
			{
				toolBarButtonTopMost.Visible = value;
			}
		}

        public bool EnableAboutToolBarButton
        {
            get
            {
                return toolBarButtonAbout.Visible;
            }
            set
            {
                toolBarButtonAbout.Visible = value;
                // The separator precedes the editor and About buttons, so it stays visible while
                // either of them is; hiding both also hides it.
                toolBarButtonSeperator1.Visible = toolBarButton512.Visible || toolBarButtonAbout.Visible;
            }
        }

        public bool EnableEditorSelectionToolBarButton
        {
            get
            {
                return toolBarButton512.Visible;
            }
            set
            {
                toolBarButton512.Visible = value;
                // Same separator rule as EnableAboutToolBarButton: visible while either button
                // after it is visible.
                toolBarButtonSeperator1.Visible = toolBarButton512.Visible || toolBarButtonAbout.Visible;
            }
        }

		/// <summary>
		/// Only controls whether the next rebuild attaches watchers; setting it does not add or
		/// remove existing ones.
		/// </summary>
		public bool WatchForChanges
		{
			get
			{
				return watchingFolders;
			}
			set
			{
				watchingFolders = value;
			}
		}

		/// <summary>
		/// Skips directories that don't exist. The *.cst filter means changes to other files raise
		/// no events even when ShowAllFiles lists them. The watcher joins watchList before it is
		/// configured, so later pause, resume and removal see it.
		/// </summary>
		private void AddWatchCodeTemplateDirectory(string sourceDirectory, bool recurse)
		{
			if(Directory.Exists(sourceDirectory))
			{
				FileSystemWatcher watcher = new FileSystemWatcher();
				watchList.Add(watcher);
				watcher.Path = sourceDirectory;
				watcher.Filter = "*.cst";
				watcher.IncludeSubdirectories = recurse;
				watcher.Changed += new FileSystemEventHandler(ItemChangedEventHandler);
				watcher.Created += new FileSystemEventHandler(ItemChangedEventHandler);
				watcher.Deleted += new FileSystemEventHandler(ItemChangedEventHandler);						
                watcher.Renamed += new RenamedEventHandler(ItemRenamedEventHandler);
                // Raising starts only after all four handlers are attached, so no event can arrive
                // half-wired.
                watcher.EnableRaisingEvents = true;
			}
		}
		
		/// <summary>
		/// Stops every current watcher from raising events, then drops them all;
		/// RefreshFolders_Internal calls this before attaching a fresh set.
		/// </summary>
		private void RemoveWatchCodeTemplateDirectories()
		{
			for(int index = 0; index < watchList.Count; index++)
			{
				FileSystemWatcher watcher = (FileSystemWatcher)watchList[index];
				watcher.EnableRaisingEvents = false;
			}
            watchList.Clear();
		}

		/// <summary>
		/// RefreshEnabled is cleared first, so any event already in flight only flags
		/// refreshTreeView instead of touching the tree. The list is kept so ResumeWatchingFolders
		/// can re-enable the same watchers.
		/// </summary>
		public void PauseWatchingFolders()
		{
			RefreshEnabled = false;
			for(int index = 0; index < watchList.Count; index++)
			{
				FileSystemWatcher watcher = (FileSystemWatcher)watchList[index];
				watcher.EnableRaisingEvents = false;
			}
		}

		/// <summary>
		/// Watchers are re-enabled before RefreshEnabled is restored; any refreshTreeView flag
		/// raised while paused is acted on at the next timer tick.
		/// </summary>
		public void ResumeWatchingFolders()
		{
			for(int index = 0; index < watchList.Count; index++)
			{
				FileSystemWatcher watcher = (FileSystemWatcher)watchList[index];
				watcher.EnableRaisingEvents = true;
			}
			RefreshEnabled = true;
		}

		/// <summary>
		/// Runs on a watcher thread for Changed, Created and Deleted events. Repeats for the same
		/// path within 50 ms are dropped: events at 0 ms and 20 ms for one file keep only the
		/// first, while one at 80 ms is handled.
		/// </summary>
		private void ItemChangedEventHandler(Object source, FileSystemEventArgs e)
		{
            // Paths are compared lower-cased, so events differing only in path case count as the
            // same item.
            if (e.FullPath.ToLower() == lastFileSystemWatcherItem)
            {
                TimeSpan span = DateTime.Now.Subtract(lastFileSystemWatcherEvent);

                if (span.TotalMilliseconds < 50)
                    return;
            }

		    lastFileSystemWatcherItem = e.FullPath.ToLower();
            lastFileSystemWatcherEvent = System.DateTime.Now;

            
            // While paused, the change is only remembered; the timer rebuilds once refreshing is
            // enabled again.
            if (!RefreshEnabled)
            {
                refreshTreeView = true;
                return;
            }

		    //Skip when a refresh is already pending or the last one was too recent.  This will help
			//to prevent a lot of duplicate refreshes in a very short amount of time.
			if (!refreshTreeView && refreshDate <= System.DateTime.Now)
			{
				// A Created path that already has a template-capable node just refreshes that
				// node, marshalled to the UI thread through Invoke; an unknown path needs a full
				// rebuild to place the new node.
				if (e.ChangeType == WatcherChangeTypes.Created)
				{
					TreeNode FoundTreeNode = FindTreeNode(e.FullPath);
					
					if (FoundTreeNode == null || !(FoundTreeNode is ITemplateTreeNode))
                        refreshTreeView = true;
                    else
                    {
                        if (this.InvokeRequired)
                            this.Invoke(new MethodInvoker(((ITemplateTreeNode)FoundTreeNode).Refresh));
                        else
                            ((ITemplateTreeNode)FoundTreeNode).Refresh();
                    }
                }
                else if (e.ChangeType == WatcherChangeTypes.Deleted)
                {
                    // A Deleted path removes its node on the UI thread; if no node matches, the
                    // tree may be out of step, so a full rebuild is flagged.
                    TreeNode FoundTreeNode = FindTreeNode(e.FullPath);

                    if (FoundTreeNode != null)
                    {
                        if (this.InvokeRequired)
                            this.Invoke(new MethodInvoker(FoundTreeNode.Remove));
                        else
                            FoundTreeNode.Remove();
                    }
                    else
                        refreshTreeView = true;
                }
				else 
					refreshTreeView = true;

                // Opens a two-second window: an event at 10:00:00.0 is handled directly, one at
                // 10:00:01.0 falls to the else branch and only flags a rebuild that the timer
                // performs on its next tick.
                refreshDate = System.DateTime.Now.AddSeconds(2);
			}
			else
			{
				// Either a rebuild is already pending or the last direct update is under two
				// seconds old, so this event is folded into the coming rebuild.
				refreshTreeView = true;
			}
		}

        /// <summary>
        /// Handles watcher renames. Off the UI thread it re-invokes itself there, so all tree work
        /// below happens on the UI thread. The node is found by its old path and refreshed with the
        /// new one; anything unmatched flags a full rebuild.
        /// </summary>
        private void ItemRenamedEventHandler(Object source, RenamedEventArgs e)
        {
            if (!RefreshEnabled)
            {
                refreshTreeView = true;
                return;
            }

            if (this.InvokeRequired)
            {
                this.Invoke(new RenamedEventHandler(ItemRenamedEventHandler), new object[] { source, e });
                return;
            }

            TreeNode FoundTreeNode = FindTreeNode(e.OldFullPath);
            if (FoundTreeNode != null && FoundTreeNode is ITemplateTreeNode)
            {
                ((ITemplateTreeNode)FoundTreeNode).Refresh(e.FullPath);
                // A plain file's extension may have changed with the rename, so its icon is looked
                // up again.
                if (FoundTreeNode is FileInfoTreeNode)
                {
                    FileInfoTreeNode fileNode = FoundTreeNode as FileInfoTreeNode;

                    int iImageIndex = GetFileInfoIcon(fileNode.FileInfo);
                    fileNode.ImageIndex = iImageIndex;
                    fileNode.SelectedImageIndex = iImageIndex;
                }
            }
            else 
                refreshTreeView = true;
		}

		/// <summary>
		/// Runs on the UI thread, so Invoke here runs RefreshFolders synchronously. The flag is
		/// cleared only after the rebuild and stays set while paused, so the rebuild happens on the
		/// first tick after resuming.
		/// </summary>
		private void RefreshTimer_Tick(object source, System.EventArgs e)
		{
			if (refreshTreeView && RefreshEnabled)
			{
			    this.Invoke(new MethodInvoker(RefreshFolders));
				refreshTreeView = false;
			}
		}

        /// <summary>
        /// Cleared by PauseWatchingFolders and restored by ResumeWatchingFolders; the watcher
        /// handlers and the timer both consult it.
        /// </summary>
        public bool RefreshEnabled
        {
            get
            {
                return refreshEnabled;
            }
            set
            {
                refreshEnabled = value;
            }
        }

		/// <summary>
		/// Depth-first search from each root; returns the first match or null. Root folder nodes
		/// themselves are never compared, only their descendants.
		/// </summary>
		private TreeNode FindTreeNode(string path)
		{
			for (int index = 0; index < CodeTemplateExplorerTreeView.Nodes.Count; index++)
			{
				TreeNode foundTreeNode = FindTreeNode(CodeTemplateExplorerTreeView.Nodes[index], path);

				if (foundTreeNode != null)
					return foundTreeNode;
			}

			return null;
		}

        /// <summary>
        /// Matches template nodes by CodeTemplateInfo.FullPath and file nodes by FileInfo.FullName,
        /// ignoring case. Nodes of other types, such as target-language groups, are searched
        /// through but never returned.
        /// </summary>
        private TreeNode FindTreeNode(TreeNode parentTreeNode, string path)
        {
            for (int index = 0; index < parentTreeNode.Nodes.Count; index++)
            {
            	CodeTemplateInfoTreeNode FoundCodeTemplateInfoTreeNode = parentTreeNode.Nodes[index] as CodeTemplateInfoTreeNode;

				if (FoundCodeTemplateInfoTreeNode != null)
				{
					if (string.Compare(FoundCodeTemplateInfoTreeNode.CodeTemplateInfo.FullPath, path, true) == 0)
						return FoundCodeTemplateInfoTreeNode;
				}

            	FileInfoTreeNode fileInfoTreeNode = parentTreeNode.Nodes[index] as FileInfoTreeNode;	

				if (fileInfoTreeNode != null)
				{
					if (string.Compare(fileInfoTreeNode.FileInfo.FullName, path, true) == 0)
						return fileInfoTreeNode;
				}

                if (parentTreeNode.Nodes[index].Nodes.Count > 0)
                {
                    TreeNode foundTreeNode = FindTreeNode(parentTreeNode.Nodes[index], path);

                    if (foundTreeNode != null)
                        return foundTreeNode;
                }
            }
			return null;
        }

		#endregion

		#region Component Designer generated code
		/// <summary> 
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			// The two image lists were created with the components container, so disposing it
			// releases them as well.
			if( disposing )
			{
				if (components != null) 
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Component Designer generated code
		/// <summary> 
		/// Required method for Designer support - do not modify 
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
            this.components = new System.ComponentModel.Container();
            ResourceManager resources = new System.Resources.ResourceManager(typeof(CodeTemplateExplorerControl));
            this.CodeTemplateExplorerToolBar = new System.Windows.Forms.ToolBar();
            this.toolBarButtonConfigureFolders = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonWatcherEnabled = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonTopMost = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonSeperator2 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonFolderView = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonTargetLanguageView = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonSeperator1 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButton512 = new System.Windows.Forms.ToolBarButton();
            this.toolBarButtonAbout = new System.Windows.Forms.ToolBarButton();
            this.CodeTemplateIconImageList = new System.Windows.Forms.ImageList(this.components);
            this.CodeTemplateExplorerContextMenu = new System.Windows.Forms.ContextMenu();
            this.contextMenuPreviewTemplate = new System.Windows.Forms.MenuItem();
            this.contextMenuEdit = new System.Windows.Forms.MenuItem();
            this.contextMenuCodeBehindEdit = new System.Windows.Forms.MenuItem();
            this.contextMenuCode = new System.Windows.Forms.MenuItem();
            this.contextMenuCodeTemplateFolderAddNewCSharpTemplate = new System.Windows.Forms.MenuItem();
            this.contextMenuCodeTemplateFolderAddNewVBTemplate = new System.Windows.Forms.MenuItem();
            this.contextMenuCodeTemplateFolderAddNewJSTemplate = new System.Windows.Forms.MenuItem();
            this.contextMenuCodeTemplateFolderAddNewCodeTemplate = new System.Windows.Forms.MenuItem();
            this.menuItem2 = new System.Windows.Forms.MenuItem();
            this.contextMenuCodeTemplateFolderAddNewFile = new System.Windows.Forms.MenuItem();
            this.contextMenuCodeTemplateFolderAddNewFolder = new System.Windows.Forms.MenuItem();
            this.contextMenuRefresh = new System.Windows.Forms.MenuItem();
            this.contextMenuDelete = new System.Windows.Forms.MenuItem();
            this.contextMenuRename = new System.Windows.Forms.MenuItem();
            this.contextMenuRemoveFromTemplatesFolderObject = new System.Windows.Forms.MenuItem();
            this.contextMenuRemoveFromTemplatesFolderObjectName = new System.Windows.Forms.MenuItem();
            this.contextMenuRemoveFromTemplatesFolderObjectExtension = new System.Windows.Forms.MenuItem();
            this.contextMenuRemoveFromTemplatesFolderFile = new System.Windows.Forms.MenuItem();
            this.contextMenuRemoveFromTemplatesFolderFileName = new System.Windows.Forms.MenuItem();
            this.contextMenuRemoveFromTemplatesFolderFileExtension = new System.Windows.Forms.MenuItem();
            this.contextMenuCodeTemplateFolderToggleSubFolders = new System.Windows.Forms.MenuItem();
            this.CodeTemplateExplorerTreeViewImageList = new System.Windows.Forms.ImageList(this.components);
            this.panel1 = new System.Windows.Forms.Panel();
            this.CodeTemplateExplorerTreeView = new System.Windows.Forms.TreeView();
            this.panel1.SuspendLayout();
            this.SuspendLayout();
            // 
            // CodeTemplateExplorerToolBar
            // 
            this.CodeTemplateExplorerToolBar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
            this.CodeTemplateExplorerToolBar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
                                                                                                            this.toolBarButtonConfigureFolders,
                                                                                                            this.toolBarButtonWatcherEnabled,
                                                                                                            this.toolBarButtonTopMost,
                                                                                                            this.toolBarButtonSeperator2,
                                                                                                            this.toolBarButtonFolderView,
                                                                                                            this.toolBarButtonTargetLanguageView,
                                                                                                            this.toolBarButtonSeperator1,
                                                                                                            this.toolBarButton512,
                                                                                                            this.toolBarButtonAbout});
            this.CodeTemplateExplorerToolBar.Divider = false;
            this.CodeTemplateExplorerToolBar.DropDownArrows = true;
            this.CodeTemplateExplorerToolBar.ImageList = this.CodeTemplateIconImageList;
            this.CodeTemplateExplorerToolBar.Location = new System.Drawing.Point(0, 0);
            this.CodeTemplateExplorerToolBar.Name = "CodeTemplateExplorerToolBar";
            this.CodeTemplateExplorerToolBar.ShowToolTips = true;
            this.CodeTemplateExplorerToolBar.Size = new System.Drawing.Size(272, 26);
            this.CodeTemplateExplorerToolBar.TabIndex = 0;
            this.CodeTemplateExplorerToolBar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.CodeTemplateExplorerToolBar_ButtonClick);
            // 
            // toolBarButtonConfigureFolders
            // 
            this.toolBarButtonConfigureFolders.ImageIndex = 0;
            this.toolBarButtonConfigureFolders.Tag = "Configure Folders";
            this.toolBarButtonConfigureFolders.ToolTipText = "Templates Directories";
            // 
            // toolBarButtonWatcherEnabled
            // 
            this.toolBarButtonWatcherEnabled.ImageIndex = 1;
            this.toolBarButtonWatcherEnabled.Tag = "Watcher";
            this.toolBarButtonWatcherEnabled.ToolTipText = "Watcher";
            // 
            // toolBarButtonTopMost
            // 
            this.toolBarButtonTopMost.ImageIndex = 2;
            this.toolBarButtonTopMost.Style = System.Windows.Forms.ToolBarButtonStyle.ToggleButton;
            this.toolBarButtonTopMost.Tag = "TopMost";
            this.toolBarButtonTopMost.ToolTipText = "Always On Top";
            this.toolBarButtonTopMost.Visible = false;
            // 
            // toolBarButtonSeperator2
            // 
            this.toolBarButtonSeperator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // toolBarButtonFolderView
            // 
            this.toolBarButtonFolderView.ImageIndex = 3;
            this.toolBarButtonFolderView.Pushed = true;
            this.toolBarButtonFolderView.Tag = "Folder Structure";
            this.toolBarButtonFolderView.ToolTipText = "Folder Structure";
            // 
            // toolBarButtonTargetLanguageView
            // 
            this.toolBarButtonTargetLanguageView.ImageIndex = 4;
            this.toolBarButtonTargetLanguageView.Tag = "Target Language Layout";
            this.toolBarButtonTargetLanguageView.ToolTipText = "Target Language Layout";
            // 
            // toolBarButtonSeperator1
            // 
            this.toolBarButtonSeperator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
            // 
            // toolBarButton512
            // 
            this.toolBarButton512.ImageIndex = 7;
            this.toolBarButton512.Tag = "Editor Selection";
            this.toolBarButton512.ToolTipText = "Set Editor Selection";
            // 
            // toolBarButtonAbout
            // 
            this.toolBarButtonAbout.ImageIndex = 6;
            this.toolBarButtonAbout.Tag = "About";
            this.toolBarButtonAbout.ToolTipText = "About CodeSmith";
            // 
            // CodeTemplateIconImageList
            // 
            this.CodeTemplateIconImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.CodeTemplateIconImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("CodeTemplateIconImageList.ImageStream")));
            this.CodeTemplateIconImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // CodeTemplateExplorerContextMenu
            // 
            this.CodeTemplateExplorerContextMenu.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                                            this.contextMenuPreviewTemplate,
                                                                                                            this.contextMenuEdit,
                                                                                                            this.contextMenuCodeBehindEdit,
                                                                                                            this.contextMenuCode,
                                                                                                            this.contextMenuRefresh,
                                                                                                            this.contextMenuDelete,
                                                                                                            this.contextMenuRename,
                                                                                                            this.contextMenuRemoveFromTemplatesFolderObject,
                                                                                                            this.contextMenuRemoveFromTemplatesFolderFile,
                                                                                                            this.contextMenuCodeTemplateFolderToggleSubFolders});
            // 
            // contextMenuPreviewTemplate
            // 
            this.contextMenuPreviewTemplate.Index = 0;
            this.contextMenuPreviewTemplate.Text = "Preview Template";
            this.contextMenuPreviewTemplate.Click += new System.EventHandler(this.contextMenuPreviewTemplate_Click);
            // 
            // contextMenuEdit
            // 
            this.contextMenuEdit.Index = 1;
            this.contextMenuEdit.Text = "Edit";
            this.contextMenuEdit.Click += new System.EventHandler(this.contextMenuEdit_Click);
            // 
            // contextMenuCodeBehindEdit
            // 
            this.contextMenuCodeBehindEdit.Index = 2;
            this.contextMenuCodeBehindEdit.Text = "Edit CodeBehind";
            this.contextMenuCodeBehindEdit.Click += new System.EventHandler(this.contextMenuCodeBehindEdit_Click);
            // 
            // contextMenuCode
            // 
            this.contextMenuCode.Index = 3;
            this.contextMenuCode.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                            this.contextMenuCodeTemplateFolderAddNewCSharpTemplate,
                                                                                            this.contextMenuCodeTemplateFolderAddNewVBTemplate,
                                                                                            this.contextMenuCodeTemplateFolderAddNewJSTemplate,
                                                                                            this.contextMenuCodeTemplateFolderAddNewCodeTemplate,
                                                                                            this.menuItem2,
                                                                                            this.contextMenuCodeTemplateFolderAddNewFile,
                                                                                            this.contextMenuCodeTemplateFolderAddNewFolder});
            this.contextMenuCode.Text = "New Item";
            // 
            // contextMenuCodeTemplateFolderAddNewCSharpTemplate
            // 
            this.contextMenuCodeTemplateFolderAddNewCSharpTemplate.Index = 0;
            this.contextMenuCodeTemplateFolderAddNewCSharpTemplate.Text = "Add New CSharp Template";
            this.contextMenuCodeTemplateFolderAddNewCSharpTemplate.Click += new System.EventHandler(this.contextMenuCSharpTemplate_Click);
            // 
            // contextMenuCodeTemplateFolderAddNewVBTemplate
            // 
            this.contextMenuCodeTemplateFolderAddNewVBTemplate.Index = 1;
            this.contextMenuCodeTemplateFolderAddNewVBTemplate.Text = "Add New VB.Net Template";
            this.contextMenuCodeTemplateFolderAddNewVBTemplate.Click += new System.EventHandler(this.contextMenuVBTemplate_Click);
            // 
            // contextMenuCodeTemplateFolderAddNewJSTemplate
            // 
            this.contextMenuCodeTemplateFolderAddNewJSTemplate.Index = 2;
            this.contextMenuCodeTemplateFolderAddNewJSTemplate.Text = "Add New JScript Template";
            this.contextMenuCodeTemplateFolderAddNewJSTemplate.Click += new System.EventHandler(this.contextMenuJSTemplate_Click);
            // 
            // contextMenuCodeTemplateFolderAddNewCodeTemplate
            // 
            this.contextMenuCodeTemplateFolderAddNewCodeTemplate.Index = 3;
            this.contextMenuCodeTemplateFolderAddNewCodeTemplate.Text = "Add New Code Template";
            this.contextMenuCodeTemplateFolderAddNewCodeTemplate.Click += new System.EventHandler(this.contextMenuCodeTemplateFolderAddNewCodeTemplate_Click);
            // 
            // menuItem2
            // 
            this.menuItem2.Index = 4;
            this.menuItem2.Text = "-";
            // 
            // contextMenuCodeTemplateFolderAddNewFile
            // 
            this.contextMenuCodeTemplateFolderAddNewFile.Index = 5;
            this.contextMenuCodeTemplateFolderAddNewFile.Text = StringDecryptor.Decrypt("ᒏᒷᓎᓠᒉᒯᓒᓕᓎ");
            this.contextMenuCodeTemplateFolderAddNewFile.Click += new System.EventHandler(this.contextMenuCode_Click);
            // 
            // contextMenuCodeTemplateFolderAddNewFolder
            // 
            this.contextMenuCodeTemplateFolderAddNewFolder.Index = 6;
            this.contextMenuCodeTemplateFolderAddNewFolder.Text = "Add New CodeTemplate Folder";
            this.contextMenuCodeTemplateFolderAddNewFolder.Click += new System.EventHandler(this.contextMenuCodeTemplateFolderAddNewFolder_Click);
            // 
            // contextMenuRefresh
            // 
            this.contextMenuRefresh.Index = 4;
            this.contextMenuRefresh.Text = "Refresh";
            this.contextMenuRefresh.Click += new System.EventHandler(this.contextMenuRefresh_Click);
            // 
            // contextMenuDelete
            // 
            this.contextMenuDelete.Index = 5;
            this.contextMenuDelete.Text = "Delete";
            this.contextMenuDelete.Click += new System.EventHandler(this.contextMenuDelete_Click);
            // 
            // contextMenuRename
            // 
            this.contextMenuRename.Index = 6;
            this.contextMenuRename.Text = "Rename";
            this.contextMenuRename.Click += new System.EventHandler(this.contextMenuRename_Click);
            // 
            // contextMenuRemoveFromTemplatesFolderObject
            // 
            this.contextMenuRemoveFromTemplatesFolderObject.Index = 7;
            this.contextMenuRemoveFromTemplatesFolderObject.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                                    this.contextMenuRemoveFromTemplatesFolderObjectName,
                                                                                                    this.contextMenuRemoveFromTemplatesFolderObjectExtension});
            this.contextMenuRemoveFromTemplatesFolderObject.Text = "*";
            this.contextMenuRemoveFromTemplatesFolderObject.Click += new System.EventHandler(this.contextMenuRemoveFromTemplatesFolderObject_Click);
            // 
            // contextMenuRemoveFromTemplatesFolderObjectName
            // 
            this.contextMenuRemoveFromTemplatesFolderObjectName.Index = 0;
            this.contextMenuRemoveFromTemplatesFolderObjectName.Text = StringDecryptor.Decrypt("ᓏᓒᓕᓎᓗᓊᓖᓎᒗᓝᓡᓝ");
            this.contextMenuRemoveFromTemplatesFolderObjectName.Click += new System.EventHandler(this.removeFromTemplatesFolderObjectMenuItem_Click);
            // 
            // contextMenuRemoveFromTemplatesFolderObjectExtension
            // 
            this.contextMenuRemoveFromTemplatesFolderObjectExtension.Index = 1;
            this.contextMenuRemoveFromTemplatesFolderObjectExtension.Text = StringDecryptor.Decrypt("ᒓᒗᓝᓡᓝ");
            this.contextMenuRemoveFromTemplatesFolderObjectExtension.Click += new System.EventHandler(this.removeFromTemplatesFolderFileMenuItem_Click);
            // 
            // contextMenuRemoveFromTemplatesFolderFile
            // 
            this.contextMenuRemoveFromTemplatesFolderFile.Index = 8;
            this.contextMenuRemoveFromTemplatesFolderFile.MenuItems.AddRange(new System.Windows.Forms.MenuItem[] {
                                                                                                    this.contextMenuRemoveFromTemplatesFolderFileName,
                                                                                                    this.contextMenuRemoveFromTemplatesFolderFileExtension});
            this.contextMenuRemoveFromTemplatesFolderFile.Text = "*.";
            this.contextMenuRemoveFromTemplatesFolderFile.Click += new System.EventHandler(this.contextMenuRemoveFromTemplatesFolderFile_Click);
            // 
            // contextMenuRemoveFromTemplatesFolderFileName
            // 
            this.contextMenuRemoveFromTemplatesFolderFileName.Index = 0;
            this.contextMenuRemoveFromTemplatesFolderFileName.Text = StringDecryptor.Decrypt("ᓏᓒᓕᓎᓗᓊᓖᓎᒗᓝᓡᓝ");
            this.contextMenuRemoveFromTemplatesFolderFileName.Click += new System.EventHandler(this.removeFromAllFoldersObjectMenuItem_Click);
            // 
            // contextMenuRemoveFromTemplatesFolderFileExtension
            // 
            this.contextMenuRemoveFromTemplatesFolderFileExtension.Index = 1;
            this.contextMenuRemoveFromTemplatesFolderFileExtension.Text = StringDecryptor.Decrypt("ᒓᒗᓝᓡᓝ");
            this.contextMenuRemoveFromTemplatesFolderFileExtension.Click += new System.EventHandler(this.removeFromAllFoldersFileMenuItem_Click);
            // 
            // contextMenuCodeTemplateFolderToggleSubFolders
            // 
            this.contextMenuCodeTemplateFolderToggleSubFolders.Checked = true;
            this.contextMenuCodeTemplateFolderToggleSubFolders.Index = 9;
            this.contextMenuCodeTemplateFolderToggleSubFolders.Text = "Show Sub Folders";
            this.contextMenuCodeTemplateFolderToggleSubFolders.Click += new System.EventHandler(this.contextMenuCodeTemplateFolderToggleSubFolders_Click);
            // 
            // CodeTemplateExplorerTreeViewImageList
            // 
            this.CodeTemplateExplorerTreeViewImageList.ImageSize = new System.Drawing.Size(16, 16);
            this.CodeTemplateExplorerTreeViewImageList.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("CodeTemplateExplorerTreeViewImageList.ImageStream")));
            this.CodeTemplateExplorerTreeViewImageList.TransparentColor = System.Drawing.Color.Transparent;
            // 
            // panel1
            // 
            this.panel1.BackColor = System.Drawing.SystemColors.ControlDark;
            this.panel1.Controls.Add(this.CodeTemplateExplorerTreeView);
            this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
            this.panel1.Location = new System.Drawing.Point(0, 26);
            this.panel1.Name = "panel1";
            this.panel1.Size = new System.Drawing.Size(272, 334);
            this.panel1.TabIndex = 2;
            // 
            // CodeTemplateExplorerTreeView
            // 
            this.CodeTemplateExplorerTreeView.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
                                                                                                | System.Windows.Forms.AnchorStyles.Left) 
                                                                                                | System.Windows.Forms.AnchorStyles.Right)));
            this.CodeTemplateExplorerTreeView.BorderStyle = System.Windows.Forms.BorderStyle.None;
            this.CodeTemplateExplorerTreeView.ContextMenu = this.CodeTemplateExplorerContextMenu;
            this.CodeTemplateExplorerTreeView.ImageList = this.CodeTemplateExplorerTreeViewImageList;
            this.CodeTemplateExplorerTreeView.LabelEdit = true;
            this.CodeTemplateExplorerTreeView.Location = new System.Drawing.Point(1, 1);
            this.CodeTemplateExplorerTreeView.Name = "CodeTemplateExplorerTreeView";
            this.CodeTemplateExplorerTreeView.Nodes.AddRange(new System.Windows.Forms.TreeNode[] {
                                                                                                     new System.Windows.Forms.TreeNode("Template Folders", new System.Windows.Forms.TreeNode[] {
                                                                                                                                                                                									new System.Windows.Forms.TreeNode("Template Folder 1", 2, 2),
                                                                                                                                                                                									new System.Windows.Forms.TreeNode("Template Folder 2", 2, 2),
                                                                                                                                                                                									new System.Windows.Forms.TreeNode("Template Folder 3", 1, 1, new System.Windows.Forms.TreeNode[] {
                                                                                                                                                                                																																		  new System.Windows.Forms.TreeNode("Sub Folder 1", 2, 2),
                                                                                                                                                                                																																		  new System.Windows.Forms.TreeNode("Sub Folder 2", 2, 2)})})});
            this.CodeTemplateExplorerTreeView.Size = new System.Drawing.Size(270, 332);
            this.CodeTemplateExplorerTreeView.TabIndex = 2;
            this.CodeTemplateExplorerTreeView.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CodeTemplateExplorerControl_KeyDown);
            this.CodeTemplateExplorerTreeView.MouseDown += new System.Windows.Forms.MouseEventHandler(this.codeTemplateTreeView_MouseDown);
            this.CodeTemplateExplorerTreeView.AfterExpand += new System.Windows.Forms.TreeViewEventHandler(this.CodeTemplateExplorerTreeView_AfterExpand);
            this.CodeTemplateExplorerTreeView.AfterCollapse += new System.Windows.Forms.TreeViewEventHandler(this.CodeTemplateExplorerTreeView_AfterCollapse);
            this.CodeTemplateExplorerTreeView.DoubleClick += new System.EventHandler(this.CodeTemplateExplorerTreeView_DoubleClick);
            this.CodeTemplateExplorerTreeView.AfterLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.codeTemplateTreeView_AfterLabelEdit);
            this.CodeTemplateExplorerTreeView.MouseMove += new System.Windows.Forms.MouseEventHandler(this.codeTemplateTreeView_MouseMove);
            this.CodeTemplateExplorerTreeView.ItemDrag += new System.Windows.Forms.ItemDragEventHandler(this.CodeTemplateExplorerTreeView_ItemDrag);
            this.CodeTemplateExplorerTreeView.BeforeLabelEdit += new System.Windows.Forms.NodeLabelEditEventHandler(this.CodeTemplateExplorerTreeView_BeforeLabelEdit);
            // 
            // CodeTemplateExplorerControl
            // 
            this.Controls.Add(this.panel1);
            this.Controls.Add(this.CodeTemplateExplorerToolBar);
            this.Name = "CodeTemplateExplorerControl";
            this.Size = new System.Drawing.Size(272, 360);
            this.Load += new System.EventHandler(this.CodeTemplateExplorerControl_Load);
            this.panel1.ResumeLayout(false);
            this.ResumeLayout(false);
		}
		#endregion

		#endregion

		#region ToolBar Event Handling

		/// <summary>
		/// Dispatches on the button's Tag string, so the Tag values set in InitializeComponent must
		/// match these case labels exactly; a Tag with no case does nothing.
		/// </summary>
		private void CodeTemplateExplorerToolBar_ButtonClick(object sender, ToolBarButtonClickEventArgs e)
		{
		    switch(e.Button.Tag.ToString())
			{
				case "Configure Folders":
                {
					FolderBrowserDialog browserDialog = new FolderBrowserDialog();
					// Cancelling the dialog leaves the configuration and tree unchanged.
					DialogResult dialogResult = browserDialog.ShowDialog(this.ParentForm);
					
					if (dialogResult == DialogResult.OK)
					{
						this.Cursor = Cursors.WaitCursor;
						try
						{
							// The folder is added to the configuration, the tree is rebuilt to
							// show it, and only then is the configuration saved.
							this.Configuration.TemplateFolders.Add(new CodeTemplateFolderInfo(browserDialog.SelectedPath, true));
                        
							RefreshFolders_Internal();
						
							SaveConfiguration();
						}
						finally
						{
							this.Cursor = Cursors.Default;
						}
					}
					
                    break;
                }
                case "Watcher":
                {
					// Only forces an immediate full rebuild with a wait cursor; it does not turn
					// watching on or off.
					RefreshFolders();
                    break;
                }
                case "TopMost":
                {
					// Reads the toggle button's Pushed state and applies it to the parent form and
					// the configuration, then saves.
					this.ParentForm.TopMost = toolBarButtonTopMost.Pushed;
					this.Configuration.TopMost = toolBarButtonTopMost.Pushed;
                    SaveConfiguration();
                    break;
                }
				case "Target Language Layout":
                {
					this.Cursor = Cursors.WaitCursor;
					try
					{
						// Both buttons are set explicitly because they are not a toggle group;
						// RefreshFolders_Internal reads the Folder button to pick the layout, so
						// this must happen before the rebuild.
						toolBarButtonTargetLanguageView.Pushed = true;
						toolBarButtonFolderView.Pushed = false;

						RefreshFolders_Internal();
					
						SaveConfiguration();
					}
					finally
					{
						this.Cursor = Cursors.Default;
					}

					break;
                }
				case "Folder Structure":
                {
					this.Cursor = Cursors.WaitCursor;
					try
					{
						// Mirror of the target-language case: set the buttons first, then rebuild
						// and save.
						toolBarButtonTargetLanguageView.Pushed = false;
						toolBarButtonFolderView.Pushed = true;

						RefreshFolders_Internal();
					
						SaveConfiguration();
					}
					finally
					{
						this.Cursor = Cursors.Default;
					}

                    break;
                }
                case "Editor Selection":
                {
                    // Cancelling leaves the setting alone. The chosen path is matched
                    // case-insensitively after trimming; picking codesmithide.exe clears the
                    // setting so the default editor is used, while any other executable is stored
                    // as given.
                    OpenFileDialog VBOpenFileDialog = new OpenFileDialog();
                    VBOpenFileDialog.InitialDirectory = AppDomain.CurrentDomain.BaseDirectory;
                    VBOpenFileDialog.Filter = "Executable Files (*.exe)|*.exe" ;
                    if (VBOpenFileDialog.ShowDialog() != DialogResult.Cancel)
                    {
                        if (VBOpenFileDialog.FileName.ToLower().Trim().IndexOf("codesmithide.exe") >= 0)
                        {
                            Configuration.EditApplication = string.Empty;
                        }
                        else
                        {
                            Configuration.EditApplication = VBOpenFileDialog.FileName;
                        }
                        Configuration.Save();
                    }
                    break;
                }

                case "About":
                {
                    // Shown modally with this control as owner.
                    About aboutDialog = new About();
                    aboutDialog.ShowDialog(this);
                    break;
                }
			}
		}
		/// <summary>
		/// Public wrapper that shows a wait cursor around a full rebuild; the finally restores the
		/// cursor even if the rebuild throws.
		/// </summary>
		public void RefreshFolders()
		{
		    try
		    {
		        this.Cursor = Cursors.WaitCursor;
		        RefreshFolders_Internal();
		    }
		    finally
		    {
		        this.Cursor = Cursors.Default;
		    }
		}
		#endregion

		#region Code Template Folder Loading

		/// <summary>
		/// Clears all nodes and watchers, then for each configured folder adds its watcher (if
		/// watching), adds the root node, fills it in the current layout, and expands it if it was
		/// saved expanded. Expanding comes last so the node already has children.
		/// </summary>
		private void RefreshFolders_Internal()
		{
			CodeTemplateExplorerTreeView.Nodes.Clear();
			RemoveWatchCodeTemplateDirectories();
			
			for(int index = 0; index < Configuration.TemplateFolders.Count; index++)
			{
				CodeTemplateFolderInfo codeTemplateFolder = (CodeTemplateFolderInfo)Configuration.TemplateFolders[index];
				CodeTemplateFolderTreeNode codeTemplateFolderTreeNode = new CodeTemplateFolderTreeNode(codeTemplateFolder);

				if(WatchForChanges) AddWatchCodeTemplateDirectory(codeTemplateFolder.DirectoryName, codeTemplateFolder.IncludeSubFolders);		

				CodeTemplateExplorerTreeView.Nodes.Add(codeTemplateFolderTreeNode);

				if(toolBarButtonFolderView.Pushed)
					FolderView(codeTemplateFolderTreeNode, codeTemplateFolderTreeNode.CodeTemplateFolderInfo.DirectoryName, codeTemplateFolderTreeNode.CodeTemplateFolderInfo.IncludeSubFolders, codeTemplateFolder);
				else
					TargetLanguageView(codeTemplateFolderTreeNode);

				if (codeTemplateFolder.Expanded)
					codeTemplateFolderTreeNode.Expand();
			}
		}

        /// <summary>
        /// Collects distinct target languages in first-seen order and builds one group node per
        /// language, then files each template under it. Templates in languages C#, VB, C# give
        /// groups [C#, VB] holding two and one templates. A missing directory leaves the root
        /// empty; exclusion lists are consulted only by FolderView.
        /// </summary>
        private void TargetLanguageView(CodeTemplateFolderTreeNode parentNode)
        {
			string path = parentNode.CodeTemplateFolderInfo.DirectoryName;

			if (Directory.Exists(path)) 
			{
				CodeSmith.Engine.CodeTemplateInfo [] codeTemplates = CodeSmith.Engine.CodeTemplateInfo.GetCodeTemplateInfoByDirectory(path, parentNode.CodeTemplateFolderInfo.IncludeSubFolders);

				ArrayList arrayList = new ArrayList();

				for(int index = 0; index < codeTemplates.Length; index++)
				{
					if (!arrayList.Contains(codeTemplates[index].TargetLanguage))
						arrayList.Add(codeTemplates[index].TargetLanguage);
				}

				for(int count = 0; count < arrayList.Count; count++)
				{
					// Group nodes are plain TreeNodes with image 1, so MouseDown treats them as
					// the fallback case and hides every menu item.
					TreeNode treeNode = new TreeNode((string)arrayList[count], 1, 1);
					treeNode.Tag = "Folder";
					parentNode.Nodes.Add(treeNode);

					for(int index = 0; index < codeTemplates.Length; index++)
					{
						if (codeTemplates[index].TargetLanguage == (string)arrayList[count])
						{
							treeNode.Nodes.Add(new CodeTemplateInfoTreeNode(codeTemplates[index]));
						}
					}
				}
			}
        }

        /// <summary>
        /// Fills parentNode from a directory on disk. Children are cleared first, which lets the
        /// Refresh menu rebuild a single DirectoryNode in place. Subdirectories come before files,
        /// hidden and excluded items are skipped, and subdirectories are walked only when
        /// recurseFolders is set.
        /// </summary>
        private void FolderView(TreeNode parentNode, string path, bool recurseFolders, CodeTemplateFolderInfo codeTemplateFolder)
        {
			if (Directory.Exists(path)) 
			{
				parentNode.Nodes.Clear();

				//Directories first
				string [] directories = Directory.GetDirectories(path);

				if (recurseFolders)
				{
					for(int index = 0; index < directories.Length; index++)
					{
						DirectoryInfo directoryInfo = new DirectoryInfo(directories[index]);

						if ((directoryInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden && 
							!codeTemplateFolder.IsItemExcluded(directories[index]))
						{
							DirectoryNode directoryNode = new DirectoryNode(directories[index], codeTemplateFolder);

							parentNode.Nodes.Add(directoryNode);
							// Recursion fills the subdirectory before its saved expansion state is
							// restored, so expanding shows its contents.
							FolderView(directoryNode, directories[index], recurseFolders, codeTemplateFolder);
                    
							if (codeTemplateFolder.IsSubFolderExpanded(directories[index]))
								directoryNode.Expand();
						}
					}
				}

				string [] files = Directory.GetFiles(path);

				for(int index = 0; index < files.Length; index++)
				{
					FileInfo fileInfo = new FileInfo(files[index]);

                    if ((fileInfo.Attributes & FileAttributes.Hidden) != FileAttributes.Hidden && 
						!codeTemplateFolder.IsItemExcluded(files[index]))
					{
						// The extension check ignores case: .cst and .CST both become template
						// nodes; other files appear only with ShowAllFiles.
						if (string.Compare(fileInfo.Extension,".cst",true) == 0)
						{
							CodeSmith.Engine.CodeTemplateInfo info = new CodeSmith.Engine.CodeTemplateInfo(files[index]);
							parentNode.Nodes.Add(new CodeTemplateInfoTreeNode(info));
						}
						else if (ShowAllFiles)
						{
							int ImageIndex = GetFileInfoIcon(fileInfo);
							parentNode.Nodes.Add(new FileInfoTreeNode(fileInfo, ImageIndex));
						}
					}
				}
			}
        }

		/// <summary>
		/// Returns a cached index when the lower-case extension was seen before. Otherwise it asks
		/// the shell for this file's small icon, appends it to the tree image list and caches the
		/// new index: with five images, the first .txt file gets index 5 and later .TXT files reuse
		/// it.
		/// </summary>
		private int GetFileInfoIcon(FileInfo fileInfo)
		{
			if (FileIconsTable.Contains(fileInfo.Extension.ToLower()))
				return (int)FileIconsTable [ fileInfo.Extension.ToLower()];
			
			FileEntry shellFileInfo;

			shellFileInfo = new FileEntry();
            
			try {
			ShellInterop.SHGetFileInfo( fileInfo.FullName, 0, ref shellFileInfo, (uint)Marshal.SizeOf( shellFileInfo ), 
				SHGFI_ICON | SHGFI_SMALLICON );
			} catch (TypeLoadException) { shellFileInfo.Context = SystemIcons.WinLogo.Handle; } // Mono has no shell32: one icon for all files

			// Wraps the shell's icon handle in an Icon so it can be copied into the image list.
			Icon icon = System.Drawing.Icon.FromHandle(shellFileInfo.Context);

			CodeTemplateExplorerTreeViewImageList.Images.Add(icon);
			
			// The image just added is the last one, so its index is Count - 1.
			int imageIndex = CodeTemplateExplorerTreeViewImageList.Images.Count - 1;
			FileIconsTable.Add(fileInfo.Extension.ToLower(),imageIndex);
			return imageIndex;
		}

		/// <summary>
		/// Shrinking the width to 5 and restoring it forces a resize, which makes the tree
		/// recompute its scroll bars.
		/// </summary>
		public void ScrollBarFix()
		{
			int width = this.Width;
			this.Width = 5;
			this.Width = width;
		}

		#endregion

		#region TreeView Event Handling

		/// <summary>
		/// Loads configuration first so the view buttons are set before the first rebuild, then
		/// hooks the parent form's Closing to save settings. The tooltip is created here, after the
		/// tree is filled.
		/// </summary>
		private void CodeTemplateExplorerControl_Load(object sender, System.EventArgs e)
		{
            LoadConfiguration();
			RefreshFolders_Internal();
			ScrollBarFix();
			
			if(this.ParentForm != null)
			{
				this.ParentForm.Closing += new CancelEventHandler(ParentForm_Closing);
			}
			
			CodeTemplateExplorerToolTip = new ToolTip();
			CodeTemplateExplorerToolTip.InitialDelay = 300;
			CodeTemplateExplorerToolTip.ReshowDelay = 0;
		}

		/// <summary>
		/// Only template nodes can be dragged, and only as a copy wrapped in
		/// CodeTemplateDataObject.
		/// </summary>
		private void CodeTemplateExplorerTreeView_ItemDrag(object sender, ItemDragEventArgs e)
		{
			if(e.Item is CodeTemplateInfoTreeNode)
			{
				CodeTemplateInfoTreeNode selectedTreeNode = (CodeTemplateInfoTreeNode)e.Item;

				CodeTemplateExplorerTreeView.DoDragDrop(new CodeTemplateDataObject(selectedTreeNode), DragDropEffects.Copy);
			}
		}

		/// <summary>
		/// Virtual so a host can replace what opening a template does. Shared by double-click and
		/// the Enter key; selections that aren't templates are ignored.
		/// </summary>
		public virtual void CodeTemplateDoubleClick()
		{
			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateInfoTreeNode) 
			{
				this.Cursor = Cursors.WaitCursor;
				try
				{
					CodeTemplateInfoTreeNode codeTemplateInfoTreeNode = (CodeTemplateInfoTreeNode)CodeTemplateExplorerTreeView.SelectedNode;
					CodeTemplateGenerator generateControl = new CodeTemplateGenerator(codeTemplateInfoTreeNode.CodeTemplateInfo);
					generateControl.Show();
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

		private void CodeTemplateExplorerTreeView_DoubleClick(object sender, System.EventArgs e)
		{
			CodeTemplateDoubleClick();
		}
		
		/// <summary>
		/// Performs the same action as CodeTemplateDoubleClick but is not routed through the
		/// virtual method, so an override does not affect this menu item.
		/// </summary>
		private void contextMenuPreviewTemplate_Click(object sender, System.EventArgs e)
		{
			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateInfoTreeNode) 
			{
				this.Cursor = Cursors.WaitCursor;
				try
				{
					CodeTemplateInfoTreeNode codeTemplateInfoTreeNode = (CodeTemplateInfoTreeNode)CodeTemplateExplorerTreeView.SelectedNode;
					CodeTemplateGenerator generateControl = new CodeTemplateGenerator(codeTemplateInfoTreeNode.CodeTemplateInfo);
					generateControl.Show();
				}
				finally
				{
					this.Cursor = Cursors.Default;
				}
			}
		}

        /// <summary>
        /// Uses the configured editor unless it is empty or the file no longer exists, then falls
        /// back to the default. The template path is wrapped in quotes so paths with spaces arrive
        /// as one argument; any failure to start is reported in a message box.
        /// </summary>
        public virtual void CodeTemplateEditClick()
        {
            if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateInfoTreeNode) 
			{
				string editApp = Configuration.EditApplication;

                if (editApp.Length == 0 || !File.Exists(editApp))
                {
                    editApp = Configuration.GetConfiguration().GetDefaultEditApplication();
                }

				try
				{
                    ICodeTemplateInfo codeTemplateInfo = ((CodeTemplateInfoTreeNode)CodeTemplateExplorerTreeView.SelectedNode).CodeTemplateInfo;
                    Process.Start(editApp, @"""" + codeTemplateInfo.FullPath + @"""");
				}
                catch
                {
                    MessageBox.Show(this, "Unable to start process using '" + editApp + "'.", "CodeSmith", MessageBoxButtons.OK, MessageBoxIcon.Error);				
                }
			}
        }

        /// <summary>
        /// Same editor choice as CodeTemplateEditClick. The argument is DirectoryName and
        /// CodeBehind joined directly, with no separator inserted here, then quoted.
        /// </summary>
        public virtual void CodeBehindEditClick()
        {
            if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateInfoTreeNode) 
			{
				string editApp = Configuration.EditApplication;

                if (editApp.Length == 0 || !File.Exists(editApp))
                {
                    editApp = Configuration.GetConfiguration().GetDefaultEditApplication();
                }

				try
				{
					ICodeTemplateInfo codeTemplateInfo = ((CodeTemplateInfoTreeNode)CodeTemplateExplorerTreeView.SelectedNode).CodeTemplateInfo;
					Process.Start(editApp, @"""" + codeTemplateInfo.DirectoryName + codeTemplateInfo.CodeBehind + @"""");
				}
                catch
                {
                    MessageBox.Show(this, "Unable to start process using '" + editApp + "'.", "CodeSmith", MessageBoxButtons.OK, MessageBoxIcon.Error);				
                }
			}
        }

        private void contextMenuEdit_Click(object sender, System.EventArgs e)
        {
            this.CodeTemplateEditClick();
        }

        private void contextMenuCodeBehindEdit_Click(object sender, System.EventArgs e)
        {
            this.CodeBehindEditClick();
        }

        /// <summary>
        /// Any mouse button selects the node under the pointer, so the context menu acts on that
        /// node. LabelEdit is enabled only when the node was already selected, so a second click on
        /// it starts a rename while a first click just selects. The menu items are then shown or
        /// hidden for the node type.
        /// </summary>
        private void codeTemplateTreeView_MouseDown(object sender, MouseEventArgs e)
        {
            TreeNode nodeAt = CodeTemplateExplorerTreeView.GetNodeAt(e.X, e.Y);
            if (nodeAt != null)
            {
                CodeTemplateExplorerTreeView.LabelEdit = CodeTemplateExplorerTreeView.SelectedNode == nodeAt;
                nodeAt.TreeView.SelectedNode = nodeAt;

                //The Context Menu
                if (nodeAt is CodeTemplateInfoTreeNode)
                {
                	CodeTemplateInfoTreeNode codeTemplateInfoTreeNode = nodeAt as CodeTemplateInfoTreeNode;

					CodeTemplateExplorerTreeView.ContextMenu = CodeTemplateExplorerContextMenu;
                    contextMenuPreviewTemplate.Visible = true;
                    contextMenuEdit.Visible = true;
                    
					// The codebehind item appears only when the template names a non-blank
					// codebehind file.
					if (((CodeTemplateInfoTreeNode)nodeAt).CodeTemplateInfo.CodeBehind.Trim().Length > 0)
						contextMenuCodeBehindEdit.Visible = true;
					else
						contextMenuCodeBehindEdit.Visible = false;

					contextMenuDelete.Visible = true;
					contextMenuRename.Visible = true;
                    contextMenuRefresh.Visible = false;
                    contextMenuCodeTemplateFolderToggleSubFolders.Visible = false;
                    contextMenuCode.Visible = false;
                    contextMenuRemoveFromTemplatesFolderObject.Visible = true;
                    contextMenuRemoveFromTemplatesFolderFile.Visible = true;
                    // Both exclusion submenus are rebuilt on each click with this template's file
                    // name, replacing whatever the previous node left there.
                    contextMenuRemoveFromTemplatesFolderObject.MenuItems.Clear();
                    contextMenuRemoveFromTemplatesFolderObject.MenuItems.Add(new MenuItem(codeTemplateInfoTreeNode.CodeTemplateInfo.FileName,new EventHandler(removeFromTemplatesFolderObjectMenuItem_Click)));
                    contextMenuRemoveFromTemplatesFolderFile.MenuItems.Clear();
                    contextMenuRemoveFromTemplatesFolderFile.MenuItems.Add(new MenuItem(codeTemplateInfoTreeNode.CodeTemplateInfo.FileName,new EventHandler(removeFromAllFoldersObjectMenuItem_Click)));
                }
                else if (nodeAt is CodeTemplateFolderTreeNode)
                {
                    CodeTemplateExplorerTreeView.ContextMenu = CodeTemplateExplorerContextMenu;
                    contextMenuPreviewTemplate.Visible = false;
                    contextMenuEdit.Visible = false;
                    contextMenuCodeBehindEdit.Visible = false;
                    contextMenuDelete.Visible = true;
                    contextMenuRename.Visible = true;
                    contextMenuRefresh.Visible = true;
                    contextMenuCodeTemplateFolderToggleSubFolders.Visible = true;
                    // The checkmark mirrors the folder's own IncludeSubFolders setting, so the
                    // toggle handler flips the right value.
                    contextMenuCodeTemplateFolderToggleSubFolders.Checked = ((CodeTemplateFolderTreeNode)nodeAt).CodeTemplateFolderInfo.IncludeSubFolders;
                    contextMenuCode.Visible = true;
                    contextMenuRemoveFromTemplatesFolderObject.Visible = false;
                    contextMenuRemoveFromTemplatesFolderFile.Visible = false;
                    contextMenuRemoveFromTemplatesFolderObject.MenuItems.Clear();
                    contextMenuRemoveFromTemplatesFolderFile.MenuItems.Clear();
                }
                else if (nodeAt is DirectoryNode)
                {
                    CodeTemplateExplorerTreeView.ContextMenu = CodeTemplateExplorerContextMenu;
                    contextMenuPreviewTemplate.Visible = false;
                    contextMenuEdit.Visible = false;
                    contextMenuCodeBehindEdit.Visible = false;
                    contextMenuDelete.Visible = true;
                    contextMenuRename.Visible = true;
                    contextMenuRefresh.Visible = true;
                    contextMenuCodeTemplateFolderToggleSubFolders.Visible = false;
                    contextMenuCode.Visible = true;
                    contextMenuRemoveFromTemplatesFolderObject.Visible = true;
                    contextMenuRemoveFromTemplatesFolderFile.Visible = true;
                    // With empty submenus, clicking these parent items raises their own Click
                    // handlers, which exclude the directory itself.
                    contextMenuRemoveFromTemplatesFolderObject.MenuItems.Clear();
                    contextMenuRemoveFromTemplatesFolderFile.MenuItems.Clear();
                }
                else if (nodeAt is FileInfoTreeNode)
                {
                    FileInfoTreeNode fileInfoTreeNode = nodeAt as FileInfoTreeNode;

                    CodeTemplateExplorerTreeView.ContextMenu = CodeTemplateExplorerContextMenu;
                    contextMenuPreviewTemplate.Visible = false;
                    contextMenuEdit.Visible = true;
                    contextMenuCodeBehindEdit.Visible = false;
                    contextMenuDelete.Visible = true;
                    contextMenuRename.Visible = true;
                    contextMenuRefresh.Visible = false;
                    contextMenuCodeTemplateFolderToggleSubFolders.Visible = false;
                    contextMenuCode.Visible = false;
                    contextMenuRemoveFromTemplatesFolderObject.Visible = true;
                    contextMenuRemoveFromTemplatesFolderFile.Visible = true;
                    contextMenuRemoveFromTemplatesFolderObject.MenuItems.Clear();
                    // A plain file gets both name and extension entries: for notes.txt the menus
                    // show notes.txt and *.txt. The first menu excludes within this root folder,
                    // the second everywhere.
                    contextMenuRemoveFromTemplatesFolderObject.MenuItems.Add(new MenuItem(fileInfoTreeNode.FileInfo.Name,new EventHandler(removeFromTemplatesFolderObjectMenuItem_Click)));
                    contextMenuRemoveFromTemplatesFolderObject.MenuItems.Add(new MenuItem("*" + fileInfoTreeNode.FileInfo.Extension,new EventHandler(removeFromTemplatesFolderFileMenuItem_Click)));
                    contextMenuRemoveFromTemplatesFolderFile.MenuItems.Clear();
                    contextMenuRemoveFromTemplatesFolderFile.MenuItems.Add(new MenuItem(fileInfoTreeNode.FileInfo.Name,new EventHandler(removeFromAllFoldersObjectMenuItem_Click)));
                    contextMenuRemoveFromTemplatesFolderFile.MenuItems.Add(new MenuItem("*" + fileInfoTreeNode.FileInfo.Extension,new EventHandler(removeFromAllFoldersFileMenuItem_Click)));
				}
                else
                {
                    // Covers nodes of any other type, such as target-language groups, for which no
                    // action applies.
                    CodeTemplateExplorerTreeView.ContextMenu = CodeTemplateExplorerContextMenu;
                    contextMenuPreviewTemplate.Visible = false;
                    contextMenuEdit.Visible = false;
                    contextMenuCodeBehindEdit.Visible = false;
                    contextMenuDelete.Visible = false;
                    contextMenuRename.Visible = false;
                    contextMenuRefresh.Visible = false;
                    contextMenuCodeTemplateFolderToggleSubFolders.Visible = false;
                    contextMenuCode.Visible = false;
                    contextMenuRemoveFromTemplatesFolderObject.Visible = false;
                    contextMenuRemoveFromTemplatesFolderFile.Visible = false;
                }
            }
        }

		/// <summary>
		/// The tooltip text is replaced only when the pointer enters a different node: templates
		/// show their Description and root folders their directory path, and empty text leaves the
		/// tooltip inactive. Any other spot clears it.
		/// </summary>
		private void codeTemplateTreeView_MouseMove(object sender, MouseEventArgs e)
		{
			TreeNode nodeAt = CodeTemplateExplorerTreeView.GetNodeAt(e.X, e.Y);
			if (nodeAt != null && nodeAt is CodeTemplateInfoTreeNode)
			{
				TreeNode currentTreeNode = nodeAt;
				if(currentTreeNode != lastToolTipNode)
				{
					lastToolTipNode = currentTreeNode;
					
					if(CodeTemplateExplorerToolTip != null && CodeTemplateExplorerToolTip.Active)
						CodeTemplateExplorerToolTip.Active = false;

					string text = ((CodeTemplateInfoTreeNode)nodeAt).CodeTemplateInfo.Description;
					if(text.Length > 0)
					{
						CodeTemplateExplorerToolTip.SetToolTip(CodeTemplateExplorerTreeView, text);
						CodeTemplateExplorerToolTip.Active = true;
					}

				}
			}
			else if (nodeAt != null && nodeAt is CodeTemplateFolderTreeNode)
			{
				TreeNode currentTreeNode = nodeAt;
				if(currentTreeNode != lastToolTipNode)
				{
					lastToolTipNode = currentTreeNode;
					
					if(CodeTemplateExplorerToolTip != null && CodeTemplateExplorerToolTip.Active)
						CodeTemplateExplorerToolTip.Active = false;

          				string text = ((CodeTemplateFolderTreeNode)nodeAt).CodeTemplateFolderInfo.DirectoryName;
					if(text.Length > 0)
					{
						CodeTemplateExplorerToolTip.SetToolTip(CodeTemplateExplorerTreeView, text);
						CodeTemplateExplorerToolTip.Active = true;
					}
				}
			}
			else
			{
				lastToolTipNode = null;
				CodeTemplateExplorerToolTip.SetToolTip(CodeTemplateExplorerTreeView, "");
				CodeTemplateExplorerToolTip.Active = false;
			}
		}

		/// <summary>
		/// A root folder is only removed from the configuration; its files stay on disk. Templates,
		/// directories and files are deleted from disk with watching paused, and their node is
		/// removed only after the delete returns. Each prompt defaults to No.
		/// </summary>
		private void contextMenuDelete_Click(object sender, System.EventArgs e)
		{
			if (CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode)
			{
				CodeTemplateFolderTreeNode codeTemplateFolderTreeNode = (CodeTemplateFolderTreeNode)CodeTemplateExplorerTreeView.SelectedNode;

                if(MessageBox.Show(this, "Are you sure you want to remove this CodeTemplate Folder from the CodeTemplate Explorer?", "CodeSmith", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
                    // Folders are matched by reference against the node's own
                    // CodeTemplateFolderInfo.
                    for(int index=0; index<Configuration.TemplateFolders.Count; index++) 
                    {   
                    	if ( Configuration.TemplateFolders[index] == codeTemplateFolderTreeNode.CodeTemplateFolderInfo )
                    	{
                    		Configuration.TemplateFolders.RemoveAt(index);
                    	}
                    }
                
					// The tree is rebuilt before saving so the removed folder's watcher is
					// dropped.
					RefreshFolders_Internal();

					Configuration.Save();
				}
			}
			else if (CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateInfoTreeNode)
			{
				if (MessageBox.Show(this, "Are you sure you want to remove this CodeTemplate from the CodeTemplate Explorer?", "CodeSmith", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
					CodeTemplateInfoTreeNode codeTemplateInfoTreeNode = (CodeTemplateInfoTreeNode)CodeTemplateExplorerTreeView.SelectedNode;
					PauseWatchingFolders();
					// The finally resumes watching even if the delete throws; the exception then
					// propagates and the node stays in the tree.
					try
					{
						File.Delete(codeTemplateInfoTreeNode.CodeTemplateInfo.FullPath);
					}
					finally
					{
						ResumeWatchingFolders();
					}
					codeTemplateInfoTreeNode.Remove();
				}
			}
			else if (CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode)
			{
				if (MessageBox.Show(this, "Are you sure you want to remove this folder from the CodeTemplate Explorer?", "CodeSmith", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
					DirectoryNode directoryNode = (DirectoryNode)CodeTemplateExplorerTreeView.SelectedNode;
					PauseWatchingFolders();
					try
					{
						// Recursive delete removes the directory's whole contents.
						Directory.Delete(directoryNode.GetDirectoryPath(), true);
					}
					finally
					{
						ResumeWatchingFolders();
					}
					directoryNode.Remove();
				}
			}
			else if (CodeTemplateExplorerTreeView.SelectedNode is FileInfoTreeNode)
			{
				if (MessageBox.Show(this, "Are you sure you want to remove this file from the CodeTemplate Explorer?", "CodeSmith", MessageBoxButtons.YesNo, MessageBoxIcon.Question, MessageBoxDefaultButton.Button2) == DialogResult.Yes)
				{
					FileInfoTreeNode fileInfoTreeNode = (FileInfoTreeNode)CodeTemplateExplorerTreeView.SelectedNode;
					PauseWatchingFolders();
					try
					{
						File.Delete(fileInfoTreeNode.FileInfo.FullName);
					}
					finally
					{
						ResumeWatchingFolders();
					}
					fileInfoTreeNode.Remove();
				}
			}
		}

		/// <summary>
		/// Only unmodified Delete, F5 and Enter are handled; combinations with Ctrl, Alt or Shift
		/// are ignored.
		/// </summary>
		private void CodeTemplateExplorerControl_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
        {
			if(e.KeyCode == Keys.Delete && !e.Control && !e.Alt && !e.Shift)
            {
				contextMenuDelete_Click(this, EventArgs.Empty);
            }
			else if(e.KeyCode == Keys.F5 && !e.Control && !e.Alt && !e.Shift)
            {
				contextMenuRefresh_Click(this, EventArgs.Empty);
            }
			else if(e.KeyCode == Keys.Enter && !e.Control && !e.Alt && !e.Shift)
            {
				CodeTemplateDoubleClick();
            }
		}

		/// <summary>
		/// Case-insensitive comparison against every configured folder's display Name, so
		/// lower-casing the argument first does not change the result.
		/// </summary>
		private bool FolderNameCollision(string folderName)
		{
			for(int i=0; i<Configuration.TemplateFolders.Count; i++) 
            {
				if(string.Compare(folderName, ((CodeTemplateFolderInfo)Configuration.TemplateFolders[i]).Name, true) == 0)
					return true;
			}

			return false;
		}

		/// <summary>
		/// LabelEdit is switched off first so the next plain click does not start another edit. A
		/// null label means the edit was cancelled, and a label equal to the current text ignoring
		/// case is treated as no change.
		/// </summary>
		private void codeTemplateTreeView_AfterLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			CodeTemplateExplorerTreeView.LabelEdit = false;

			if (e.Label == null)
				return;

			if (string.Compare(CodeTemplateExplorerTreeView.SelectedNode.Text, e.Label, true) == 0)
				return;
			
			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode)
			{
				CodeTemplateFolderTreeNode codeTemplateFolderTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateFolderTreeNode;

				// Renaming a root folder only changes its display Name in the configuration; the
				// directory on disk is untouched and the change is stored by the next
				// Configuration.Save.
				if(!FolderNameCollision(e.Label.ToLower()))
				{
					codeTemplateFolderTreeNode.CodeTemplateFolderInfo.Name = e.Label;
				}
				else
				{
					MessageBox.Show(this, "Invalid CodeTemplate Folder name, a folder with this name already exists.", "CodeSmith", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.CancelEdit = true;
				}	
			}
			else if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateInfoTreeNode)
			{
				CodeTemplateInfoTreeNode codeTemplateInfoTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateInfoTreeNode;

				// The new name must end in lower-case .cst (the check is case-sensitive) and must
				// not match an existing file or directory. Renaming A.cst to B.cst in Templates
				// moves Templates\A.cst to Templates\B.cst, then replaces the node's info so its
				// FullPath matches the new file.
				if(e.Label.EndsWith(".cst"))
				{
					if (!File.Exists(codeTemplateInfoTreeNode.CodeTemplateInfo.DirectoryName + @"\" + e.Label) && 
						!Directory.Exists(codeTemplateInfoTreeNode.CodeTemplateInfo.DirectoryName + @"\" + e.Label))
					{
						// Watching is paused around the move so the watcher's own rename event
						// does not touch the tree.
						PauseWatchingFolders();
						File.Move(codeTemplateInfoTreeNode.CodeTemplateInfo.FullPath, codeTemplateInfoTreeNode.CodeTemplateInfo.DirectoryName + @"\" + e.Label);
						ResumeWatchingFolders();
						codeTemplateInfoTreeNode.CodeTemplateInfo = new CodeSmith.Engine.CodeTemplateInfo(codeTemplateInfoTreeNode.CodeTemplateInfo.DirectoryName + @"\" + e.Label);
					}
					else
					{
						MessageBox.Show(this, "Invalid FileName, a file already exists with that name. Please specify a different file name.", "CodeSmith", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.CancelEdit = true;
					}	
				}
				else
				{
					MessageBox.Show(this, "Invalid FileName, cannot rename the code template to a file with an invalid(non '.cst') extension.", "CodeSmith", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.CancelEdit = true;
				}	

			}
			else if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode)
			{
				DirectoryNode directoryNode = CodeTemplateExplorerTreeView.SelectedNode as DirectoryNode;

				// The target is a sibling under the same parent directory, and the name must not
				// be taken by either a file or a directory.
				if (!File.Exists(directoryNode.GetDirectoryInfo().Parent.FullName + @"\" + e.Label) && 
					!Directory.Exists(directoryNode.GetDirectoryInfo().Parent.FullName + @"\" + e.Label))
				{
					PauseWatchingFolders();
					Directory.Move(directoryNode.GetDirectoryPath(), directoryNode.GetDirectoryInfo().Parent.FullName + @"\" + e.Label);
					ResumeWatchingFolders();
					// The node's stored path is updated after the move so later actions use the
					// new location.
					directoryNode.SetDirectoryPath(directoryNode.GetDirectoryInfo().Parent.FullName + @"\" + e.Label);
				}
				else
				{
					MessageBox.Show(this, "Invalid FileName, a file already exists with that name. Please specify a different file name.", "CodeSmith", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.CancelEdit = true;
				}	
			}
			else if(CodeTemplateExplorerTreeView.SelectedNode is FileInfoTreeNode)
			{
				FileInfoTreeNode fileInfoTreeNode = CodeTemplateExplorerTreeView.SelectedNode as FileInfoTreeNode;

				// A plain file may not be given a .cst name, since that would need a template node
				// instead of a file node.
				if (!e.Label.EndsWith(".cst"))
				{
					if (!File.Exists(fileInfoTreeNode.FileInfo.DirectoryName + @"\" + e.Label) && 
						!Directory.Exists(fileInfoTreeNode.FileInfo.DirectoryName + @"\" + e.Label))
					{
						PauseWatchingFolders();
						File.Move(fileInfoTreeNode.FileInfo.FullName, fileInfoTreeNode.FileInfo.DirectoryName + @"\" + e.Label);
						ResumeWatchingFolders();
						fileInfoTreeNode.FileInfo = new FileInfo(fileInfoTreeNode.FileInfo.DirectoryName + @"\" + e.Label);
	
						// The extension may have changed, so the icon is looked up again for the
						// new name.
						int imageIndex = GetFileInfoIcon(fileInfoTreeNode.FileInfo);
						fileInfoTreeNode.SelectedImageIndex = imageIndex;
						fileInfoTreeNode.ImageIndex = imageIndex;
					}
					else
					{
						MessageBox.Show(this, "Invalid FileName, a file already exists with that name. Please specify a different file name.", "CodeSmith", MessageBoxButtons.OK, MessageBoxIcon.Error);
						e.CancelEdit = true;
					}	
				}
				else
				{
					MessageBox.Show(this, "Invalid FileName, cannot rename a file to a code template file with a '.cst' extension.", "CodeSmith", MessageBoxButtons.OK, MessageBoxIcon.Error);
					e.CancelEdit = true;
				}	
			}
			else
				e.CancelEdit = true;
		}

		/// <summary>
		/// Turns on LabelEdit and starts editing for the four renamable node types; the result is
		/// handled in codeTemplateTreeView_AfterLabelEdit.
		/// </summary>
		private void contextMenuRename_Click(object sender, System.EventArgs e)
		{
			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode)
			{
				CodeTemplateExplorerTreeView.LabelEdit = true;
				CodeTemplateExplorerTreeView.SelectedNode.BeginEdit();
			}
			
			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateInfoTreeNode)
			{
				CodeTemplateExplorerTreeView.LabelEdit = true;
				CodeTemplateExplorerTreeView.SelectedNode.BeginEdit();
			}
			
			if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode)
			{
				CodeTemplateExplorerTreeView.LabelEdit = true;
				CodeTemplateExplorerTreeView.SelectedNode.BeginEdit();
			}
			
			if(CodeTemplateExplorerTreeView.SelectedNode is FileInfoTreeNode)
			{
				CodeTemplateExplorerTreeView.LabelEdit = true;
				CodeTemplateExplorerTreeView.SelectedNode.BeginEdit();
			}
		}

		/// <summary>
		/// Allows an edit only for the selected node and only when it is one of the four renamable
		/// types; every other case, including group nodes, is cancelled.
		/// </summary>
		private void CodeTemplateExplorerTreeView_BeforeLabelEdit(object sender, NodeLabelEditEventArgs e)
		{
			if (e.Node == CodeTemplateExplorerTreeView.SelectedNode)
			{
				if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode)
					return;

				if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateInfoTreeNode)
					return;

				if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode)
					return;

				if(CodeTemplateExplorerTreeView.SelectedNode is FileInfoTreeNode)
					return;

			}

			e.CancelEdit = true;
		}

		#endregion

		#region TreeView Context Menu Handling

		/// <summary>
		/// Records expansion on the currently selected node: root folders keep an Expanded flag,
		/// subdirectories are added to their root's expanded list, which FolderView reads back on
		/// rebuild.
		/// </summary>
		private void CodeTemplateExplorerTreeView_AfterExpand(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode)
			{
				CodeTemplateFolderTreeNode codeTemplateFolderTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateFolderTreeNode;

				codeTemplateFolderTreeNode.CodeTemplateFolderInfo.Expanded = true;
			}
			else if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode)
			{
				DirectoryNode directoryNode = CodeTemplateExplorerTreeView.SelectedNode as DirectoryNode;

				directoryNode.GetRootInfo().AddExpandedSubFolder(directoryNode.GetDirectoryPath());
			}
		}

		/// <summary>
		/// Mirror of AfterExpand: clears the root flag or removes the subdirectory from its root's
		/// expanded list.
		/// </summary>
		private void CodeTemplateExplorerTreeView_AfterCollapse(object sender, System.Windows.Forms.TreeViewEventArgs e)
		{
			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode)
			{
				CodeTemplateFolderTreeNode codeTemplateFolderTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateFolderTreeNode;

				codeTemplateFolderTreeNode.CodeTemplateFolderInfo.Expanded = false;
			}
			else if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode)
			{
				DirectoryNode directoryNode = CodeTemplateExplorerTreeView.SelectedNode as DirectoryNode;

				directoryNode.GetRootInfo().RemoveExpandedSubFolder(directoryNode.GetDirectoryPath());
			}
		}

		/// <summary>
		/// A root folder triggers a full rebuild of every folder; a directory rebuilds only its own
		/// subtree using its root folder's settings.
		/// </summary>
		private void contextMenuRefresh_Click(object sender, System.EventArgs e)
		{
			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode)
			{
				RefreshFolders_Internal();
			}
			else if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode)
			{
				DirectoryNode directoryNode = CodeTemplateExplorerTreeView.SelectedNode as DirectoryNode;
				FolderView(directoryNode, directoryNode.GetDirectoryPath(), directoryNode.GetRootInfo().IncludeSubFolders, directoryNode.GetRootInfo());
			}
		}

		/// <summary>
		/// Creates the new folder directly inside the selected root folder or directory.
		/// </summary>
		private void contextMenuCodeTemplateFolderAddNewFolder_Click(object sender, System.EventArgs e)
		{
			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode)
			{
				CodeTemplateFolderTreeNode codeTemplateFolderTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateFolderTreeNode;

				AddNewFolder(codeTemplateFolderTreeNode, codeTemplateFolderTreeNode.CodeTemplateFolderInfo.DirectoryName, codeTemplateFolderTreeNode.CodeTemplateFolderInfo);
			}
			else if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode)
			{
				DirectoryNode directoryNode = CodeTemplateExplorerTreeView.SelectedNode as DirectoryNode;

				AddNewFolder(directoryNode, directoryNode.GetDirectoryPath(), directoryNode.GetRootInfo());
			}
		}

		/// <summary>
		/// Tries numbered names starting at 1 and moves on while a directory or file already has
		/// that name, so with suffixes 1 and 2 taken the folder gets 3. The directory is created
		/// with watching paused, added as a node, and put into label edit so the user can name it
		/// at once.
		/// </summary>
		private void AddNewFolder(TreeNode parentNode, string folderPath, CodeTemplateFolderInfo codeTemplateFolder)
		{
			int index = 1;
			string name = folderPath + StringDecryptor.Decrypt("ᓅᒷᓎᓠᒯᓘᓕᓍᓎᓛ") + index.ToString();

			while (System.IO.Directory.Exists(name) || System.IO.File.Exists(name))
			{
				index = index + 1;
				name = folderPath + StringDecryptor.Decrypt("ᓅᒷᓎᓠᒯᓘᓕᓍᓎᓛ") + index.ToString();
			}

			PauseWatchingFolders();
			System.IO.Directory.CreateDirectory(name);
			ResumeWatchingFolders();

			DirectoryNode newFolderNode = new DirectoryNode(name, codeTemplateFolder);

			parentNode.Nodes.Add(newFolderNode);

			CodeTemplateExplorerTreeView.LabelEdit = true;
			CodeTemplateExplorerTreeView.SelectedNode = newFolderNode;
			newFolderNode.BeginEdit();
		}

		/// <summary>
		/// Flips the checkmark, stores it on the folder info, then reuses the Refresh handler,
		/// which rebuilds every folder because a root folder is selected.
		/// </summary>
		private void contextMenuCodeTemplateFolderToggleSubFolders_Click(Object sender, System.EventArgs e)
        {
			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode)
			{
				CodeTemplateFolderTreeNode codeTemplateFolderTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateFolderTreeNode;

				contextMenuCodeTemplateFolderToggleSubFolders.Checked = !contextMenuCodeTemplateFolderToggleSubFolders.Checked;
				codeTemplateFolderTreeNode.CodeTemplateFolderInfo.IncludeSubFolders = contextMenuCodeTemplateFolderToggleSubFolders.Checked;
				
				contextMenuRefresh_Click(this, EventArgs.Empty);
			}
        }

		/// <summary>
		/// Creates an empty New File&lt;n&gt;.cs in the selected root folder or directory, using
		/// the first number whose name is free: if New File1.cs exists, New File2.cs is used. The
		/// new node goes straight into label edit.
		/// </summary>
		private void contextMenuCode_Click(object sender, System.EventArgs e)
		{
            TreeNode parentNode = null;
            string folderPath = string.Empty;

            if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode)
            {
                CodeTemplateFolderTreeNode codeTemplateFolderTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateFolderTreeNode;
                parentNode = CodeTemplateExplorerTreeView.SelectedNode;
                folderPath = codeTemplateFolderTreeNode.CodeTemplateFolderInfo.DirectoryName;
            }
            else if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode)
            {
                DirectoryNode directoryNode = CodeTemplateExplorerTreeView.SelectedNode as DirectoryNode;
                parentNode = CodeTemplateExplorerTreeView.SelectedNode;
                folderPath = directoryNode.GetDirectoryInfo().FullName;
            }
			
            int index = 1;
            string name = folderPath + @"\" + "New File" + index.ToString() + ".cs";

            while (System.IO.Directory.Exists(name) || System.IO.File.Exists(name))
            {
                index = index + 1;
                name = folderPath + @"\" + "New File" + index.ToString() + ".cs";
            }

            PauseWatchingFolders();
	        // File.Create returns an open stream; it is closed at once so the file is not held
	        // open before the rename.
	        FileStream fs = System.IO.File.Create(name);
	        fs.Close();
            ResumeWatchingFolders();

	        // The node is built from the new file with its icon, since .cs files are never
	        // template nodes.
	        FileInfo newFile = new FileInfo(name);
			int imageIndex = GetFileInfoIcon(newFile);
	        FileInfoTreeNode newItemNode = new FileInfoTreeNode(newFile, imageIndex);

            parentNode.Nodes.Add(newItemNode);

            CodeTemplateExplorerTreeView.LabelEdit = true;
            CodeTemplateExplorerTreeView.SelectedNode = newItemNode;
            newItemNode.BeginEdit();
        }

        /// <summary>
        /// Same numbering rule as contextMenuCode but with .cst, and the file is written with the
        /// given content, which is empty for a blank template or a system template's text.
        /// </summary>
        private void AddNewCodeTemplate(TreeNode parentNode, string folderPath, string fileContent)
		{
			int index = 1;
			string name = folderPath + @"\" + "New File" + index.ToString() + ".cst";

			while (System.IO.Directory.Exists(name) || System.IO.File.Exists(name))
			{
				index = index + 1;
				name = folderPath + @"\" + "New File" + index.ToString() + ".cst";
			}

            PauseWatchingFolders();
	        StreamWriter newStream = System.IO.File.CreateText(name);
	        newStream.Write(fileContent);
	        newStream.Close();
            ResumeWatchingFolders();
	        
	        CodeTemplateInfoTreeNode newItemNode = new CodeTemplateInfoTreeNode(new CodeSmith.Engine.CodeTemplateInfo(name));

            parentNode.Nodes.Add(newItemNode);

            CodeTemplateExplorerTreeView.LabelEdit = true;
            CodeTemplateExplorerTreeView.SelectedNode = newItemNode;
            newItemNode.BeginEdit();
        }

		/// <summary>
		/// Adds an empty template under the selected root folder or directory.
		/// </summary>
		private void contextMenuCodeTemplateFolderAddNewCodeTemplate_Click(object sender, System.EventArgs e)
		{
			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode) 
			{
				CodeTemplateFolderTreeNode codeTemplateFolderTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateFolderTreeNode;
				AddNewCodeTemplate(codeTemplateFolderTreeNode, codeTemplateFolderTreeNode.CodeTemplateFolderInfo.DirectoryName, string.Empty);
			}
			else if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode) 
			{
				DirectoryNode directoryNode = CodeTemplateExplorerTreeView.SelectedNode as DirectoryNode;
				AddNewCodeTemplate(directoryNode, directoryNode.GetDirectoryPath(), string.Empty);
			}
		}

		/// <summary>
		/// Looks for the system template two levels from the executable's folder first and, if
		/// absent, four levels up; the selected folder then receives a new template holding that
		/// file's content.
		/// </summary>
		private void contextMenuCSharpTemplate_Click(object sender, System.EventArgs e)
		{
			string templateFileName = Path.GetFullPath(Path.GetDirectoryName(Application.ExecutablePath) + @"\..\Templates\SystemTemplates\CSharpTemplate.cst");
			if(File.Exists(templateFileName))
			{
				templateFileName = Path.GetFullPath(Path.GetDirectoryName(Application.ExecutablePath) + @"\..\Templates\SystemTemplates\CSharpTemplate.cst");
			}
			else
			{
				templateFileName = Path.GetFullPath(Path.GetDirectoryName(Application.ExecutablePath) + @"\..\..\..\..\Templates\SystemTemplates\CSharpTemplate.cst");
			}

			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode) 
			{
				CodeTemplateFolderTreeNode codeTemplateFolderTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateFolderTreeNode;
				string fileContent = StringUtil.GetFileContent(templateFileName);
				AddNewCodeTemplate(codeTemplateFolderTreeNode, codeTemplateFolderTreeNode.CodeTemplateFolderInfo.DirectoryName, fileContent);
			}
			else if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode) 
			{
				DirectoryNode directoryNode = CodeTemplateExplorerTreeView.SelectedNode as DirectoryNode;
				string fileContent = StringUtil.GetFileContent(templateFileName);
				AddNewCodeTemplate(directoryNode, directoryNode.GetDirectoryPath(), fileContent);
			}
		}

		/// <summary>
		/// Same lookup and creation as the C# case, for VBTemplate.cst.
		/// </summary>
		private void contextMenuVBTemplate_Click(object sender, System.EventArgs e)
		{
			string templateFileName = Path.GetFullPath(Path.GetDirectoryName(Application.ExecutablePath) + @"\..\Templates\SystemTemplates\VBTemplate.cst");
			if(File.Exists(templateFileName))
			{
				templateFileName = Path.GetFullPath(Path.GetDirectoryName(Application.ExecutablePath) + @"\..\Templates\SystemTemplates\VBTemplate.cst");
			}
			else
			{
				templateFileName = Path.GetFullPath(Path.GetDirectoryName(Application.ExecutablePath) + @"\..\..\..\..\Templates\SystemTemplates\VBTemplate.cst");
			}

			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode) 
			{
				CodeTemplateFolderTreeNode codeTemplateFolderTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateFolderTreeNode;
				string fileContent = StringUtil.GetFileContent(templateFileName);
				AddNewCodeTemplate(codeTemplateFolderTreeNode, codeTemplateFolderTreeNode.CodeTemplateFolderInfo.DirectoryName, fileContent);
			}
			else if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode) 
			{
				DirectoryNode directoryNode = CodeTemplateExplorerTreeView.SelectedNode as DirectoryNode;
				string fileContent = StringUtil.GetFileContent(templateFileName);
				AddNewCodeTemplate(directoryNode, directoryNode.GetDirectoryPath(), fileContent);
			}
		}

		/// <summary>
		/// Same lookup and creation as the C# case, for JScriptTemplate.cst.
		/// </summary>
		private void contextMenuJSTemplate_Click(object sender, System.EventArgs e)
		{
			string templateFileName = Path.GetFullPath(Path.GetDirectoryName(Application.ExecutablePath) + @"\..\Templates\SystemTemplates\JScriptTemplate.cst");
			if(File.Exists(templateFileName))
			{
				templateFileName = Path.GetFullPath(Path.GetDirectoryName(Application.ExecutablePath) + @"\..\Templates\SystemTemplates\JScriptTemplate.cst");
			}
			else
			{
				templateFileName = Path.GetFullPath(Path.GetDirectoryName(Application.ExecutablePath) + @"\..\..\..\..\Templates\SystemTemplates\JScriptTemplate.cst");
			}

			if(CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateFolderTreeNode) 
			{
				CodeTemplateFolderTreeNode codeTemplateFolderTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateFolderTreeNode;
				string fileContent = StringUtil.GetFileContent(templateFileName);
				AddNewCodeTemplate(codeTemplateFolderTreeNode, codeTemplateFolderTreeNode.CodeTemplateFolderInfo.DirectoryName, fileContent);
			}
			else if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode) 
			{
				DirectoryNode directoryNode = CodeTemplateExplorerTreeView.SelectedNode as DirectoryNode;
				string fileContent = StringUtil.GetFileContent(templateFileName);
				AddNewCodeTemplate(directoryNode, directoryNode.GetDirectoryPath(), fileContent);
			}
		}

        /// <summary>
        /// Saves view mode and TopMost whenever the hosting form starts closing, even if the close
        /// is later cancelled.
        /// </summary>
        private void ParentForm_Closing(object sender, System.ComponentModel.CancelEventArgs e)
      {
         SaveConfiguration();
      }

		/// <summary>
		/// Excludes the selected directory from its root folder by its lower-case full path, saves,
		/// and removes just that node without a rebuild.
		/// </summary>
		private void contextMenuRemoveFromTemplatesFolderObject_Click(object sender, System.EventArgs e)
        {
			if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode) 
			{
				DirectoryNode directoryNode = CodeTemplateExplorerTreeView.SelectedNode as DirectoryNode;
				
				directoryNode.GetRootInfo().ExclusionList.Add(directoryNode.GetDirectoryInfo().FullName.ToLower());
				this.Configuration.Save();

				directoryNode.Remove();
			}
		}

		/// <summary>
		/// Adds a backslash plus the lower-case directory name to the global exclusion list, so a
		/// directory named Obsolete adds \obsolete. A full rebuild follows because the entry can
		/// hide directories in every folder.
		/// </summary>
		private void contextMenuRemoveFromTemplatesFolderFile_Click(object sender, System.EventArgs e)
        {
			if(CodeTemplateExplorerTreeView.SelectedNode is DirectoryNode) 
			{
				DirectoryNode directoryNode = CodeTemplateExplorerTreeView.SelectedNode as DirectoryNode;
				
				this.Configuration.GlobalExclusionList.Add(@"\" + directoryNode.GetDirectoryInfo().Name.ToLower());
				this.Configuration.Save();

				RefreshFolders_Internal();
			}
		}

        /// <summary>
        /// Excludes the selected file or template from its root folder by lower-case full path. The
        /// root info comes from the parent node, so items under target-language groups have no
        /// matching parent and nothing happens.
        /// </summary>
        private void removeFromTemplatesFolderObjectMenuItem_Click(object sender, System.EventArgs e)
        {
            if (CodeTemplateExplorerTreeView.SelectedNode is FileInfoTreeNode)
            {
                FileInfoTreeNode fileInfoTreeNode = CodeTemplateExplorerTreeView.SelectedNode as FileInfoTreeNode;

                if (fileInfoTreeNode.Parent is DirectoryNode)
                {
                    DirectoryNode folderNode = fileInfoTreeNode.Parent as DirectoryNode;
                    folderNode.GetRootInfo().ExclusionList.Add(fileInfoTreeNode.FileInfo.FullName.ToLower());
                    this.Configuration.Save();
                    fileInfoTreeNode.Remove();
                }
                else if (fileInfoTreeNode.Parent is CodeTemplateFolderTreeNode)
                {
                    CodeTemplateFolderTreeNode codeTemplateFolderNode = fileInfoTreeNode.Parent as CodeTemplateFolderTreeNode;
                    codeTemplateFolderNode.CodeTemplateFolderInfo.ExclusionList.Add(fileInfoTreeNode.FileInfo.FullName.ToLower());
                    this.Configuration.Save();
                    fileInfoTreeNode.Remove();
                }
            }

            if (CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateInfoTreeNode)
            {
                CodeTemplateInfoTreeNode codeTemplateInfoTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateInfoTreeNode;

                if (codeTemplateInfoTreeNode.Parent is DirectoryNode)
                {
                    DirectoryNode folderNode = codeTemplateInfoTreeNode.Parent as DirectoryNode;
                    folderNode.GetRootInfo().ExclusionList.Add(codeTemplateInfoTreeNode.CodeTemplateInfo.FullPath.ToLower());
                    this.Configuration.Save();
                    codeTemplateInfoTreeNode.Remove();
                }
                else if (codeTemplateInfoTreeNode.Parent is CodeTemplateFolderTreeNode)
                {
                    CodeTemplateFolderTreeNode codeTemplateFolderNode = codeTemplateInfoTreeNode.Parent as CodeTemplateFolderTreeNode;
                    codeTemplateFolderNode.CodeTemplateFolderInfo.ExclusionList.Add(codeTemplateInfoTreeNode.CodeTemplateInfo.FullPath.ToLower());
                    this.Configuration.Save();
                    codeTemplateInfoTreeNode.Remove();
                }
            }
        }

        /// <summary>
        /// Excludes the selected file's extension, such as .txt, from its root folder and removes
        /// the node; other files with that extension stay until the next rebuild.
        /// </summary>
        private void removeFromTemplatesFolderFileMenuItem_Click(object sender, System.EventArgs e)
        {
            if (CodeTemplateExplorerTreeView.SelectedNode is FileInfoTreeNode)
            {
                FileInfoTreeNode fileInfoTreeNode = CodeTemplateExplorerTreeView.SelectedNode as FileInfoTreeNode;

                if (fileInfoTreeNode.Parent is DirectoryNode)
                {
                    DirectoryNode folderNode = fileInfoTreeNode.Parent as DirectoryNode;
                    folderNode.GetRootInfo().ExclusionList.Add(fileInfoTreeNode.FileInfo.Extension.ToLower());
                    this.Configuration.Save();
                    fileInfoTreeNode.Remove();
                }
                else if (fileInfoTreeNode.Parent is CodeTemplateFolderTreeNode)
                {
                    CodeTemplateFolderTreeNode codeTemplateFolderNode = fileInfoTreeNode.Parent as CodeTemplateFolderTreeNode;
                    codeTemplateFolderNode.CodeTemplateFolderInfo.ExclusionList.Add(fileInfoTreeNode.FileInfo.Extension.ToLower());
                    this.Configuration.Save();
                    fileInfoTreeNode.Remove();
                }
            }
        }

        /// <summary>
        /// Adds the item's lower-case file name to the global exclusion list and rebuilds, hiding
        /// files with that name in every folder.
        /// </summary>
        private void removeFromAllFoldersObjectMenuItem_Click(object sender, System.EventArgs e)
        {
            if (CodeTemplateExplorerTreeView.SelectedNode is FileInfoTreeNode)
            {
                FileInfoTreeNode fileInfoTreeNode = CodeTemplateExplorerTreeView.SelectedNode as FileInfoTreeNode;

                if (fileInfoTreeNode.Parent is DirectoryNode || fileInfoTreeNode.Parent is CodeTemplateFolderTreeNode)
                {
                    this.Configuration.GlobalExclusionList.Add(fileInfoTreeNode.FileInfo.Name.ToLower());
                    this.Configuration.Save();
                    RefreshFolders_Internal();
                }
            }

            if (CodeTemplateExplorerTreeView.SelectedNode is CodeTemplateInfoTreeNode)
            {
                CodeTemplateInfoTreeNode codeTemplateInfoTreeNode = CodeTemplateExplorerTreeView.SelectedNode as CodeTemplateInfoTreeNode;

                if (codeTemplateInfoTreeNode.Parent is DirectoryNode || codeTemplateInfoTreeNode.Parent is CodeTemplateFolderTreeNode)
                {
                    this.Configuration.GlobalExclusionList.Add(codeTemplateInfoTreeNode.CodeTemplateInfo.FileName.ToLower());
                    this.Configuration.Save();
                    RefreshFolders_Internal();
                }
            }
        }

        /// <summary>
        /// Adds the file's lower-case extension to the global exclusion list and rebuilds, hiding
        /// every file with that extension.
        /// </summary>
        private void removeFromAllFoldersFileMenuItem_Click(object sender, System.EventArgs e)
        {
            if (CodeTemplateExplorerTreeView.SelectedNode is FileInfoTreeNode)
            {
                FileInfoTreeNode fileInfoTreeNode = CodeTemplateExplorerTreeView.SelectedNode as FileInfoTreeNode;

                if (fileInfoTreeNode.Parent is DirectoryNode || fileInfoTreeNode.Parent is CodeTemplateFolderTreeNode)
                {
                    this.Configuration.GlobalExclusionList.Add(fileInfoTreeNode.FileInfo.Extension.ToLower());
                    this.Configuration.Save();
                    RefreshFolders_Internal();
                }
            }
        }
 	
		#endregion
	}

}
