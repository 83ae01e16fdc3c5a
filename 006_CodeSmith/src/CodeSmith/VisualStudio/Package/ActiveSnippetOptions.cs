using System.Windows.Forms;

using CodeSmith.Engine;

namespace CodeSmith.VisualStudio.Package
{
	/// <summary>
	/// The ActiveSnippets' options: the mappings of aliases to templates, in a property grid whose
	/// list editor adds, changes and removes them.
	/// </summary>
	public class ActiveSnippetOptions : Form
	{
		public ActiveSnippetOptions()
		{
			var close = new Button { Text = "Close", DialogResult = DialogResult.OK, Dock = DockStyle.Bottom };
			Controls.Add(new PropertyGrid { Dock = DockStyle.Fill, SelectedObject = ActiveSnippetConfiguration.Instance, ToolbarVisible = false });
			Controls.Add(close);
			AcceptButton = close;
			Text = "ActiveSnippet Options";
			ClientSize = new System.Drawing.Size(480, 360);
			StartPosition = FormStartPosition.CenterScreen;
			MinimizeBox = false;
			ShowInTaskbar = false;
		}
	}
}
