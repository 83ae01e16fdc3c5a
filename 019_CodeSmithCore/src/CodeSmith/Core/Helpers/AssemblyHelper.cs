using System;
using System.Reflection;

namespace CodeSmith.Core.Helpers
{
	public static class AssemblyHelper
	{
		/// <summary>
		/// The program's entry assembly; null where there is none (e.g. a host that is not managed).
		/// </summary>
		public static Assembly GetRootAssembly()
		{
			return Assembly.GetEntryAssembly();
		}

		/// <summary>
		/// The assemblies loaded in the current application domain.
		/// </summary>
		public static Assembly[] GetAssemblies()
		{
			return AppDomain.CurrentDomain.GetAssemblies();
		}
	}
}
