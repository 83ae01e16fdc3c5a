/*
 * Drives the trial registration page through the licensing library's registration form, which
 * blocks while shown, with a Windows Forms timer that runs a list of steps on the UI thread. On
 * each tick an open message box is recorded and closed; otherwise the current step is tried on the
 * open form. A step that cannot act yet returns false and is retried on the next tick. The
 * expected outcomes are a notice for an empty key, a refusal of keys on Try, a message that a full
 * key must use Register, and a refused registration on the standard page.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using System.Windows.Forms;
using NUnit.Framework;
using ZaltaVex.Licensing.v5;

namespace CodeSmith.Engine.Tests
{
	// The window controls, not the engine's template control CodeSmith.Engine.Control.
	using Control = System.Windows.Forms.Control;

	/// <summary>
	/// The generator's trial page, shown in the licensing library's form as the registration page
	/// of an evaluation licence (behind the check: the licence is made here, not validated).
	/// </summary>
	[TestFixture, Apartment(ApartmentState.STA)]
	public class TrialRegistrationTests
	{
		/// <summary>
		/// The registration limit requires a serial number, so an empty key is rejected before any
		/// check of its value.
		/// </summary>
		private static SecureLicense NewLicense(LicenseFile file, string type, string prefix)
		{
			SecureLicense license = new SecureLicense { Type = type };
			license.SerialNumberInfo.Prefix = prefix;
			RegistrationLimit registration = new RegistrationLimit();
			registration.RequiredFields.Add("SerialNumber");
			license.Limits.Add(registration);
			file.Licenses.Add(license);
			return license;
		}

		/// <summary>
		/// Depth-first search returning the first control, the parent included, for which match
		/// holds, or null.
		/// </summary>
		private static Control Find(Control parent, Func<Control, bool> match)
		{
			if (match(parent))
				return parent;
			return parent.Controls.Cast<Control>().Select(c => Find(c, match)).FirstOrDefault(c => c != null);
		}

		/// <summary>Clicks after the timer's tick returns, so a dialog the click opens doesn't hold the tick.</summary>
		private static bool Click(SuperForm form, string button)
		{
			// Only an enabled button with that name counts, so a step waits until the page enables
			// it.
			Button target = (Button)Find(form, c => c is Button && c.Name == button && c.Enabled);
			if (target == null)
				return false;
			form.BeginInvoke(new MethodInvoker(target.PerformClick));
			return true;
		}

		private static bool Key(SuperForm form, string key)
		{
			// Find returns null when the active page has no licence code box, and setting Text
			// then throws.
			Find(form.ActivePanel, c => c is LicenseCodeTextBox).Text = key;
			return true;
		}

		[Test]
		public void TryAndRegisterAreRefusedAndAnEmptyKeyIsReported()
		{
			LicenseFile file = new LicenseFile();
			SecureLicense trial = NewLicense(file, "Evaluation Edition", "EVAL");
			NewLicense(file, "Professional Edition", "PROF");
			((RegistrationLimit)trial.Limits[typeof(RegistrationLimit)]).CustomForms["DEFAULT"] = typeof(TrialRegistrationPanel).FullName;

			List<string> messages = new List<string>(), reports = new List<string>(), pages = new List<string>();
			Func<SuperForm, bool>[] steps =
			{
				f => f.ActivePanel is TrialRegistrationPanel && Click(f, "UI_Try"),
				f => Key(f, "PROF-5678") && Click(f, "UI_Try"),
				f => Key(f, "EVAL-1234") && Click(f, "UI_Try"),
				f => f.ActivePanel is ErrorReportPanel && Click(f, "UI_Close"),
				f => f.ActivePanel is TrialRegistrationPanel && Key(f, "PROF-5678") && Click(f, "UI_Register"),
				f => f.ActivePanel is RegistrationPanel && Key(f, "PROF-5678") && Click(f, "UI_Register"),
				f => f.ActivePanel is ErrorReportPanel,
			};
			// ticks caps the run at 300 ticks of 200 ms, about a minute, after which the form is
			// closed anyway.
			int step = 0, ticks = 0;
			System.Windows.Forms.Timer timer = new System.Windows.Forms.Timer { Interval = 200 };
			timer.Tick += delegate
			{
				SuperForm form = Application.OpenForms.OfType<SuperForm>().FirstOrDefault();
				MessageBoxEx box = Application.OpenForms.OfType<MessageBoxEx>().FirstOrDefault();
				if (box != null)
				{
					messages.Add(box.Message);
					box.Close();
				}
				else if (form != null && step < steps.Length && steps[step](form))
				{
					// Recorded before the click takes effect, because Click only queues it, so
					// pages lists the page each step acted on.
					pages.Add(form.ActivePanel.GetType().Name);
					if (form.ActivePanel is ErrorReportPanel)
						reports.Add(((ErrorReportPanel)form.ActivePanel).Report);
					step++;
				}
				if (form != null && (step == steps.Length || ++ticks > 300))
				{
					timer.Stop();
					form.Close();
				}
			};
			timer.Start();

			// Shows the form modally; the call returns once the timer closes it, after the last
			// step or at the tick cap.
			trial.ShowRegistrationForm(null, typeof(CodeSmithLicense), new LicenseValidationRequestInfo());
			timer.Dispose();

			Assert.AreEqual(steps.Length, step, "pages: " + string.Join(", ", pages));
			// Try with no key gives the required-field notice; Try with the full edition key gives
			// the must-use-Register message.
			CollectionAssert.AreEqual(new[] { SR.GetString("UI_FieldRequiredNotice", SR.GetString("UI_SerialNumber")), SR.GetString("E_MustUseRegister") }, messages);
			// Register on the trial page opens the standard registration page, the one the sixth
			// step acts on.
			Assert.AreEqual("RegistrationPanel", pages[5]);
			Assert.AreEqual(2, reports.Count);
			StringAssert.StartsWith(SR.GetString("E_CouldNotRegister"), reports[0]);
			StringAssert.Contains(SR.GetString("E_RegistrationRefused", "EVAL-1234"), reports[0]);
			StringAssert.Contains(SR.GetString("E_RegistrationRefused", "PROF-5678"), reports[1]);
		}
	}
}
