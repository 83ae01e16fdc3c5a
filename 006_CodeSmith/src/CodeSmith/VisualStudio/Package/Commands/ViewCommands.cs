using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

using Microsoft.VisualStudio;
using Microsoft.VisualStudio.Shell;
using Microsoft.VisualStudio.Shell.Interop;

using CodeSmith.Engine;
using CodeSmith.VisualStudio.Package.Properties;
using CodeSmith.VisualStudio.Package.Services;

namespace CodeSmith.VisualStudio.Package.Commands
{
	/// <summary>
	/// The edition check each command makes before it does anything, as the package's other
	/// commands do: another edition gets the upgrade message, and a check that fails (no licence
	/// can be had) is written to the output window; either way the command stops.
	/// </summary>
	internal static class CommandLicense
	{
		public static bool Allows(CodeSmithEditions editions)
		{
			try
			{
				if (CodeSmithLicense.IsAnyEdition(editions))
					return true;

				string message = string.Format("The feature you are trying to access ({0}) requires a Generator {1} license.  Your license is a Generator {2} license.", "CodeSmith Visual Studio integration", "Professional", CodeSmithLicense.GetLicenseName());
				MessageBox.Show(message, "CodeSmith Visual Studio integration", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			catch (Exception ex)
			{
				ServiceFactory.Logging.WriteError(ex);
			}

			return false;
		}
	}

	/// <summary>View > Template Explorer: shows the package's tool window.</summary>
	public class ViewTemplateExplorer : CommandBase
	{
		public ViewTemplateExplorer(CommandID id) : base(id) { }

		public override void Invoke()
		{
			if (!CommandLicense.Allows(CodeSmithEditions.Professional | CodeSmithEditions.Team | CodeSmithEditions.Enterprise))
				return;

			ToolWindowPane window = ServiceFactory.Package.FindToolWindow(typeof(TemplateExplorerWindow), 0, true);
			if (window == null || window.Frame == null)
				throw new NotSupportedException(Resources.CanNotCreateWindow);

			ErrorHandler.ThrowOnFailure(((IVsWindowFrame)window.Frame).Show());
		}
	}

	/// <summary>
	/// The ActiveSnippets' options, in the domain the snippet generators run in, so what is
	/// changed there is what they use.
	/// </summary>
	public class ViewActiveSnippetOptions : CommandBase
	{
		public ViewActiveSnippetOptions(CommandID id) : base(id) { }

		public override void Invoke()
		{
			if (!CommandLicense.Allows(CodeSmithEditions.Professional | CodeSmithEditions.Enterprise))
				return;

			var form = ServiceFactory.CodeSmithDomain.CreateInstance<ActiveSnippetOptions>();
			form.ShowDialog();
		}
	}

	/// <summary>The stored data sources (SchemaExplorer), listed, added, changed and removed.</summary>
	public class ManageDataSourcesCommand : CommandBase
	{
		public ManageDataSourcesCommand(CommandID id) : base(id) { }

		public override void Invoke()
		{
			if (!CommandLicense.Allows(CodeSmithEditions.Professional | CodeSmithEditions.Enterprise))
				return;

			using (var form = new DataSourcesDialog())
				form.ShowDialog();
		}
	}
}
