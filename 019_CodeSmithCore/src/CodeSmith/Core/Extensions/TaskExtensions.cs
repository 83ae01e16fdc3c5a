using System.Threading.Tasks;
using System.Windows.Forms;

namespace CodeSmith.Core.Extensions
{
	public static class TaskExtensions
	{
		/// <summary>
		/// Waits for the task; on a thread that runs a window message loop, the loop keeps pumping
		/// meanwhile so the windows stay responsive. A failed task throws its AggregateException.
		/// </summary>
		public static void WaitWithPumping(this Task task)
		{
			if (Application.MessageLoop)
				while (!task.Wait(20))
					Application.DoEvents();

			task.Wait();
		}
	}
}
