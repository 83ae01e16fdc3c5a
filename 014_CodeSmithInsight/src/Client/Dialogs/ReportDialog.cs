/*
 * A three-step feedback dialog that opens on the search panel. Clicking a result's second column
 * switches it to the vote panel, and pressing the next button on search switches it to the
 * feedback form. SetState keeps CurrentState, the header text, the next button's label and which
 * one of the three docked panels is visible in step, and every step change goes through it. In the
 * vote and feedback steps the next button submits through InsightManager.Current and closes the
 * dialog only when the send method returns true.
 */
using System;
using System.Windows.Forms;

using CodeSmith.Insight.Model;

namespace CodeSmith.Insight.Client.Dialogs
{
	public partial class ReportDialog : Form
	{
		public enum InsightDialogState
		{
			Search,
			Feedback,
			Vote
		}

		/// <summary>
		/// Set only by SetState; nextButton_Click branches on it to decide what the next button
		/// does.
		/// </summary>
		public InsightDialogState CurrentState { get; private set; }

		public ReportDialog()
		{
			InitializeComponent();
		}

		/// <summary>
		/// Grid content clicks and double clicks both go to OnCellClick, and focus goes to the
		/// search box so typing can start at once.
		/// </summary>
		private void InsightDialog_Load(object sender, EventArgs e)
		{
			SetState(InsightDialogState.Search);

			searchInsightControl.searchDataGridView.CellContentClick += OnCellClick;
			searchInsightControl.searchDataGridView.CellDoubleClick += OnCellClick;
			searchInsightControl.searchTextBox.Focus();
			searchInsightControl.searchTextBox.Select();
		}

		private void OnCellClick(object sender, DataGridViewCellEventArgs e)
		{
			// Only column index 1, the second column, opens a vote; clicks in any other column are
			// ignored.
			if (e.ColumnIndex != 1)
				return;

			if (searchInsightControl.searchDataGridView.CurrentRow == null)
				return;

			SearchData search = searchInsightControl.searchDataGridView.CurrentRow.DataBoundItem as SearchData;
			// Rows whose bound item is not a SearchData, or whose IsDisplay is set, do not lead to
			// a vote.
			if (search == null || search.IsDisplay)
				return;

			// The result is handed to the vote control before the switch, so the vote panel
			// already holds its case when it becomes visible.
			_voteControl.SetSearchResult(search);
			SetState(InsightDialogState.Vote);
		}

		private void nextButton_Click(object sender, EventArgs e)
		{
			switch (CurrentState)
			{
				case InsightDialogState.Search:
					{
						// The selected search tab picks the feedback type: index 1 checks problem,
						// 2 question, and any other index, such as 0, idea. The search text then
						// becomes the title.
						if (searchInsightControl.searchTabControl.SelectedIndex == 1)
							_submitReportControl.problemRadioButton.Checked = true;
						else if (searchInsightControl.searchTabControl.SelectedIndex == 2)
							_submitReportControl.questionRadioButton.Checked = true;
						else
							_submitReportControl.ideaRadioButton.Checked = true;

						_submitReportControl.titleTextBox.Text = searchInsightControl.searchTextBox.Text;
						SetState(InsightDialogState.Feedback);
						break;
					}
				case InsightDialogState.Feedback:
					{
						// When sending fails the dialog stays in its current step so the user can
						// correct the input and press again.
						if (!SendFeedback())
							break;

						SetState(InsightDialogState.Search);
						Close();
						break;
					}
				case InsightDialogState.Vote:
					{
						if (!SendVote())
							break;

						SetState(InsightDialogState.Search);
						Close();
						break;
					}
				default:
					SetState(InsightDialogState.Search);
					break;
			}
		}

