using System;

namespace CodeSmith.Engine
{
	/// <summary>
	/// The version numbers of this engine, taken from its assembly. Settings, the registry key and
	/// the license file are kept per major.minor version.
	/// </summary>
	public static class VersionCheck
	{
		public static Version GetCurrentVersion()
		{
			return typeof(VersionCheck).Assembly.GetName().Version;
		}

		/// <summary>Major.minor, e.g. "8.0".</summary>
		public static string GetVersionNumber()
		{
			Version version = GetCurrentVersion();
			return string.Format("{0}.{1}", version.Major, version.Minor);
		}

		/// <summary>Major.minor.build, e.g. "8.0.1".</summary>
		public static string GetShortBuild()
		{
			Version version = GetCurrentVersion();
			return string.Format("{0}.{1}.{2}", version.Major, version.Minor, version.Build);
		}

		/// <summary>
		/// The latest release and where to get it. No release feed is named anywhere in the code,
		/// so there is none to ask: the result is the callers' "no information available", null.
		/// </summary>
		public static VersionInfo GetLatestVersionInfo()
		{
			return null;
		}

		/// <summary>
		/// The version a compiled template and a cached build record, to tell builds of another
		/// engine version apart: major.minor.build, as GetShortBuild.
		/// </summary>
		public static string GetShortVersion()
		{
			return GetShortBuild();
		}
	}
}
