/*
 * Tree node that shows a file's name with the same image whether selected or not. It keeps the
 * FileInfo so its text can be refreshed from disk or re-pointed at another path.
 */
using System.IO;
using System.Windows.Forms;
using System.Xml.Serialization;

namespace CodeSmith.Gui
{
		public class FileInfoTreeNode : TreeNode, ITemplateTreeNode
		{

				FileInfo fileInfo;
				public FileInfoTreeNode(FileInfo info, int imageIndex)
				{
						this.Text = info.Name;
						this.ImageIndex = imageIndex;
						this.SelectedImageIndex = imageIndex;
						this.fileInfo = info;

				}


				public FileInfo FileInfo
				{
						get {return this.fileInfo;}
						set	{this.fileInfo = value;}
				}

				#region ITemplateTreeNode Members
				public void Refresh()
				{
						FileInfo.Refresh();
						this.Text = FileInfo.Name;
				}

				/// <summary>
				/// Replaces the stored FileInfo rather than refreshing it, so the node follows the
				/// new path from then on.
				/// </summary>
				public void Refresh(string filePath)
				{
						this.FileInfo = new FileInfo(filePath);
						this.Text = FileInfo.Name;
				}
				#endregion
		}
}
