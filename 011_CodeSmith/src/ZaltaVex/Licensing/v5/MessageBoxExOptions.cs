using System;

namespace ZaltaVex.Licensing.v5
{
	/// <summary>
	/// Enhanced message box options for MessageBoxEx
	/// </summary>
	[Flags]
	internal enum MessageBoxExOptions
	{
		/// <summary>
		/// None - use standard dialog box
		/// </summary>
		None,
		/// <summary>
		/// Show a checkbox 'do not show this message again'
		/// </summary>
		AllowRememberChoice = 0x01,
		/// <summary>
		/// Show a Copy Button
		/// </summary>
		CopyButton = 0x02,
		/// <summary>
		/// Show a Print Button
		/// </summary>
		PrintButton = 0x04,
		/// <summary>
		/// Show an Email button
		/// </summary>
		EmailButton = 0x08,
		/// <summary>
		/// Indicate the response to a dialog box should not be saved.
		/// </summary>
		DontUseHistory = 0x20,
		/// <summary>
		/// Indicate the message is non critical
		/// </summary>
		NonCritical = 0x40,
		/// <summary>
		/// Combination of standard buttons Copy, Print and Email
		/// </summary>
		SupportButtons = CopyButton | PrintButton | EmailButton,
		/// <summary>
		/// Use a scrollable text control instead of a label for the message text
		/// </summary>
		ScrollableMessage = 0x100,
		/// <summary>
		/// Default options
		/// </summary>
		Default = CopyButton | PrintButton | EmailButton,
	}
}
