using System;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;

namespace CodeSmith.Core.Threading
{
	public static class SafeDelegate
	{
		/// <summary>
		/// Calls an event handler without waiting for it: on its window's thread when its target is
		/// a control, otherwise on the thread pool. An exception from the handler is traced, not
		/// thrown.
		/// </summary>
		public static void InvokeAsync(this Delegate handler, object sender, EventArgs e)
		{
			var synchronizer = handler.Target as ISynchronizeInvoke;
			if (synchronizer != null && synchronizer.InvokeRequired)
			{
				synchronizer.BeginInvoke(handler, new[] { sender, e });
				return;
			}

			ThreadPool.QueueUserWorkItem(state =>
			{
				try
				{
					handler.DynamicInvoke(sender, e);
				}
				catch (Exception ex)
				{
					Trace.TraceError(ex.ToString());
				}
			});
		}
	}
}
