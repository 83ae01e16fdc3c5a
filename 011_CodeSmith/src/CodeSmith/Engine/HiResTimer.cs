using System;
using System.Runtime.InteropServices;

namespace CodeSmith.Engine
{
	/// <summary>
	/// This class is useful for very accurate timings of events. On most modern
	/// computers this timer should have a resolution of &lt; 1 microsecond. Key
	/// methods are Start(), which starts the timer, and Stop(), which stops the
	/// timer, and the ElapsedTicks property which returns the elapsed ticks. Before
	/// you read this property you should call the Stop() method to stop the timer
	/// from running.
	/// </summary>
	public class HiResTimer
	{
		#region Windows API

		[DllImport("kernel32.dll")]
		private static extern int QueryPerformanceFrequency(out long x);
		
		[DllImport("kernel32.dll")]
		private static extern int QueryPerformanceCounter(out long x);

		#endregion
		
		#region Attributes

		// Hi resolution timer
		private long timerStart=0;
		private long timerStop=0;
		
		// CPU ticks per sec
		long ClockFrequency=0;

		#endregion
		
		#region Constructors
		/// <summary>
		/// Creates a new HiResTimer object
		/// </summary>
		public HiResTimer()
		{
			// Initialize CPU status (Mono has no kernel32: the Stopwatch's counter instead)
			try { QueryPerformanceFrequency(out ClockFrequency); }
			catch (EntryPointNotFoundException) { ClockFrequency = System.Diagnostics.Stopwatch.Frequency; }

			// A zero frequency means no performance counter, and every elapsed-time division would
			// fail.
			if(ClockFrequency == 0)
				throw new InvalidOperationException(System.Reflection.Assembly.GetExecutingAssembly().GetName().Name+" hires clock not available");
		}

		#endregion

		#region Properties

		/// <summary>
		/// Returns the elapsed ticks
		/// </summary>
		public long ElapsedTicks
		{
			// Ticks are performance-counter counts, not TimeSpan ticks; the value is only
			// meaningful after Start then Stop.
			get { return timerStop - timerStart;}
		}

		/// <summary>
		/// Returns the elapsed microseconds
		/// </summary>
		public decimal ElapsedMicroseconds
		{
			get { return ElapsedSeconds * 1000 * 1000; }
		}

		/// <summary>
		/// Returns the elapsed milliseconds
		/// </summary>
		public decimal ElapsedMilliseconds
		{
			get { return ElapsedSeconds * 1000; }
		}

		/// <summary>
		/// Returns the elapsed seconds
		/// </summary>
		public decimal ElapsedSeconds
		{
			// Decimal keeps fractions; e.g. 3,579,545 ticks at 3,579,545 per second gives 1
			// second.
			get { return (decimal)ElapsedTicks / (decimal)ClockFrequency; }
		}

		/// <summary>
		/// Returns the <see cref="TimeSpan"/> object of the elapsed ticks
		/// </summary>
		public TimeSpan ElapsedTimeSpan
		{
			// TimeSpan ticks are 100 ns, so counter ticks are scaled by the counter frequency
			// to match real time.
			get { return new TimeSpan((long)(ElapsedSeconds * TimeSpan.TicksPerSecond)); }
		}
		
		/// <summary>
		/// Returns the number of ticks per second
		/// </summary>
		public long TicksPerSecond
		{
			get { return ClockFrequency; }
		}

		#endregion
		
		#region Methods

		/// <summary>
		/// Call this function to start the HiResTimer
		/// </summary>
		public void Start()
		{
			try { QueryPerformanceCounter (out timerStart); }
			catch (EntryPointNotFoundException) { timerStart = System.Diagnostics.Stopwatch.GetTimestamp(); }
		}

		/// <summary>
		/// Call this function to stop the HiResTimer.
		/// Elapsed ticks can be retrieved after a call to this function.
		/// </summary>
		/// <returns>Elapsed ticks.</returns>
		public long Stop()
		{
			try { QueryPerformanceCounter (out timerStop); }
			catch (EntryPointNotFoundException) { timerStop = System.Diagnostics.Stopwatch.GetTimestamp(); }
			
			return ElapsedTicks;
		}

		#endregion
	}
}
