using CodeSmith.Insight.Client;

namespace CodeSmith.Insight.Rules
{
	/// <summary>
	/// The context representing the current post of the client log.
	/// </summary>
	public interface IClientContext
	{
		/// <summary>
		/// The report that has recieved by the server
		/// <remarks>
		/// If your method is called OnCaseReportRecieved than the CaseReport object
		/// is that feedback report data.
		/// </remarks>
		/// </summary>
		CaseReport CaseReport { get; }

		/// <summary>
		/// A dictionary of current configuration data.
		/// <remarks>
		/// If your method is called OnConfigurationRecieved than the Feedback Report
		/// property is that configuration data and the client log id that relates to that data.
		/// </remarks>
		/// </summary>
		IConfigurationDictionary Configuration { get; }

		/// <summary>
		/// When this value is true the posted client log will not be saved to the database
		/// or placed in the response for the client post.
		/// </summary>
		/// <remarks>
		/// Can only be called in a OnCaseReportRecieved method, other wise will throw an error
		/// when called.
		/// </remarks>
		bool CancelSubmit { get; set; }

		/// <summary>
		/// Returns if the current rule was a regex match.
		/// regex falsePositiveFilterRegex = "(?%3Cnamespace%3E.*)\.(?%3Cmethodname%3EWrappedWithException.*)";
		/// Filter what is reported
		/// <code>
		/// if (context.RegexMatch(falsePositiveFilterRegex, context.CaseReport.ExceptionMessage))
		/// {
		///	    context.CaseReport.ExceptionMessage = match.Groups["namespace"].Value;
		/// }
		/// </code>
		/// </summary>
		/// <param name="regex"></param>
		/// <param name="value"></param>
		/// <returns></returns>
		bool RegexMatch(string regex, string value);

		/// <summary>
		/// Drops the current error. The user will receive the same response as if the error
		/// was sent to the bug database. There will be no indication to the client that the
		/// error was anything other than a help desk case.
		/// </summary>
		/// <remarks>
		/// Can only be called in a OnCaseReportRecieved method, other wise will throw an error
		/// when called.
		/// </remarks>
		bool DropData { get; set; }

		/// <summary>
		/// Adds the tag to the list of tags that are associated with the current profile.
		/// </summary>
		/// <param name="tag"></param>
		void AddTag(string tag);
	}
}
