using System;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Holds the static reference to our logging implementation
	/// </summary>
	public class Logger
	{
		public static void RegisterType<T>() where T : ILogger, new()
		{
			_log = new T();
		}

		public static void RegisterInstance(ILogger logger)
		{
			if(logger == null)
				throw new ArgumentException("Logger cannot be null.", "logger");

			_log = logger;
		}

        /// <summary>
        /// Starts as DefaultLogger; RegisterType and RegisterInstance replace it for every caller,
        /// and null is rejected.
        /// </summary>
        private static ILogger _log = new DefaultLogger();

        /// <summary>
        /// Gets the current logging instance.
        /// This will be created on demand.
        /// </summary>
        /// <returns></returns>
        public static ILogger Log
        {
            get
            {
                return _log ?? new DefaultLogger();
            }
        }
    }
}
