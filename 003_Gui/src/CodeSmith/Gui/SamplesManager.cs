using System;
using System.IO;
using System.Windows.Forms;
using Ionic.Zip;

namespace CodeSmith.Gui
{
	/// <summary>
	/// Unzips the samples (Samples.zip) and the maps (Maps.zip), which ship in the program's
	/// folder, into the sample and maps folders of the configuration.
	/// </summary>
	public static class SamplesManager
	{
		/// <summary>
		/// True until both folders exist, so a first start extracts them.
		/// </summary>
		public static bool ShouldExtractSamplesAndMaps()
		{
			CodeSmith.Engine.Configuration configuration = CodeSmith.Engine.Configuration.Instance;
			return !Directory.Exists(configuration.CodeSmithSampleDirectory) || !Directory.Exists(configuration.CodeSmithMapsDirectory);
		}

		/// <summary>
		/// Extracts both, showing the progress in a window of its own.
		/// </summary>
		public static void ExtractSamplesAndMapsWithUi(bool overwrite)
		{
			using (Form form = new Form())
			{
				ProgressBar progressBar = new ProgressBar { Dock = DockStyle.Fill };
				form.Controls.Add(progressBar);
				form.ClientSize = new System.Drawing.Size(320, 24);
				form.FormBorderStyle = FormBorderStyle.FixedToolWindow;
				form.StartPosition = FormStartPosition.CenterScreen;
				form.Text = "Extracting Samples...";
				form.Shown += delegate
				{
					try
					{
						ExtractSamplesAndMaps(overwrite, delegate(object sender, ExtractProgressEventArgs e)
						{
							if (e.EventType != ZipProgressEventType.Extracting_AfterExtractEntry)
								return;

							progressBar.Maximum = e.EntriesTotal;
							progressBar.Value = e.EntriesExtracted;
							Application.DoEvents();
						});
					}
					catch (Exception ex)
					{
						ErrorDialog.Show(form, ex);
					}

					form.Close();
				};
				form.ShowDialog();
			}
		}

		public static void ExtractSamplesAndMaps(bool overwrite, EventHandler<ExtractProgressEventArgs> progress)
		{
			Extract("Samples.zip", CodeSmith.Engine.Configuration.Instance.CodeSmithSampleDirectory, overwrite, progress);
			ExtractMaps(overwrite, progress);
		}

		public static void ExtractMaps(bool overwrite, EventHandler<ExtractProgressEventArgs> progress)
		{
			Extract("Maps.zip", CodeSmith.Engine.Configuration.Instance.CodeSmithMapsDirectory, overwrite, progress);
		}

		private static void Extract(string zipName, string directory, bool overwrite, EventHandler<ExtractProgressEventArgs> progress)
		{
			using (ZipFile zip = ZipFile.Read(Path.Combine(CodeSmith.Engine.Configuration.Instance.ApplicationDirectory, zipName)))
			{
				if (progress != null)
					zip.ExtractProgress += progress;

				zip.ExtractAll(directory, overwrite ? ExtractExistingFileAction.OverwriteSilently : ExtractExistingFileAction.DoNotOverwrite);
			}
		}
	}
}