		private bool SendVote()
		{
			// Nothing is built or sent while the vote control reports invalid input.
			if (!_voteControl.Validate())
				return false;

			var search = _voteControl.SearchResult;

			var vote = new Vote();
			vote.CaseId = search.Id;
			vote.Description = _voteControl.commentTextBox.Text;
			vote.EmailAddress = _voteControl.emailTextBox.Text;

			// SubmitVote returns its response on this thread, so the buttons stay disabled and the
			// wait cursor shows until it returns.
			Cursor = Cursors.WaitCursor;
			backButton.Enabled = false;
			nextButton.Enabled = false;
			cancelButton.Enabled = false;

			var response = InsightManager.Current.SubmitVote(vote);

			backButton.Enabled = true;
			nextButton.Enabled = true;
			cancelButton.Enabled = true;
			Cursor = Cursors.Default;

			if (response == null)
			{
				MessageBox.Show(this, "An error occurred sending your vote: No response from server.", "Error Sending Vote", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			if (!string.IsNullOrEmpty(response.ExceptionMessage))
			{
				MessageBox.Show(this, "An error occurred sending your vote: " + Environment.NewLine + Environment.NewLine + response.ExceptionMessage, "Error Sending Vote", MessageBoxButtons.OK, MessageBoxIcon.Error);
				return false;
			}

			// A null response or a non-empty ExceptionMessage shows an error box; any other status
			// that is not Successful returns false without a message.
			return response.Status == ResponseStatusType.Successful;
		}

		private bool SendFeedback()
		{
			// Title and description are required: every box shows its error, and the step stays
			// while either is empty.
			if (!_submitReportControl.ValidateChildren() || _submitReportControl.titleTextBox.TextLength == 0 || _submitReportControl.descriptionTextBox.TextLength == 0)
				return false;

			var data = InsightManager.Current.CreateCase();

			// Maps the checked radio button to a case type: idea gives FeatureRequest, problem
			// gives DefectReport, and anything else gives Inquiry.
			if (_submitReportControl.ideaRadioButton.Checked)
				data.CaseType = CaseType.FeatureRequest;
			else if (_submitReportControl.problemRadioButton.Checked)
				data.CaseType = CaseType.DefectReport;
			else
				data.CaseType = CaseType.Inquiry;

			data.EmailAddress = _submitReportControl.emailTextBox.Text;
			data.Title = _submitReportControl.titleTextBox.Text;
			data.Description = _submitReportControl.descriptionTextBox.Text;

			Cursor = Cursors.WaitCursor;
			backButton.Enabled = false;
			nextButton.Enabled = false;
			cancelButton.Enabled = false;

			// The result of SubmitCase is not inspected, so SendFeedback returns true once this
			// call returns.
			InsightManager.Current.SubmitCase(data);

			backButton.Enabled = true;
			nextButton.Enabled = true;
			cancelButton.Enabled = true;
			Cursor = Cursors.Default;

			return true;
		}

		private void cancelButton_Click(object sender, EventArgs e)
		{
			Close();
		}

		private void backButton_Click(object sender, EventArgs e)
		{
			SetState(InsightDialogState.Search);
		}

		/// <summary>
		/// The back button is shown only in the Vote and Feedback steps. Any state other than Vote
		/// or Feedback falls to the search layout.
		/// </summary>
		private void SetState(InsightDialogState state)
		{
			CurrentState = state;

			switch (state)
			{
				case InsightDialogState.Vote:
				{
					headerLabel.Text = "If this is what you are looking for, you may submit a vote to increase its priority.";
					backButton.Visible = true;
					nextButton.Text = "Submit Vote";

					searchInsightControl.Visible = false;
					_submitReportControl.Visible = false;
					_voteControl.Visible = true;

					break;
				}
				case InsightDialogState.Feedback:
				{
					headerLabel.Text = "You have chosen to enter a new feedback item.  Please add the details below.";
					backButton.Visible = true;
					nextButton.Text = "Submit Feedback";

					searchInsightControl.Visible = false;
					_submitReportControl.Visible = true;
					_voteControl.Visible = false;

						break;
				}
				default:
				{
					headerLabel.Text = "Please describe your feedback below and we will look for existing feedback items so you can vote for them.";
					backButton.Visible = false;
					nextButton.Text = "Add Feedback";

					searchInsightControl.Visible = true;
					_submitReportControl.Visible = false;
					_voteControl.Visible = false;

						break;
				}
			}
		}
	}
}
