using System.Windows.Forms;

namespace CodeSmith.Gui
{
	/// <summary>
	/// What DontAskAgainMessageBox returns: the button chosen and whether its check box was ticked.
	/// </summary>
	public class DontAskAgainDialogResult
	{
		private DialogResult _dialogResult;
		private bool _dontAskAgain;

		public DontAskAgainDialogResult(DialogResult dialogResult, bool dontAskAgain)
		{
			_dialogResult = dialogResult;
			_dontAskAgain = dontAskAgain;
		}

		public DialogResult DialogResult
		{
			get { return _dialogResult; }
		}

		public bool DontAskAgain
		{
			get { return _dontAskAgain; }
		}
	}
}
