using System.Windows.Forms;

using CodeSmith.Engine;

namespace CodeSmith.Gui
{
	public class CodeTemplateInfoTreeNode : TreeNode, ITemplateTreeNode
	{
		private ICodeTemplateInfo 	_info;

		/// <summary>
		/// Both image indexes are 3, so the node keeps the same icon when selected.
		/// </summary>
		public CodeTemplateInfoTreeNode(ICodeTemplateInfo info) : base()
		{	
			Text		 		= info.FileName;
			ImageIndex 			= 3;
			SelectedImageIndex 	= 3;
			_info 				= info;
		}

		public ICodeTemplateInfo CodeTemplateInfo
		{
			get	{return _info;}
			set	{_info = value;}
		}

		///<summary>Refreshes based on the path of the current Template.</summary>
		public void Refresh()
		{
			this.CodeTemplateInfo.Refresh();
			this.Text 		= this.CodeTemplateInfo.FileName;
		}

		///<summary>Refreshes based on the path of the new Template Info located at the provided file path.</summary>
		public void Refresh(string filePath)
		{
			// Swaps in a new info object for the given path rather than refreshing the existing
			// one.
			this.CodeTemplateInfo	= new CodeSmith.Engine.CodeTemplateInfo(filePath);
			this.Text 				= this.CodeTemplateInfo.FileName;
		}
	}
}
