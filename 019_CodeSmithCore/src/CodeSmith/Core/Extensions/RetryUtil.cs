using System;
using System.Threading;

namespace CodeSmith.Core.Extensions
{
	public static class RetryUtil
	{
		/// <summary>
		/// Runs the action up to attempts times, waiting delay milliseconds after each failure; the
		/// last failure is thrown.
		/// </summary>
		public static void Retry(Action action, int attempts, int delay)
		{
			for (int attempt = 1; ; attempt++)
			{
				try
				{
					action();
					return;
				}
				catch (Exception) when (attempt < attempts)
				{
					Thread.Sleep(delay);
				}
			}
		}
	}
}
