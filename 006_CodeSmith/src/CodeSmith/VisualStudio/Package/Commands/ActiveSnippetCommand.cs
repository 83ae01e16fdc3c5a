/*
 * Turns the editor line under the selection anchor into generated code and writes that code over
 * the line. OnBeforeQueryStatus shows the command only while the active document has a text
 * selection. Invoke checks the license edition first, then reads the whole anchor line and passes
 * it and the document's file name to a generator. CreateGenerator builds that generator and wires
 * its events to one cached callback object. The callback raises this class's handlers, which send
 * status, progress, output text and errors to the status bar and the logging service. The status
 * text is cleared in a finally block whether the run succeeds or fails.
 */
using System;
using System.ComponentModel.Design;
using System.Diagnostics;
using System.IO;
using System.Windows.Forms;

using EnvDTE;

using CodeSmith.Engine;
using CodeSmith.Engine.Diagnostics;
using CodeSmith.Gui;
using CodeSmith.VisualStudio.Package.Services;

namespace CodeSmith.VisualStudio.Package.Commands
{
	public class ActiveSnippetCommand : CommandBase
	{
		private GenerateOutputsCallback _callback;

		public ActiveSnippetCommand(CommandID id) : base(id) { }

		/// <summary>
		/// Built on first access and kept in _callback, so every generator from CreateGenerator
		/// reports through one object and the four handlers are subscribed only once. If building
		/// or subscribing throws, the message is traced and the exception is rethrown to the
		/// caller.
		/// </summary>
		internal GenerateOutputsCallback Callback
		{
			get
			{
				if (_callback == null)
				{
					Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "ActiveSnippetCommand.Callback: Registering Callbacks.");

					try
					{
						_callback = new GenerateOutputsCallback();
						_callback.GeneratorError += OnGeneratorError;
						_callback.OutputString += OnGeneratorOutputString;
						_callback.Progress += OnGeneratorProgress;
						_callback.StatusChanged += OnGeneratorStatusChanged;
					}
					catch (Exception ex)
					{
						Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "ActiveSnippetCommand.Callback Exception: " + ex.Message);
						Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "ActiveSnippetCommand.Callback Inner Exception: " + ex.InnerException);
						throw;
					}

					Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "ActiveSnippetCommand.Callback: Callbacks Registered.");
				}

				return _callback;
			}
		}

		protected override void OnBeforeQueryStatus(object sender, EventArgs e)
		{
			try
			{
                // The command is visible only when an active document exists and its Selection is
                // a TextSelection, so non-text documents hide it. Visible is written only when the
                // value changes.
                bool visible = ((_DTE)ServiceFactory.Application).ActiveDocument != null && ((_DTE)ServiceFactory.Application).ActiveDocument.Selection is TextSelection;
				if (Visible != visible)
				{
					Visible = visible;
				}
			}
			catch (ArgumentException ex)
			{
				Visible = false;
				Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, String.Format("ActiveSnippetCommand.OnBeforeQueryStatus(object sender, EventArgs e) ArgumentException: {0}", ex));
			}
			catch (Exception ex)
			{
				ServiceFactory.Logging.WriteError(ex);
			}
		}

		public override void Invoke()
		{
			Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "ActiveSnippetCommand.Invoke(): Start.");

			try
			{
				// Only the Professional or Enterprise edition bits pass. Otherwise the user sees a
				// message box and nothing is generated. If the check itself throws, the error is
				// logged and the command also stops.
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

				// Clears the log, so the output window shows only the messages from this run.
				ServiceFactory.Logging.Clear();

				// The anchor point, not the active point, picks the line, so a selection over
				// several lines uses the line where the selection began. StartOfLine then
				// GetText(LineLength) reads the entire line. For example, with the caret at column
				// 10 of a 20-character line, all 20 characters are read.
				EditPoint p = sel.AnchorPoint.CreateEditPoint();
				int line = p.Line;
				p.StartOfLine();
				string lineText = p.GetText(p.LineLength);

				// Only the file name, without its directory, is passed to the generator.
				string fileName = Path.GetFileName(((_DTE)ServiceFactory.Application).ActiveDocument.FullName);

				var generator = CreateGenerator();

				ServiceFactory.Status.UpdateText("Generating ActiveSnippet code...");
				string code;
				// On failure, the errors have already reached the log through the callbacks. The
				// output window is opened and the line is left unchanged.
				bool success = generator.GenerateSnippet(lineText, fileName, out code);
				if (!success)
				{
					ServiceFactory.Logging.ShowCodeSmithOutputWindow();
					return;
				}
				// Overwrites LineLength characters from the start of the line with the generated
				// code and auto-formats it. The line break itself is kept.
				p.ReplaceText(p.LineLength, code, (int)vsEPReplaceTextOptions.vsEPReplaceTextAutoformat);
			}
			catch (ArgumentException ex)
			{
				Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, String.Format("ActiveSnippetCommand.Invoke() ArgumentException: {0}", ex));
				return;
			}
			catch (Exception ex)
			{
				ServiceFactory.Logging.WriteError(ex);
			}
			finally
			{
				ServiceFactory.Status.UpdateText(string.Empty);
			}

			Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "ActiveSnippetCommand.Invoke(): End.");
		}

		/// <summary>
		/// The generator comes from CreateInstance on ServiceFactory.CodeSmithDomain. Its four
		/// events are wired to the shared Callback's forwarding methods, and debug output,
		/// temp-file keeping and verbose mode are all switched off.
		/// </summary>
		protected ActiveSnippetGenerator CreateGenerator()
		{
			Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "ActiveSnippetCommand.CreateGenerator(): Creating Instance of ActiveSnippetGenerator.");

			var generator = ServiceFactory.CodeSmithDomain.CreateInstance<ActiveSnippetGenerator>();

			Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "ActiveSnippetCommand.CreateGenerator(): Created Instance of ActiveSnippetGenerator.");

			Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "ActiveSnippetCommand.CreateGenerator: Registering Callbacks.");
			generator.Progress += Callback.ProgressCallback;
			generator.OutputString += Callback.OutputStringCallback;
			generator.GeneratorError += Callback.GeneratorErrorCallback;
			generator.StatusChanged += Callback.StatusChangedCallback;
			Trace.WriteLineIf(CodeSmithTraceSwitch.Current.TraceInfo, "ActiveSnippetCommand.CreateGenerator: Callbacks Registered.");

			generator.Debug = false;
			generator.KeepTempFiles = false;
			generator.Verbose = false;

			return generator;
		}

		protected virtual void OnGeneratorStatusChanged(object sender, MessageEventArgs e)
		{
			ServiceFactory.Status.UpdateText(e.Message);
		}

		protected virtual void OnGeneratorProgress(object sender, GeneratorProgressEventArgs e)
		{
			// The busy flag stays true while Complete is below Total. For example, 3 of 10 keeps
			// the progress bar running and 10 of 10 passes false.
			ServiceFactory.Status.UpdateProgress(e.Complete < e.Total, null, (uint)e.Complete, (uint)e.Total);
		}

		protected virtual void OnGeneratorOutputString(object sender, MessageEventArgs e)
		{
			ServiceFactory.Logging.WriteOutputLine(e.Message);
		}

		protected virtual void OnGeneratorError(object sender, GeneratorErrorEventArgs e)
		{
			// The message ({3}) comes first, then file(line,column) on an indented next line, for
			// example "Unknown property\r\n  Foo.cst(12,5)".
			ServiceFactory.Logging.WriteError("{3}\r\n  {0}({1},{2})", e.File, e.Line, e.Column, e.Message);
		}
	}
}
