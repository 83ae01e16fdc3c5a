/*
 * Fills its whole parent, passes a null Limit to its base and sets up nothing on initialisation.
 */
using System.Windows.Forms;
using CodeSmith.Engine.Licensing;

namespace App.Imaging
{
	internal sealed class BlankPanel : SuperFormPanel
	{
		public BlankPanel() : base((Limit)null)
		{
			this.Dock = DockStyle.Fill;
		}

		protected internal override void InitializePanel()
		{
		}
	}
}
