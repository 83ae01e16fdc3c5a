using System.Windows;
using System.Windows.Forms.Integration;
using CodeSmith.Engine;

namespace CodeSmith.Gui.Wpf
{
	/// <summary>
	/// The window of one template: hosts CodeSmith.Gui's generator (properties, generate, output)
	/// for the template at the path.
	/// </summary>
	public class TemplateGeneratorWindow : Window
	{
		public TemplateGeneratorWindow(string path)
		{
			var generator = new CodeTemplateGenerator(new CodeTemplateInfo(path)) { TopLevel = false, FormBorderStyle = System.Windows.Forms.FormBorderStyle.None };
			Title = generator.Text;
			Width = 800;
			Height = 600;
			Content = new WindowsFormsHost { Child = generator };
			generator.Show();
		}
	}
}
