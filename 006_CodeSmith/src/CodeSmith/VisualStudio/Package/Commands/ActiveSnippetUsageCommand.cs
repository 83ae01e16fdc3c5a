/*
 * Reuses ActiveSnippetCommand's visibility rule, generator setup and event callbacks, but leaves
 * the document unchanged. It applies the same license check and reads the same anchor line. It
 * then asks the generator to write usage information for that line to the output and opens the
 * output window. The status text is cleared at the end either way.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.Windows.Forms;

using EnvDTE;

using CodeSmith.Engine;
using CodeSmith.Engine.Diagnostics;
using CodeSmith.VisualStudio.Package.Services;

namespace CodeSmith.VisualStudio.Package.Commands
{
	public class ActiveSnippetUsageCommand : ActiveSnippetCommand
	{
		public ActiveSnippetUsageCommand(CommandID id) : base(id) { }

		public override void Invoke()
		{
			try
			{
				if (!CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Professional | CodeSmithEditions.Enterprise))
				{
					string message = string.Format("The feature you are trying to access ({0}) requires a Generator {1} license.  Your license is a Generator {2} license.  If you would like to upgrade your license, please visit our website http://www.generator-tools.example/ or contact sales@generator-tools.example.", "CodeSmith Visual Studio integration", "Professional", CodeSmithLicense.GetLicenseName());

					MessageBox.Show(message, "CodeSmith Visual Studio integration", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
					return;
				}
			}
			catch (Exception ex)
			{
				ServiceFactory.Logging.WriteError(ex);
				return;
			}

			try
			{
				if (((_DTE)ServiceFactory.Application).ActiveDocument == null) return;

                TextSelection sel = ((_DTE)ServiceFactory.Application).ActiveDocument.Selection as TextSelection;
				if (sel == null) return;

				ServiceFactory.Logging.Clear();

				EditPoint p = sel.AnchorPoint.CreateEditPoint();
				int line = p.Line;
				p.StartOfLine();
				string lineText = p.GetText(p.LineLength);

				// The full path is passed here, where the parent command passes only the file
				// name.
				string fileName = ((_DTE)ServiceFactory.Application).ActiveDocument.FullName;

				var generator = CreateGenerator();

				ServiceFactory.Status.UpdateText("ActiveSnippet Usage...");

				// The usage text reaches the log through the callbacks wired in CreateGenerator.
				// The output window is then shown whether or not any text was written.
				generator.OutputUsage(lineText, fileName);
			    ServiceFactory.Logging.ShowCodeSmithOutputWindow();
			}
			catch (ArgumentException ex)
			{
				Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, String.Format("ActiveSnippetCommand.Invoke() ArgumentException: {0}", ex));
			}
			catch (Exception ex)
			{
				ServiceFactory.Logging.WriteError(ex);
			}
			finally
			{
				ServiceFactory.Status.UpdateText(string.Empty);
			}
		}
	}
}
