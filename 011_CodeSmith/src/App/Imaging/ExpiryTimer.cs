/*
 * Measures elapsed wall-clock time since construction or the last Reset against a millisecond
 * budget, where a timeout of -1 means the timer never expires. RemainingTime recomputes from
 * DateTime.Now on every read and clamps at zero, and both Expired and RemainingTimeSpan are
 * derived from it.
 */
using System;

namespace App.Imaging
{
    internal sealed class ExpiryTimer
    {
        private DateTime _startTime;
        private int _timeout;
	    private bool _debug;

        public ExpiryTimer(int timeout, bool debug)
        {
            _timeout = timeout;
            _startTime = DateTime.Now;
            _debug = debug;
        }

        public ExpiryTimer(int timeout) : this(timeout, false)
        {
        }

		public ExpiryTimer(TimeSpan timeout) : this((int)timeout.TotalMilliseconds, false)
		{
		}

        public bool Expired
        {
            get { return (_timeout != -1) && (RemainingTime == 0); }
        }

        public int RemainingTime
        {
            get
            {
                if (_timeout == -1)
                    return -1;

                DateTime currentTime = DateTime.Now;
                TimeSpan diff = currentTime - _startTime;
                // For example, a 5000 ms timeout read 1200 ms after start leaves 3800, and read
                // after 6000 ms it reports 0.
                int timeoutCheckRemaining = _timeout - (int)diff.TotalMilliseconds;

                return timeoutCheckRemaining < 0 ? 0 : timeoutCheckRemaining;
            }
        }

        public TimeSpan RemainingTimeSpan
        {
            get
            {
                return TimeSpan.FromMilliseconds(RemainingTime);
            }
        }

        public void Reset()
        {
            _startTime = DateTime.Now;
        }
    }
}
