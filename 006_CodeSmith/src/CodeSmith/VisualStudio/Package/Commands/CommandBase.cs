/*
 * Base for the package's menu commands. Every shell entry point (the two Invoke overrides and the
 * explicit IMenuCommandInvokeEx method) funnels into the parameterless Invoke that subclasses
 * supply, and their arguments and options are ignored. Each entry point handles errors the same
 * way. A feature-not-allowed error becomes a message box, license exceptions are swallowed, and
 * anything else is logged.
 */
using System;
using System.ComponentModel.Design;
using System.Windows.Forms;

using Microsoft.VisualStudio.OLE.Interop;
using Microsoft.VisualStudio.Shell;

using CodeSmith.Engine;
using CodeSmith.Engine.Utility;
using CodeSmith.VisualStudio.Package.Services;

namespace CodeSmith.VisualStudio.Package.Commands
{
	public abstract class CommandBase : OleMenuCommand, IMenuCommandInvokeEx
	{
		public CommandBase(CommandID id)
			: base(null, id)
		{
			// Subscribed once in the constructor, so a subclass override runs on every status
			// query.
			BeforeQueryStatus += OnBeforeQueryStatus;
		}

		protected virtual void OnBeforeQueryStatus(object sender, EventArgs e) { }

		public override void Invoke(object inArg)
		{
			try
			{
				Invoke();
			}
			catch (FeatureNotAllowedException ex)
			{
				MessageBox.Show(ex.Message, "CodeSmith Generator Visual Studio integration", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			catch (Exception ex)
			{
				// License exceptions are dropped silently. Every other exception goes to the log.
				if (!ExceptionHelper.IsLicenseException(ex))
				{
					ServiceFactory.Logging.WriteError(ex);
				}
			}
		}

		public override void Invoke(object inArg, IntPtr outArg)
		{
			try
			{
				Invoke();
			}
			catch (FeatureNotAllowedException ex)
			{
				MessageBox.Show(ex.Message, "CodeSmith Generator Visual Studio integration", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			catch (Exception ex)
			{
				if (!ExceptionHelper.IsLicenseException(ex))
				{
					ServiceFactory.Logging.WriteError(ex);
				}
			}
		}

		/// <summary>
		/// This path is taken when the shell also passes execution options. The options are not
		/// used.
		/// </summary>
		void IMenuCommandInvokeEx.Invoke(object inArg, IntPtr outArg, OLECMDEXECOPT options)
		{
			try
			{
				Invoke();
			}
			catch (FeatureNotAllowedException ex)
			{
				MessageBox.Show(ex.Message, "CodeSmith Generator Visual Studio integration", MessageBoxButtons.OK, MessageBoxIcon.Exclamation);
			}
			catch (Exception ex)
			{
				if (!ExceptionHelper.IsLicenseException(ex))
				{
					ServiceFactory.Logging.WriteError(ex);
				}
			}
		}
	}
}
