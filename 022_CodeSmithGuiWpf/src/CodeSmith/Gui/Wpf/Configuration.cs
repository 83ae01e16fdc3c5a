using System;
using System.Diagnostics;
using System.IO;

namespace CodeSmith.Gui.Wpf
{
	/// <summary>
	/// The shell's view of the settings: the engine's (folders and configuration) and the GUI's
	/// editor setting.
	/// </summary>
	public class Configuration
	{
		public static Configuration Instance { get; } = new Configuration();

		private Configuration() { }

		/// <summary>
		/// Creates the user's and the application's configuration folders (their getters create
		/// them) and loads the engine's configuration (its first use initializes it).
		/// </summary>
		public void EnsureInitialize()
		{
			_ = Engine.Configuration.UserConfigurationDirectory;
			_ = Engine.Configuration.ApplicationConfigurationDirectory;
			_ = Engine.Configuration.Instance;
		}

		/// <summary>
		/// Starts the configured edit application on the file, as the explorer's Edit does.
		/// </summary>
		public void OpenEditApplication(string fileName)
		{
			string editApplication = Gui.Configuration.GetConfiguration().EditApplication;
			if (string.IsNullOrEmpty(editApplication))
				throw new InvalidOperationException("No edit application is set. Choose one with the template explorer's 'set editor' button.");

			Process.Start(editApplication, "\"" + Path.GetFullPath(fileName) + "\"");
		}
	}
}
