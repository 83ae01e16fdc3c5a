using System;
using System.IO;
using CodeSmith.Engine;

namespace VisualStudioHost
{
	/// <summary>
	/// Visual Studio's part for the package, on a project folder made for the try (the folder
	/// named on the command line, else one in the temporary folder): a C# project with a
	/// generator project file (Orders.csp, selected in Solution Explorer), its template and a
	/// source file open in the editor. Loads the package, then clicks each command of its menus.
	/// </summary>
	internal static class Program
	{
		[STAThread]
		private static void Main(string[] args)
		{
			string folder = Path.GetFullPath(args.Length > 0 ? args[0] : Path.Combine(Path.GetTempPath(), "VisualStudioHostTry"));
			Directory.CreateDirectory(folder);
			File.WriteAllText(Path.Combine(folder, "Try.csproj"),
				"<Project ToolsVersion=\"4.0\" xmlns=\"http://schemas.microsoft.com/developer/msbuild/2003\">\r\n" +
				"  <ItemGroup>\r\n    <Compile Include=\"Program.cs\" />\r\n    <None Include=\"Orders.csp\" />\r\n    <None Include=\"Entity.cst\" />\r\n  </ItemGroup>\r\n</Project>\r\n");
			File.WriteAllText(Path.Combine(folder, "Orders.csp"),
				"<?xml version=\"1.0\" encoding=\"utf-8\"?>\r\n<codeSmith xmlns=\"http://www.codesmithtools.com/schema/csp.xsd\">\r\n" +
				"  <propertySets>\r\n    <propertySet output=\"Order.cs\" template=\"Entity.cst\">\r\n      <property name=\"Name\">Order</property>\r\n    </propertySet>\r\n  </propertySets>\r\n</codeSmith>\r\n");
			File.WriteAllText(Path.Combine(folder, "Entity.cst"),
				"<%@ CodeTemplate Language=\"C#\" TargetLanguage=\"C#\" %>\r\n<%@ Property Name=\"Name\" Type=\"System.String\" %>\r\npublic class <%= Name %> { }\r\n");
			File.WriteAllText(Path.Combine(folder, "Program.cs"), "class Program\r\n{\r\n    cv Changed\r\n}\r\n");

			var visualStudio = new VisualStudio(Path.Combine(folder, "Try.csproj"))
			{
				SelectedFile = Path.Combine(folder, "Orders.csp"),
				ActiveDocument = Path.Combine(folder, "Program.cs")
			};
			var package = visualStudio.Load();
			Console.WriteLine("Package loaded; samples in " + Configuration.Instance.CodeSmithSampleDirectory);

			foreach (var button in VisualStudio.Menu(package))
			{
				Console.WriteLine("> " + button.Value);
				if (!VisualStudio.Click(package, button.Key))
					Console.WriteLine("  (not shown here)");
			}
		}
	}
}
