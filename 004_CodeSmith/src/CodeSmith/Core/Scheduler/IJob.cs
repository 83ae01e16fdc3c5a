/*
 * Contract for a job that runs with a context and can be canceled separately.
 */
namespace CodeSmith.Core.Scheduler
{
	internal interface IJob
	{
		JobResult Run(JobContext context);

		void Cancel();
	}
}
