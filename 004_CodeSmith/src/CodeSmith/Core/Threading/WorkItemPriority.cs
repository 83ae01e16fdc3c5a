namespace CodeSmith.Core.Threading
{
	/// <summary>
	/// Represents the priority of a work item.
	/// </summary>
	internal enum WorkItemPriority
	{
		/// <summary>
		/// Lowest work item priority
		/// </summary>
		Lowest,

		/// <summary>
		/// Below normal work item priority
		/// </summary>
		BelowNormal,

		/// <summary>
		/// Normal work item priority
		/// </summary>
		Normal,

		/// <summary>
		/// Above normal work item priority
		/// </summary>
		AboveNormal,

		/// <summary>
		/// Highest work item priority
		/// </summary>
		Highest
	}
}
