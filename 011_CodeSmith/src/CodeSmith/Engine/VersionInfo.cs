/*
 * Pairs a Version with a location string, both fixed at construction as readonly fields.
 */
using System;

namespace CodeSmith.Engine
{
	public class VersionInfo
	{
		public VersionInfo(Version version, string location)
		{
			this.Version = version;
			this.Location = location;
		}
		public readonly Version Version;
		public readonly string Location;
	}
}
