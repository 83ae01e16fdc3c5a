using System;

namespace CodeSmith.Gui
{
	/// <summary>
	/// Raised before a dialog saves a project file; a handler cancels the save.
	/// </summary>
	[Serializable]
	public class PreSaveEventArgs : EventArgs
	{
		public PreSaveEventArgs(string filePath)
		{
			FilePath = filePath;
		}

		public string FilePath { get; private set; }
		public bool Cancel { get; set; }
	}

	/// <summary>
	/// Hands a dialog's PreProjectSave on to its host's handlers (across application domains).
	/// </summary>
	public class ManageOutputsCallbacks : MarshalByRefObject
	{
		public event EventHandler<PreSaveEventArgs> PreProjectSave;

		public void PreProjectSaveCallback(object sender, PreSaveEventArgs e)
		{
			if (PreProjectSave != null)
				PreProjectSave(sender, e);
		}
	}
}
