using System.Windows;
using System.Windows.Forms.Integration;

namespace CodeSmith.Gui.Wpf
{
	/// <summary>
	/// The template explorer's window: hosts the explorer control of CodeSmith.Gui, with the
	/// buttons the WinForms explorer shows but the top-most one, which needs a parent form.
	/// </summary>
	public class TemplateExplorerWindow : Window
	{
		public TemplateExplorerWindow()
		{
			Title = "Template Explorer";
			Width = 350;
			Height = 600;
			Content = new WindowsFormsHost { Child = new CodeTemplateExplorerControl { EnableAboutToolBarButton = true, EnableEditorSelectionToolBarButton = true, EnableTopMostToolBarButton = false } };
		}
	}
}
