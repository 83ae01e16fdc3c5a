/*
 * Runs the whole crash path through the UI: Register hooks the manager, ProcessUnhandledException
 * shows CrashReportForm, the test opens the details window through the form's link, types a
 * description and sends. It then checks the case and its attachments as Fixture.Server received
 * them, and that nothing is left in the queue. The form handlers are armed before the exception is
 * processed, so they act on the forms while that call is showing them.
 */
using System;
using System.Linq;
using System.Windows.Forms;
using CodeSmith.Insight.Client.Dialogs;
using NUnit.Framework;

namespace CodeSmith.Insight.Client.Tests
{
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public class CrashReportTests
	{
		[Test]
		public void UnhandledExceptionOpensTheFormAndSendingDeliversTheCase()
		{
			string details = null;
			InsightManager.Current.Register();
			try
			{
				Fixture.WhenShown<CrashReportForm>(form =>
				{
					// Nested so it is armed only once the crash form is up: it reads the details
					// text, closes that window, then fills the description and clicks Send on the
					// crash form.
					Fixture.WhenShown<CrashDetailsForm>(detailsForm =>
					{
						details = Fixture.Find<TextBox>(detailsForm).Text;
						detailsForm.Close();
						Fixture.Find<TextBox>(form, t => t.Multiline).Text = "Clicked Save.";
						Fixture.Find<Button>(form, b => b.Text == "&Send Report").PerformClick();
					});
					// OnLinkClicked is protected, so reflection raises the click as a user would,
					// which opens CrashDetailsForm.
					typeof(LinkLabel).GetMethod("OnLinkClicked", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
						.Invoke(Fixture.Find<LinkLabel>(form), new object[] { new LinkLabelLinkClickedEventArgs(Fixture.Find<LinkLabel>(form).Links[0]) });
				});
				InsightManager.Current.ProcessUnhandledException(Fixture.Thrown("Crash one"));
			}
			finally
			{
				// Unregister sits in finally so a failure inside the form handlers cannot leave
				// the manager hooked for later tests.
				InsightManager.Current.Unregister();
			}

			StringAssert.Contains("MachineInfo.xml (text/xml)", details);
			var report = Fixture.Server.Cases.Last();
			Assert.AreEqual("CrashReport", (string)report["caseType"]);
			Assert.AreEqual("Crash one", (string)report["title"]);
			Assert.AreEqual("Clicked Save.", (string)report["description"]);
			StringAssert.Contains("InvalidOperationException", (string)report["exceptionDetail"]["exceptionSignature"]);
			Assert.IsNotEmpty((string)report["reportHash"]);
			// The server keys attachments by the message identifier without hyphens, followed by a
			// slash and the file name.
			string id = ((string)report["messageIdentifier"]).Replace("-", "");
			StringAssert.Contains("<MachineInfo", System.Text.Encoding.UTF8.GetString(Fixture.Server.Attachments[id + "/MachineInfo.xml"].ToArray()));
			StringAssert.Contains("CodeSmith.Insight.Client", System.Text.Encoding.UTF8.GetString(Fixture.Server.Attachments[id + "/LoadedModules.xml"].ToArray()));
			// A successful send leaves no manifest behind in the queue.
			Assert.IsEmpty(InsightManager.Current.Queue.GetManifests());
		}
	}
}
