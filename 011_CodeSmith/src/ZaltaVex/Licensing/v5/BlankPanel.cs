/*
 * A panel that fills its container and adds no content, since InitializePanel does nothing.
 */
using System.Windows.Forms;

namespace ZaltaVex.Licensing.v5
{
    internal sealed class BlankPanel : SuperFormPanel
    {
        public BlankPanel() : base(null)
        {
            this.Dock = DockStyle.Fill;
        }

        protected internal override void InitializePanel()
        { 
        }
    }    
}
