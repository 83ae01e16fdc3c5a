namespace CodeSmith.Gui
{
	/// <summary>
	/// Specifies the view mode for the Code Template Explorer
	/// </summary>
	public enum ExplorerViewMode
	{
		/// <summary>
		/// Stored by name in the settings XML, so renaming a member breaks loading of existing
		/// files.
		/// </summary>
		Folder = 0,
		TargetLanguage = 1,
	}
}
