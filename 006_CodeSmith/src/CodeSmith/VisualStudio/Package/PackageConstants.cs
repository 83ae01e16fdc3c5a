using System;

namespace CodeSmith.VisualStudio.Package
{
	/// <summary>
	/// The command set of the package's menu commands; the command table (CodeSmithPackage.vsct)
	/// declares the same GUID as guidCodeSmithPackageCmdSet.
	/// </summary>
	internal static class PackageConstants
	{
		public static readonly Guid guidCodeSmithPackageCmdSet = new Guid("c63589da-4ed5-457d-97dc-76a2218d8535");
	}
}
