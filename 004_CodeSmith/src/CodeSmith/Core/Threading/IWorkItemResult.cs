using System;
using System.Threading;

namespace CodeSmith.Core.Threading
{
	internal interface IWorkItemResult
	{
		/// <summary>
		/// Wait for the work item to complete and return the result.
		/// If the work item has already completed, it returns immidiately.
		/// </summary>
		/// <returns>The result of the work item</returns>
		object GetResult();

		/// <summary>
		/// Wait for the work item to complete and return the result.
		/// If the work item has already completed, it returns immidiately.
		/// </summary>
		/// <param name="millisecondsTimeout">Timeout in milliseconds</param>
		/// <param name="exitContext">Exit context before waiting</param>
        /// <returns>The result of the work item</returns>
		object GetResult(int millisecondsTimeout, bool exitContext);

		/// <summary>
		/// Wait for the work item to complete and return the result.
		/// If the work item has already completed, it returns immidiately.
		/// </summary>
		/// <param name="timeout">Timeout</param>
		/// <param name="exitContext">Exit context before waiting</param>
        /// <returns>The result of the work item</returns>
		object GetResult(TimeSpan timeout, bool exitContext);

		/// <summary>
		/// Wait for the work item to complete and return the result.
		/// If the work item has already completed, it returns immidiately.
		/// </summary>
		/// <param name="millisecondsTimeout">Timeout in milliseconds</param>
		/// <param name="exitContext">Exit context before waiting</param>
		/// <param name="cancelWaitHandle">Cancel wait handle</param>
        /// <returns>The result of the work item</returns>
		object GetResult(
			int millisecondsTimeout, 
			bool exitContext, 
			WaitHandle cancelWaitHandle);

		/// <summary>
		/// Wait for the work item to complete and return the result.
		/// If the work item has already completed, it returns immidiately.
		/// </summary>
		/// <param name="timeout">Timeout</param>
		/// <param name="exitContext">Exit context before waiting</param>
		/// <param name="cancelWaitHandle">Cancel wait handle</param>
        /// <returns>The result of the work item</returns>
		object GetResult(
			TimeSpan timeout, 
			bool exitContext, 
			WaitHandle cancelWaitHandle);

		/// <summary>
		/// Wait for the work item to complete and return the result.
		/// If the work item has already completed, it returns immidiately.
		/// </summary>
		/// <param name="e">An exception</param>
		/// <returns>The result of the work item</returns>
		object GetResult(out Exception e);

		/// <summary>
		/// Wait for the work item to complete and return the result.
		/// If the work item has already completed, it returns immidiately.
		/// </summary>
		/// <param name="millisecondsTimeout">Timeout in milliseconds</param>
		/// <param name="exitContext">Exit context before waiting</param>
		/// <param name="e">An exception</param>
		/// <returns>The result of the work item</returns>
        object GetResult(int millisecondsTimeout, bool exitContext, out Exception e);

		/// <summary>
		/// Wait for the work item to complete and return the result.
		/// If the work item has already completed, it returns immidiately.
		/// </summary>
		/// <param name="timeout">Timeout</param>
		/// <param name="exitContext">Exit context before waiting</param>
		/// <param name="e">An exception</param>
		/// <returns>The result of the work item</returns>
		object GetResult(TimeSpan timeout, bool exitContext, out Exception e);

		/// <summary>
		/// Wait for the work item to complete and return the result.
		/// If the work item has already completed, it returns immidiately.
		/// </summary>
		/// <param name="millisecondsTimeout">Timeout in milliseconds</param>
		/// <param name="exitContext">Exit context before waiting</param>
		/// <param name="cancelWaitHandle">Cancel wait handle</param>
		/// <param name="e">An exception</param>
		/// <returns>The result of the work item</returns>
		object GetResult(
			int millisecondsTimeout, 
			bool exitContext, 
			WaitHandle cancelWaitHandle,
			out Exception e);

		/// <summary>
		/// Wait for the work item to complete and return the result.
		/// If the work item has already completed, it returns immidiately.
		/// </summary>
		/// <param name="timeout">Timeout</param>
		/// <param name="exitContext">Exit context before waiting</param>
		/// <param name="cancelWaitHandle">Cancel wait handle</param>
		/// <param name="e">An exception</param>
		/// <returns>The result of the work item</returns>
		object GetResult(
			TimeSpan timeout, 
			bool exitContext, 
			WaitHandle cancelWaitHandle,
			out Exception e);

		/// <summary>
		/// Get an indication whether the work item has completed
		/// </summary>
        /// <returns>Returns true if work item has completed, false otherwise</returns>
		bool IsCompleted { get; }

		/// <summary>
		/// Gets an indication whether the asynchronous operation has been canceled.
		/// </summary>
		/// <returns>Returns true if work item canceled, false otherwise</returns>
		bool IsCanceled { get; }

		/// <summary>
		/// User-defined object that passed to the WorkItemCallback after the execution of the callback
		/// </summary>
		object State { get; }

		/// <summary>
		/// Cancel the work item if it didn't start running yet.
		/// </summary>
		bool Cancel();

		/// <summary>
		/// Work item priority
		/// </summary>
		WorkItemPriority WorkItemPriority { get; }

		/// <summary>
		/// Result 
		/// </summary>
		object Result { get; }

		/// <summary>
		/// Exception (if the work item raised an exception)
		/// </summary>
		object Exception { get; }
	}
}
