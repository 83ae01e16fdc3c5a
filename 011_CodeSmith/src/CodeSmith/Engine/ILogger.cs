/*
 * Logging contract with Info, Debug, Warn and Error methods, each taking a message, an exception,
 * or both. LogLevel names the same four levels in that order.
 */
using System;

namespace CodeSmith.Engine
{
	public interface ILogger
	{
		void Info(string message);
		void Info(Exception exception);
		void Info(Exception exception, string message);
		void Debug(string message);
		void Debug(Exception exception);
		void Debug(Exception exception, string message);
        void Warn(string message);
        void Warn(Exception exception);
        void Warn(Exception exception, string message);
        void Error(string message);
        void Error(Exception exception);
        void Error(Exception exception, string message);
	}

	public enum LogLevel
	{
		Info,
		Debug,
        Warn,
        Error
	}
}
