using System;
using System.ComponentModel;
using System.IO;
using System.Windows;
using System.Windows.Forms;
using CodeSmith.Core.CommandLine;
using CodeSmith.Engine;
using CodeSmith.Engine.Schema;
using CodeSmith.Gui;
using Application = System.Windows.Forms.Application;
using DialogResult = System.Windows.Forms.DialogResult;
using MessageBox = System.Windows.MessageBox;
using MessageBoxButton = System.Windows.MessageBoxButton;
using MessageBoxImage = System.Windows.MessageBoxImage;
using Path = System.IO.Path;

namespace CodeSmith
{
	public class EntryPoint
	{
		[STAThread]
		static private void Main(string[] args)
		{
			Exceptionless.MonitorUnhandledExceptions("Explorer", true);


			try
			{
				
#if !NETSTANDARD
				Application.EnableVisualStyles();
				Application.SetCompatibleTextRenderingDefault(false);
			    CodeSmith.Gui.Wpf.Shell.ShellServices.ThemeService = new CodeSmith.Gui.Wpf.Shell.ThemeService();
#endif
				EntryPoint app = new EntryPoint();
				app.Go(args);
			}
			catch (FeatureNotAllowedException ex)
			{
				System.Windows.Forms.MessageBox.Show(ex.Message, "CodeSmith Generator Explorer", MessageBoxButtons.OK, MessageBoxIcon.Warning);
				Application.Exit();
			}
			catch (LicenseException)
			{
				Application.Exit();
			}
			catch (DidNotAcceptTrialException)
			{
				Application.Exit();
			}
		}

		private void Go(string[] args)
		{
			var arguments = new CodeSmithArguments();
			Parser.ParseArguments(args, arguments);

			if (arguments.Uninstall)
			{
				UninstallDialog uninstallDialog = new UninstallDialog { TopMost = true };
				Application.Run(uninstallDialog);
				return;
			}

			if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Standard | CodeSmithEditions.Professional | CodeSmithEditions.Enterprise))
			{
				throw new FeatureNotAllowedException("CodeSmith Generator Explorer", "Standard");
			}

			Gui.Wpf.Configuration.Instance.EnsureInitialize();

			if (SamplesManager.ShouldExtractSamplesAndMaps())
				SamplesManager.ExtractSamplesAndMapsWithUi(false);

			if (arguments.Edit && arguments.IsTemplateFile)
			{
				RunTemplateEdit(arguments);
				return;
			}

			if ((arguments.Edit || arguments.Manage) && arguments.IsProjectFile)
			{
				RunManageOutputs(arguments);
				return;
			}

			if (arguments.IsMapFile)
			{
				RunMapEdit(arguments);
				return;
			}

			if (arguments.Manage && arguments.IsTemplateFile)
			{
				RunManageOutputs(arguments);
				return;
			}

			if (arguments.Add && arguments.IsProjectFile)
			{
				RunAddOutput(arguments);
				return;
			}

			if (arguments.Add && arguments.IsTemplateFile)
			{
				RunAddOutput(arguments);
				return;
			}

			if (arguments.IsTemplateFile)
			{
				RunTemplateGenerator(arguments);
				return;
			}

			if (arguments.IsProjectFile)
			{
				RunProjectGenerator(arguments);
				return;
			}

			RunTemplateExplorer();
		}

		#region Run Commands

		private void RunTemplateExplorer()
		{
            App app = new App();
            app.Run(new Gui.Wpf.TemplateExplorerWindow());
		}

		private static void RunTemplateEdit(CodeSmithArguments args)
		{
			try
			{
				Gui.Wpf.Configuration.Instance.OpenEditApplication(args.File);
			}
			catch (Exception ex)
			{
				MessageBox.Show(ex.Message, "CodeSmith Generator", MessageBoxButton.OK, MessageBoxImage.Hand);
			}
		}

		private static void RunManageOutputs(CodeSmithArguments args)
		{
			FileInfo projectFile = args.IsTemplateFile ? new FileInfo(args.File + ".csp") : new FileInfo(args.File);
			ManageOutputs mpc = new ManageOutputs(projectFile.FullName);
			Application.Run(mpc);
		}

		private static void RunAddOutput(CodeSmithArguments args)
		{
			FileInfo projectFile = args.IsTemplateFile ? new FileInfo(args.File + ".csp") : new FileInfo(args.File);
			CodeSmithProject aProject = CodeSmithProject.LoadFile(projectFile.FullName);

			var newTemplateDialog = new AddOutput(aProject);
			DialogResult result = newTemplateDialog.ShowDialog();

			if (result != DialogResult.OK || newTemplateDialog.CurrentPropertySet == null) return;

			aProject.PropertySets.Add(newTemplateDialog.CurrentPropertySet);
			aProject.SaveFile(projectFile.FullName);
		}

		private static void RunProjectGenerator(CodeSmithArguments args)
		{
			var progressDialog = new ProjectProgress(Path.Combine(Environment.CurrentDirectory, args.File));
			Application.Run(progressDialog);
		}

		private static void RunTemplateGenerator(CodeSmithArguments args)
		{
            App app = new App();
            app.Run(new Gui.Wpf.TemplateGeneratorWindow(Path.Combine(Environment.CurrentDirectory, args.File)));
		}

		private static void RunMapEdit(CodeSmithArguments args)
		{
			var mapEdit = new MapEdit(args.File);
			Application.Run(mapEdit);
		}
		#endregion

	}

}
