namespace CodeSmith.Core.Threading
{
	/// <summary>
	///  IHasWorkItemPriority interface
	/// </summary>
	internal interface IHasWorkItemPriority
	{
		/// <summary>
		///  A work item's priority
		/// </summary>
		WorkItemPriority WorkItemPriority { get; }
	}
}
