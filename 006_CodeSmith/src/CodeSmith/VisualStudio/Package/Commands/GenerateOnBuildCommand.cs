/*
 * A Visual Studio menu command that turns "Generate on build" on or off for the first selected
 * project item by switching that item's item type. Before the menu shows, the command reads the
 * item type property. It hides itself when the item has no such property, and shows a check mark
 * when the value is "Generate", compared case-insensitively. When invoked, it uses that check
 * state to pick a direction. Turning on sets "Generate", saves the project and adds the CodeSmith
 * import. Turning off sets BuildAction to 0, saves and removes the import. Either way the project
 * is refreshed afterwards.
 */
using System;
using System.ComponentModel.Design;
using CodeSmith.Engine;
using CodeSmith.VisualStudio.Package.Services;
using EnvDTE;

namespace CodeSmith.VisualStudio.Package.Commands
{
	public class GenerateOnBuildCommand : OutputOptionsCommandBase
	{
		public GenerateOnBuildCommand(CommandID id) : base(id) {}

        protected override void OnBeforeQueryStatus(object sender, EventArgs e)
        {
            // The base status query runs first and may hide the command; a hidden command skips
            // the item lookup.
            base.OnBeforeQueryStatus(sender, e);

            if (!Visible) 
                return;

            ProjectItem projectItem = ProjectService.GetFirstSelectedItem();
            // Starts unchecked, so a failure while reading the property below leaves the command
            // unchecked instead of keeping an earlier state.
            bool bChecked = false;
            try
            {
                // With no selected item, projectItem is null and reading Properties throws; the
                // catch below logs that and the command ends up unchecked.
                var buildActionVal = ProjectService.GetItemTypeProperty(projectItem.Properties);

                if(buildActionVal == null)
                {
                    Visible = false;
                    return;
                }

                bChecked = (buildActionVal.Value.ToString()).Equals("Generate", StringComparison.InvariantCultureIgnoreCase);
            }
            catch (Exception ex)
            {
                ServiceFactory.Logging.WriteError(ex, "Error Getting Build Action.");
            }

            if (Checked != bChecked)
                Checked = bChecked;
        }

	    public override void Invoke()
        {
            try
            {
                // A license below the PRODUCTION edition gets a warning box, and the item is left
                // unchanged.
                if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.PRODUCTION))
                {
                    string error = string.Format("The feature you are trying to access ({0}) requires a Generator {1} license.  Your license is a Generator {2} license.  If you would like to upgrade your license, please visit our website http://www.vendor.example/ or contact sales@vendor.example.",
                        "CodeSmith Visual Studio integration",
                        "Professional",
                        CodeSmithLicense.GetLicenseName()
                        );
                    System.Windows.Forms.MessageBox.Show(error, "CodeSmith Visual Studio integration", System.Windows.Forms.MessageBoxButtons.OK, System.Windows.Forms.MessageBoxIcon.Warning);
                    return;
                }
            }
            catch (Exception ex)
            {
                // If the license check itself throws, the error is logged and nothing is changed.
                ServiceFactory.Logging.WriteError(ex);
                return;
            }

            try
            {
                ProjectItem projectItem = ProjectService.GetFirstSelectedItem();

                // Direction comes from the Checked state set by the last status query: unchecked
                // means switch on, checked means switch off.
                bool generate = !Checked;

                if (generate)
                {
                    var buildActionVal = ProjectService.GetItemTypeProperty(projectItem.Properties);
                    if (buildActionVal != null)
                    {
                        buildActionVal.Value = "Generate";
                        // need to save if not saved after changing file property
                        if (!projectItem.ContainingProject.Saved)
                            projectItem.ContainingProject.Save(projectItem.ContainingProject.FileName);

                        // If the import was not added, BuildAction is reset and the project saved
                        // again, so the item is not left set to "Generate".
                        bool importAdded = ProjectService.AddCodeSmithImportIfNeeded(projectItem);
                        if (!importAdded)
                        {
                            projectItem.Properties.Item("BuildAction").Value = 0; // 0 = None
                            if (!projectItem.ContainingProject.Saved)
                                projectItem.ContainingProject.Save(projectItem.ContainingProject.FileName);
                        }
                    }
                }
                else
                {
                    // Switching off resets BuildAction and saves before the import is removed;
                    // RemoveCodeSmithImportIfNeeded decides whether any removal is needed.
                    projectItem.Properties.Item("BuildAction").Value = 0; // 0 = None

                    // need to save if not saved after changing file property
                    if (!projectItem.ContainingProject.Saved)
                        projectItem.ContainingProject.Save(projectItem.ContainingProject.FileName);

                    ProjectService.RemoveCodeSmithImportIfNeeded(projectItem);
                }

                // once done refresh the project to get the idea to reload
                ProjectService.RefreshProject(projectItem);
            }
            catch (NotImplementedException ex)
            {
                // Passing false with this message sets this project-type error apart from the
                // generic failure logged below.
                ServiceFactory.Logging.WriteError(ex, "The current Visual Studio project type hasn't implemented 'ContainingProject'. Please contact the creator of this Visual Studio project type for more information.", false);
            }
            catch (Exception ex)
            {
                ServiceFactory.Logging.WriteError(ex, "Error Setting Build Action.");
            }
        }
	}
}    
