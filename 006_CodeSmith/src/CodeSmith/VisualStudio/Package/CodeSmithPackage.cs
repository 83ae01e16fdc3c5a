using System;
using System.Diagnostics;
using System.ComponentModel.Design;
using System.Runtime.InteropServices;
using System.Globalization;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;
using Microsoft.Win32;

using CodeSmith.Engine;
using CodeSmith.Engine.Diagnostics;

using CodeSmith.VisualStudio.Package.Commands;
using CodeSmith.VisualStudio.Package.Services;

namespace CodeSmith.VisualStudio.Package
{
	/// <summary>
	/// Registration attributes are read when the package is registered; the auto-load GUID makes
	/// the shell load the package without waiting for a command.
	/// </summary>
	[InstalledProductRegistration("#100", "#102", "5.3", IconResourceID = 400)]
	[Guid("77CA2309-1849-40b1-B9C5-4B3296008F5E")]
	[PackageRegistration(UseManagedResourcesOnly = true)]
	[ProvideToolWindow(typeof(TemplateExplorerWindow), Style = VsDockStyle.Tabbed, Window = "{3AE79031-E1BC-11D0-8F78-00A0C9110057}")]
	[ProvideLoadKey("Standard", "5.3", "CodeSmith Generator", "CodeSmith Tools, LLC", 1)]
	[DefaultRegistryRoot("Software\\Microsoft\\VisualStudio\\10.0")]
	[ProvideAutoLoad("{F1536EF8-92EC-443C-9ED7-FDADF150DA82}")]
	[ProvideMenuResource(1000, 1)]
	public sealed class CodeSmithPackage : Microsoft.VisualStudio.Shell.Package
	{
		#region Fields
		/// <summary>
		/// Static so other code can reach the generate-outputs command after Initialize has created
		/// it; it stays null until then or if no menu service is found.
		/// </summary>
		public static GenerateOutputsCommand GenerateOutputsCommand;

		#endregion

		#region Constructors
		/// <summary>
		/// Default constructor of the package.
		/// Inside this method you can place any initialization code that does not require 
		/// any Visual Studio service because at this point the package object is created but 
		/// not sited yet inside Visual Studio environment. The place to do all the other 
		/// initialization is the Initialize method.
		/// </summary>
		public CodeSmithPackage()
		{
			// Monitoring failures are only logged so that constructing the package never fails
			// because of them.
			try
			{
				Insight.MonitorUnhandledExceptions("Package", true);
			}
			catch( Exception ex )
			{
				ServiceFactory.Logging.WriteError(ex, false);
			}

			Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "Package.CodeSmithPackage(): End");
		}

		#endregion

		#region Overrides
		/////////////////////////////////////////////////////////////////////////////
		// Overriden Package Implementation
		protected override void Initialize()
		{
			// Set before anything else so the services initialized next, and the commands, can
			// reach the sited package through ServiceFactory.
			ServiceFactory.Package = this;

			// Project service is initialized before base.Initialize and before any command can
			// query status, since the output commands depend on it.
			ServiceFactory.ProjectService.Initialize();
			Trace.WriteLine(string.Format(CultureInfo.CurrentCulture, "Entering Initialize() of: {0}", this));
			base.Initialize();

			// Add our command handlers for menu (commands must exist in the .vsct file)
			var menuCommandService = GetService(typeof(IMenuCommandService)) as OleMenuCommandService;
			// Without the menu service no command is registered, but sample creation below still
			// runs.
			if(menuCommandService != null)
			{
				// Create the command for the View.TemplateExplorer tool window
				var viewTemplateExplorerCommandID = new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 256);
				var viewTemplateExplorerCommand = new ViewTemplateExplorer(viewTemplateExplorerCommandID);
				menuCommandService.AddCommand(viewTemplateExplorerCommand);

				var viewActiveSnippetOptionsCmdID = new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 257);
				var viewActiveSnippetOptionsCommand = new ViewActiveSnippetOptions(viewActiveSnippetOptionsCmdID);
				menuCommandService.AddCommand(viewActiveSnippetOptionsCommand);

				var manageDataSourcesCmdID = new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 272);
				var manageDataSourcesCommand = new ManageDataSourcesCommand(manageDataSourcesCmdID);
				menuCommandService.AddCommand(manageDataSourcesCommand);

				// Create the command for editor ContextMenu to generate ActiveSnippets
				var activeSnippetCmdID = new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 258);
				var activeSnippetCommand = new ActiveSnippetCommand(activeSnippetCmdID);
				menuCommandService.AddCommand(activeSnippetCommand);

				// Create the command for editor ContextMenu to view ActiveSnippet usage
				var activeSnippetUsageCmdID = new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 265);
				var activeSnippetUsageCommand = new ActiveSnippetUsageCommand(activeSnippetUsageCmdID);
				menuCommandService.AddCommand(activeSnippetUsageCommand);

				// Create the command for manage outputs
				var manageOutputsCmdID = new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 259);
				var manageOutputsCommand = new ManageOutputsCommand(manageOutputsCmdID);
				menuCommandService.AddCommand(manageOutputsCommand);

				// Create the command to generate outputs
				var generateOutputsCmdID = new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 261);
				GenerateOutputsCommand = new GenerateOutputsCommand(generateOutputsCmdID);
				menuCommandService.AddCommand(GenerateOutputsCommand);

				// Create the command to add an output
				var addOutputCmdID = new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 260);
				var addOutputCommand = new AddOutputCommand(addOutputCmdID);
				menuCommandService.AddCommand(addOutputCommand);

				// Create the command to Include an output in the project
				var includeOutputsCmdId = new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 262);
				var includeOutputsCommand = new IncludeOutputsCommand(includeOutputsCmdId);
				menuCommandService.AddCommand(includeOutputsCommand);

				// Create the command to hide outputs
				var hideOutputsCmdId = new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 263);
				var hideOutputsCommand = new HideOutputsCommand(hideOutputsCmdId);
				menuCommandService.AddCommand(hideOutputsCommand);

				// Create the command to auto generate on build
				var generateOnBuildCmdId = new CommandID(PackageConstants.guidCodeSmithPackageCmdSet, 264);
				var generateOnBuildCommand = new GenerateOnBuildCommand(generateOnBuildCmdId);
				menuCommandService.AddCommand(generateOnBuildCommand);
					
				Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "Package.Initialize(): Finished adding command handlers.");
			}

			// Sample directory creation is wrapped separately so a file-system failure is logged
			// and does not abort package initialization.
			if (CodeSmith.Gui.SamplesManager.ShouldExtractSamplesAndMaps())
			{
				try
				{
					Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "Package.Initialize(): Creating Samples.");

					CodeSmith.Gui.SamplesManager.ExtractSamplesAndMaps(false, null);

					Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "Package.Initialize(): Finished creating Samples.");
				}
				catch (Exception ex)
				{
					ServiceFactory.Logging.WriteError(ex);
				}
			}
		}
		#endregion
	}
}
