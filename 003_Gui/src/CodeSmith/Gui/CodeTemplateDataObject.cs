using System.Windows.Forms;

namespace CodeSmith.Gui
{
	/// <summary>
	/// What a template dragged from the explorer carries: its file, and its path as text.
	/// </summary>
	public class CodeTemplateDataObject : DataObject
	{
		public CodeTemplateDataObject(CodeTemplateInfoTreeNode node)
		{
			SetData(DataFormats.FileDrop, new string[] { node.CodeTemplateInfo.FullPath });
			SetData(DataFormats.Text, node.CodeTemplateInfo.FullPath);
		}
	}
}
