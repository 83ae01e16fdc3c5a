namespace CodeSmith.Core.Threading
{
	/// <summary>
	/// A delegate that represents a work item  
	/// </summary>
	/// <param name="state">state</param>
	/// <returns>The result of the work item</returns> 
	internal delegate object WorkItemCallback(object state);
}
