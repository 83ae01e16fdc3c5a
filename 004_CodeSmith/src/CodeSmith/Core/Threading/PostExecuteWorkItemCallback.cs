namespace CodeSmith.Core.Threading
{
	/// <summary>
	/// A delegate that represents a post execute callback method
	/// </summary>
	internal delegate void PostExecuteWorkItemCallback(IWorkItemResult wir);
}
