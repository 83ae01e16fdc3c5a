/*
 * Pairs a Version with a location string, both readonly fields set by the constructor.
 */
using System;

namespace CodeSmith.Engine
{
	public class VersionInfo
	{
		public readonly Version Version;
		public readonly string Location;
		public VersionInfo(Version version, string location)
		{
			Version = version;
			Location = location;
		}
	}
}
