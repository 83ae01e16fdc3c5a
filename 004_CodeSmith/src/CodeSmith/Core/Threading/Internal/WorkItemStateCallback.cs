namespace CodeSmith.Core.Threading.Internal
{
	/// <summary>
	/// An internal delegate to call when a work item is starts or completes
	/// </summary>
	internal delegate void WorkItemStateCallback(WorkItem workItem);
}
