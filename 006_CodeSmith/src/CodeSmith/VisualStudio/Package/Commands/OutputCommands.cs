/*
 * Menu commands for project items. ProjectContextCommandBase shows a command only when
 * ProjectService.IsSelectionCspFile reports true. AddOutputCommand opens the AddOutput dialog for
 * the first selected item and routes the dialog's pre-save event to a handler that cancels the
 * save when the file cannot be edited. OutputOptionsCommandBase adds a second visibility test on
 * top of the base one. It hides the command for solution items, and when the solution lookup of
 * the selected item's path finds nothing or finds an item in a project with a different name.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

using EnvDTE;

using CodeSmith.Engine;
using CodeSmith.Gui;
using CodeSmith.VisualStudio.Package.Services;

namespace CodeSmith.VisualStudio.Package.Commands
{
	public class ProjectContextCommandBase : CommandBase
	{
		public ProjectContextCommandBase(CommandID id) : base(id) { }

		/// <summary>
		/// If the check throws, the error is logged and Visible keeps its previous value.
		/// </summary>
		protected override void OnBeforeQueryStatus(object sender, EventArgs e)
		{
			try
			{
				var visible = ProjectService.IsSelectionCspFile();
				if (Visible != visible)
				{
					Visible = visible;
				}
			}
			catch (Exception ex)
			{
				ServiceFactory.Logging.WriteError(ex);
			}
		}
	}

	public class AddOutputCommand : ProjectContextCommandBase
	{
		/// <summary>
		/// Created once per command and shared by every dialog this command opens.
		/// </summary>
		private readonly ManageOutputsCallbacks _manageOutputsCallbacks;

		public AddOutputCommand(CommandID id) : base(id)
		{
			_manageOutputsCallbacks = new ManageOutputsCallbacks();
			_manageOutputsCallbacks.PreProjectSave += manageOutputsCallbacks_PreProjectSave;
		}

		/// <summary>
		/// Receives the dialog's PreProjectSave events relayed through PreProjectSaveCallback.
		/// </summary>
		private void manageOutputsCallbacks_PreProjectSave(object sender, PreSaveEventArgs e)
		{
			// The save goes ahead only when the project file may be edited.
			e.Cancel = !ProjectService.CanEditFile(e.FilePath);
		}

		public override void Invoke()
		{
			try
			{
				if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Professional | CodeSmithEditions.Enterprise))
				{
					string message = string.Format("The feature you are trying to access ({0}) requires a Generator {1} license.  Your license is a Generator {2} license.  If you would like to upgrade your license, please visit our website http://www.generator-tools.example/ or contact sales@generator-tools.example.", "CodeSmith Generator Visual Studio integration", "Professional", CodeSmithLicense.GetLicenseName());

					MessageBox.Show(message, "CodeSmith Generator Visual Studio integration", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
			}
			catch (Exception ex)
			{
				ServiceFactory.Logging.WriteError(ex);
				return;
			}

			try
			{
				var selectedItem = ProjectService.GetFirstSelectedItem();

				// With nothing selected, the command does nothing.
				if (selectedItem == null) return;

				string sourceFilePath = selectedItem.get_FileNames(1);

				// The dialog is created through CodeSmithDomain with the selected item's path.
				// ShowDialog is modal, so Invoke returns only after the dialog closes.
				var form = ServiceFactory.CodeSmithDomain.CreateInstance<AddOutput>(sourceFilePath);
				form.MinimizeBox = false;
				form.ShowInTaskbar = false;
				form.PreProjectSave += _manageOutputsCallbacks.PreProjectSaveCallback;
				form.ShowDialog();
			}
			catch (Exception ex)
			{
				ServiceFactory.Logging.WriteError(ex);
			}
		}
	}

	public class OutputOptionsCommandBase : ProjectContextCommandBase
	{
		public OutputOptionsCommandBase(CommandID id) : base(id) { }

		protected override void OnBeforeQueryStatus(object sender, EventArgs e)
		{
			// The base rule runs first, and the more costly lookup happens only while the command
			// is still visible.
			base.OnBeforeQueryStatus(sender, e);

			if (!Visible) return;

			var selectedItem = ProjectService.GetFirstSelectedItem();

			ProjectItem foundItem = ((_Solution)((_DTE)ServiceFactory.Application).Solution).FindProjectItem(selectedItem.get_FileNames(1));

			try
			{
				// The command is hidden for a solution item, a missing match, or differing project
				// names. For example, a file selected in project A whose lookup returns an item in
				// project B is hidden.
				if (ProjectService.IsSelectionSolutionItem() ||
						(foundItem == null || !selectedItem.ContainingProject.Name.Equals(foundItem.ContainingProject.Name)))
				{
					if (Visible == true)
					{
						Visible = false;
					}
					return;
				}
			}
			catch (NotImplementedException ex)
			{
				ServiceFactory.Logging.WriteError(ex, "The current Visual Studio project type hasn't implemented 'ContainingProject'. Please contact the creator of this Visual Studio project type for more information.", false);
			}
		}
	}
}
