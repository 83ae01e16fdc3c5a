/*
 * Callback signature that receives a FormResult from a panel.
 */
using System.Windows.Forms;

namespace ZaltaVex.Licensing.v5
{
	internal delegate void PanelResultHandler(FormResult result);
}
