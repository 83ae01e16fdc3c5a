namespace CodeSmith.Gui.Wpf.Shell
{
	/// <summary>
	/// The services the shell's windows share, registered by the program as it starts.
	/// </summary>
	public static class ShellServices
	{
		public static ThemeService ThemeService { get; set; }
	}

	/// <summary>
	/// The shell's theme service. The windows keep the system's theme, so it holds nothing yet;
	/// no WPF type is named here, as the Explorer creates it before the licence check.
	/// </summary>
	public class ThemeService
	{
	}
}
