namespace CodeSmith.Core.Threading.Internal
{
	/// <summary>
	/// Represenets a work item result internally.
	/// The PostExecuteWorkItemCallback should call the IsCompleted property
	/// and not the IsCompleted property of the base class. 
	/// </summary>
	internal interface IInternalWorkItemResult
	{
		/// <summary>
		/// This event is fired when the work item starts its execution
		/// </summary>
		event WorkItemStateCallback OnWorkItemStarted;

		/// <summary>
		/// This event is fired after the work item has been completed,
		/// after the completed event
		/// </summary>
		event WorkItemStateCallback OnWorkItemCompleted;
	}
}
