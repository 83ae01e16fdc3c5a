using System;
using System.Linq;
using System.Windows.Forms;
using CodeSmith.Insight.Client;
using NUnit.Framework;

[assembly: CodeSmith.Insight.Client.Configuration.InsightSetting("AttributeSetting", "from attribute")]

namespace CodeSmith.Insight.Client.Tests
{
	/// <summary>
	/// Starts the report server stand-in at the configured ServerUrl for all tests.
	/// </summary>
	[SetUpFixture]
	public class Fixture
	{
		public static InsightServer.InsightServer Server { get; private set; }

		public static void StartServer()
		{
			Server = new InsightServer.InsightServer(InsightManager.Current.Configuration.ServerUrl);
			Server.Settings["SupportEmail"] = "support@localhost";
			Server.Settings["SavedSetting"] = "from server";
			Server.ConfigurationVersion = Environment.TickCount;
			Server.Start();
		}

		public static void StopServer()
		{
			Server.Dispose();
		}

		[OneTimeSetUp]
		public void SetUp()
		{
			StartServer();
		}

		[OneTimeTearDown]
		public void TearDown()
		{
			StopServer();
		}

		/// <summary>
		/// Runs the action on the first shown form of type T (as a modal dialog blocks the test),
		/// from a timer of the UI thread.
		/// </summary>
		public static void WhenShown<T>(Action<T> action) where T : Form
		{
			WhenShown(form => form is T, form => action((T)form));
		}

		public static void WhenShown(Func<Form, bool> match, Action<Form> action)
		{
			var timer = new Timer { Interval = 200 };
			timer.Tick += (sender, e) =>
			{
				Form form = Application.OpenForms.Cast<Form>().FirstOrDefault(f => f.Visible && match(f));
				if (form == null)
					return;

				timer.Dispose();
				action(form);
			};
			timer.Start();
		}

		/// <summary>
		/// Answers the next message box with its button of that text.
		/// </summary>
		public static void Answer(string button)
		{
			WhenShown(form => form.GetType().Name == "MessageBoxForm", form => Find<Button>(form, b => b.Text == button).PerformClick());
		}

		/// <summary>
		/// Saves the next file dialog to that path.
		/// </summary>
		public static void SaveAs(string path)
		{
			WhenShown(form => form.Text == "Save As", form =>
			{
				Find<ComboBox>(form, c => c.Text.EndsWith(".zip")).Text = path;
				Find<Button>(form, b => b.Text == "Save").PerformClick();
			});
		}

		/// <summary>An exception that was thrown, so that it carries a stack trace.</summary>
		public static Exception Thrown(string message)
		{
			try
			{
				throw new InvalidOperationException(message);
			}
			catch (Exception ex)
			{
				return ex;
			}
		}

		public static T Find<T>(Control root, Func<T, bool> match = null) where T : Control
		{
			foreach (Control control in root.Controls)
			{
				var found = control as T;
				if (found != null && (match == null || match(found)))
					return found;

				found = Find(control, match);
				if (found != null)
					return found;
			}

			return null;
		}
	}
}
