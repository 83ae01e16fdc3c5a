/*
 * Tool window pane that hosts the template explorer control inside Visual Studio. The constructor
 * throws FeatureNotAllowedException unless the license is the Professional, Team or Enterprise
 * edition, so the window cannot be created under other editions. It also sets the caption and
 * icon, and Window hands the control to the shell.
 */
namespace CodeSmith.VisualStudio.Package
{
    using System.Runtime.InteropServices;
    using System.Windows.Forms;

    using CodeSmith.Engine;
    using CodeSmith.Gui;

    [Guid("03c24eee-0afc-4da6-88c9-7777481fa09d")]
    public class TemplateExplorerWindow : Microsoft.VisualStudio.Shell.ToolWindowPane
    {
        public TemplateExplorerWindow()
            : base(null)
        {
            if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Professional | CodeSmithEditions.Team | CodeSmithEditions.Enterprise))
                throw new FeatureNotAllowedException("Visual Studio Integration", "Professional");

            this.Caption = "Template Explorer";
            this.BitmapResourceID = 500;
            this.BitmapIndex = 0;

            _codeTemplateExplorerControl = new CodeTemplateExplorerControl();
        }

        private readonly CodeTemplateExplorerControl _codeTemplateExplorerControl;

        public override IWin32Window Window
        {
            get { return _codeTemplateExplorerControl; }
        }
    }
}
