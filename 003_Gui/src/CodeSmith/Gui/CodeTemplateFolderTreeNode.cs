/*
 * Shows a CodeTemplateFolderInfo as a tree node labeled with its Name, using image 4 for both
 * normal and selected states. It can also find a direct child template node by its path.
 */
using System.Windows.Forms;

using CodeSmith.Engine;

namespace CodeSmith.Gui
{
	#region CodeTemplateFolderTreeNode Class

	public class CodeTemplateFolderTreeNode : TreeNode
	{
		private CodeTemplateFolderInfo _info;

		#region Constructors

		public CodeTemplateFolderTreeNode(CodeTemplateFolderInfo info)
		{
			this.Text = info.Name;
			this.ImageIndex = 4;
			this.SelectedImageIndex = 4;
			this._info = info;
		}

		#endregion
		
		#region Public Properties

		public CodeTemplateFolderInfo CodeTemplateFolderInfo
		{
			get { return _info; }
		}

		#endregion

		#region Private Methods

		private CodeTemplateInfoTreeNode GetChildNode(string fullPath)
		{
			for (int i = 0; i < this.Nodes.Count; i++) 
			{
				CodeTemplateInfoTreeNode node = this.Nodes[i] as CodeTemplateInfoTreeNode;
				if (node != null)
				{
					// The comparison ignores case, so two paths that differ only in letter case
					// match. Children that are not CodeTemplateInfoTreeNode are skipped, and
					// grandchildren are never searched.
					if (string.Compare(node.CodeTemplateInfo.FullPath, fullPath, true) == 0)
						return node;
				}
			}

			return null;
		}

		#endregion
	}

	#endregion
}
