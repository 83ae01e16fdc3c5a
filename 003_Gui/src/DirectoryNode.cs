/*
 * A tree node for one template folder, shown with image 1 and labelled with the folder's last path
 * segment. It keeps the full path, its DirectoryInfo and the root folder info it belongs to.
 */
using System;
using System.IO;
using Microsoft.Win32;
using System.Windows.Forms;
using CodeSmith.Engine;
using CodeSmith.Gui;


internal class DirectoryNode : TreeNode
{
	private string _fullPath = String.Empty;
	private CodeTemplateFolderInfo _rootInfo = null;
	private DirectoryInfo _directoryInfo = null;

	#region Constructor

	public DirectoryNode(string directoryName, CodeTemplateFolderInfo rootInfo)
	{
		this.ImageIndex = 1;
		this.SelectedImageIndex = 1;
		
		_rootInfo = rootInfo;
		_fullPath = directoryName;
		_directoryInfo = new DirectoryInfo(directoryName);
		this.Text = _directoryInfo.Name;
	}
	#endregion

	#region Accessors
	public string GetLabel()
	{
		return "";
	}

	public string GetDirectoryPath()
	{
		return _fullPath;
	}

	public void SetDirectoryPath(string directoryPath)
	{
		// Path and DirectoryInfo are replaced together; the node's Text keeps the old name.
		_fullPath = directoryPath;
		_directoryInfo = new DirectoryInfo(_fullPath);
	}

	public DirectoryInfo GetDirectoryInfo()
	{
		return _directoryInfo;
	}

	public CodeTemplateFolderInfo GetRootInfo()
	{
		return _rootInfo;
	}
	#endregion
}
