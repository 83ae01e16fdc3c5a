using System;
using NLog;

namespace CodeSmith.Insight
{
	/// <summary>
	/// Writes through NLog, to the logger named after the source's type.
	/// </summary>
	internal static class Logger
	{
		private static NLog.Logger For(object source)
		{
			Type type = source as Type ?? (source == null ? typeof(Logger) : source.GetType());
			return LogManager.GetLogger(type.FullName);
		}

		public static void Info(object source, string format, params object[] args)
		{
			For(source).Info(format, args);
		}

		public static void Warn(object source, string format, params object[] args)
		{
			For(source).Warn(format, args);
		}

		public static void Error(object source, Exception ex, string format, params object[] args)
		{
			For(source).Error(ex, format, args);
		}
	}
}

// Namespaces that files import but from which they use no type; a using directive needs its
// namespace to exist.
namespace CodeSmith.Insight.Api.Logging
{
	internal static class NamespaceDoc { }
}

namespace CodeSmith.Insight.Common
{
	internal static class NamespaceDoc { }
}

namespace CodeSmith.Insight.Service
{
	internal static class NamespaceDoc { }
}
