/*
 * Enum of four job actions: starting, stopping, running and completed.
 */
namespace CodeSmith.Core.Scheduler
{
	internal enum JobAction
	{
		Starting,
		Stopping,
		Running,
		Completed
	}
}
