using System;
using System.ComponentModel.Design;

using CodeSmith.Engine;
using CodeSmith.Gui;
using CodeSmith.VisualStudio.Package.Services;

namespace CodeSmith.VisualStudio.Package.Commands
{
	/// <summary>The outputs of the selected project file (.csp), in the GUI's dialog.</summary>
	public class ManageOutputsCommand : ProjectContextCommandBase
	{
		public ManageOutputsCommand(CommandID id) : base(id) { }

		public override void Invoke()
		{
			if (!CommandLicense.Allows(CodeSmithEditions.Professional | CodeSmithEditions.Enterprise))
				return;

			var selectedItem = ProjectService.GetFirstSelectedItem();
			if (selectedItem == null)
				return;

			var form = ServiceFactory.CodeSmithDomain.CreateInstance<ManageOutputs>(selectedItem.get_FileNames(1));
			form.MinimizeBox = false;
			form.ShowInTaskbar = false;
			form.ShowDialog();
		}
	}

	/// <summary>
	/// Turns the selected project file's IncludeOutputs metadata (whether its outputs are added to
	/// the project) around; the menu's check mark shows it.
	/// </summary>
	public class IncludeOutputsCommand : OutputOptionsCommandBase
	{
		public IncludeOutputsCommand(CommandID id) : base(id) { }

		protected override void OnBeforeQueryStatus(object sender, EventArgs e)
		{
			base.OnBeforeQueryStatus(sender, e);
			if (Visible)
				Checked = ProjectService.ShouldIncludeOutputs();
		}

		public override void Invoke()
		{
			if (CommandLicense.Allows(CodeSmithEditions.PRODUCTION))
				ProjectService.SetSelectedItemMetadata(ProjectService.IncludeOutputsMetadataName, (!Checked).ToString());
		}
	}

	/// <summary>
	/// Turns the selected project file's HideOutputs metadata (whether its outputs are nested under
	/// it) around; the menu's check mark shows it.
	/// </summary>
	public class HideOutputsCommand : OutputOptionsCommandBase
	{
		public HideOutputsCommand(CommandID id) : base(id) { }

		protected override void OnBeforeQueryStatus(object sender, EventArgs e)
		{
			base.OnBeforeQueryStatus(sender, e);
			if (Visible)
				Checked = ProjectService.ShouldHideOutputs();
		}

		public override void Invoke()
		{
			if (CommandLicense.Allows(CodeSmithEditions.PRODUCTION))
				ProjectService.SetSelectedItemMetadata(ProjectService.HideOutputsMetadataName, (!Checked).ToString());
		}
	}
}
