/*
 * Drives ReportDialog: a SearchControl whose tabs pick the case type, a step to add a description
 * in SubmitReportControl, and a VoteControl for voting on a found case. Next clicks whichever
 * button starts with Add or Submit, so one helper moves through every step. SetUp opens a fresh
 * dialog and TearDown disposes it; a test that submits calls Open again, because a finished dialog
 * is hidden.
 */
using System.Linq;
using System.Windows.Forms;
using CodeSmith.Insight.Client.Dialogs;
using CodeSmith.Insight.Model;
using NUnit.Framework;

namespace CodeSmith.Insight.Client.Tests
{
	/// <summary>
	/// The feedback dialog: search, feedback of each type, a vote.
	/// </summary>
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public class ReportDialogTests
	{
		private ReportDialog _dialog;

		[SetUp]
		public void Open()
		{
			_dialog = new ReportDialog();
			_dialog.Show();
			Application.DoEvents();
		}

		[TearDown]
		public void Close()
		{
			_dialog.Dispose();
		}

		private SearchControl SearchControl
		{
			get { return Fixture.Find<SearchControl>(_dialog); }
		}

		private void Next()
		{
			Fixture.Find<Button>(_dialog, b => b.Text.StartsWith("Add") || b.Text.StartsWith("Submit")).PerformClick();
			Application.DoEvents();
		}

		private void Search(string text, int tab)
		{
			// The tab is chosen before searching because the results are limited to that tab's
			// case type.
			Fixture.Find<TabControl>(SearchControl).SelectedIndex = tab;
			Fixture.Find<TextBox>(SearchControl).Text = text;
			Fixture.Find<Button>(SearchControl).PerformClick();
			Application.DoEvents();
		}

		private void SubmitFeedback(int tab, string title)
		{
			Fixture.Find<TabControl>(SearchControl).SelectedIndex = tab;
			Fixture.Find<TextBox>(SearchControl).Text = title;
			Next();
			Fixture.Find<TextBox>(Fixture.Find<SubmitReportControl>(_dialog), t => t.Name == "descriptionTextBox").Text = title + " in detail";
			Next();
		}

		[Test]
		public void EachTabSubmitsFeedbackOfItsType()
		{
			// Tabs 0, 1 and 2 map to FeatureRequest, DefectReport and Inquiry, in that order.
			var expected = new[] { "FeatureRequest", "DefectReport", "Inquiry" };
			for (int tab = 0; tab < 3; tab++)
			{
				// The previous submission hid the dialog, so each later tab needs a new one.
				if (tab > 0)
					Open();
				SubmitFeedback(tab, "Feedback " + tab);

				Assert.IsFalse(_dialog.Visible);
				var report = Fixture.Server.Cases.Last();
				Assert.AreEqual(expected[tab], (string)report["caseType"]);
				Assert.AreEqual("Feedback " + tab, (string)report["title"]);
				Assert.AreEqual("Feedback " + tab + " in detail", (string)report["description"]);
			}
		}

		[Test]
		public void FeedbackWithNoDescriptionStaysOnItsStepAndSendsNothing()
		{
			Fixture.Find<TextBox>(SearchControl).Text = "No detail";
			Next();
			// Counted after the first step, so the second Next, which would submit, can be shown
			// to send nothing while the description is empty.
			int sent = Fixture.Server.Cases.Count();
			Next();

			Assert.IsTrue(_dialog.Visible);
			Assert.AreEqual(sent, Fixture.Server.Cases.Count());
		}

		[Test]
		public void SearchFindsCasesOfTheTabsTypeAndVotingCountsAVote()
		{
			SubmitFeedback(0, "Export the schema to PDF");
			Open();

			// Tab 1 searches another case type, so the feature request is not found and the first
			// row is only a display row.
			Search("schema pdf", 1);
			var grid = Fixture.Find<DataGridView>(SearchControl);
			Assert.IsTrue(((SearchData)grid.Rows[0].DataBoundItem).IsDisplay, "no problem matches");

			Search("schema pdf", 0);
			var found = (SearchData)grid.Rows[0].DataBoundItem;
			Assert.AreEqual("Export the schema to PDF", found.Title);

			// OnCellContentClick is protected; invoking it for column 1 of row 0 acts as clicking
			// that cell's content, which leads to the vote step.
			grid.CurrentCell = grid[1, 0];
			typeof(DataGridView).GetMethod("OnCellContentClick", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Instance)
				.Invoke(grid, new object[] { new DataGridViewCellEventArgs(1, 0) });
			Fixture.Find<TextBox>(Fixture.Find<VoteControl>(_dialog), t => t.Multiline).Text = "Me too.";
			Next();

			Assert.IsFalse(_dialog.Visible);
			// The case is matched by id: its vote count is now one and the vote's text is
			// recorded.
			var report = Fixture.Server.Cases.Single(c => (int)c["id"] == found.Id);
			Assert.AreEqual(1, (int)report["votes"]);
			Assert.AreEqual("Me too.", (string)Fixture.Server.Votes.Last()["description"]);
		}
	}
}
