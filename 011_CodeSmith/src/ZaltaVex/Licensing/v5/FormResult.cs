namespace ZaltaVex.Licensing.v5
{
	/// <summary>
	/// Result of form state
	/// </summary>
	internal enum FormResult
	{
		/// <summary>
		/// No result specified
		/// </summary>
		Unknown,
		/// <summary>
		/// A successful result is one that completely addresses the current task.
		/// </summary>
		Success,
		/// <summary>
		/// A failed result is one that doesn't address the task, usually retrying is not helpful.
		/// </summary>
		Failure,
		/// <summary>
		/// An incomplete result indiciates partial success of a task, but other steps are required.
		/// </summary>
		Incomplete,
		/// <summary>
		/// The form was never shown to the end user.
		/// </summary>
		NotShown,
		/// <summary>
		/// The form indicates a retry of the previous step may be helpful.
		/// </summary>
		Retry,
		/// <summary>
		/// The form was closed without a result.
		/// </summary>
		Closed,
		/// <summary>
		/// The user closed the form.
		/// </summary>
		Cancel,
		/// <summary>
		/// Used in winform based licensing forms to determine state machine.
		/// </summary>
		DontReshowPanel = 0x00080000,
	}
}
