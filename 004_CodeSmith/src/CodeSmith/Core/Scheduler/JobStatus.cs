/*
 * Job status values; None is zero, so it is the default for an unset status.
 */
namespace CodeSmith.Core.Scheduler
{
	internal enum JobStatus
	{
		None,
		Stopped,
		Running,
		Waiting,
		Error,
		Completed,
		Canceled
	}
}
