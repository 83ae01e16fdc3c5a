namespace CodeSmith.Core.Threading
{
	/// <summary>
	/// A delegate to call when a WorkItemsGroup becomes idle
	/// </summary>
	internal delegate void WorkItemsGroupIdleHandler(IWorkItemsGroup workItemsGroup);
}
