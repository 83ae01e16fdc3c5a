using System.Reflection;

[assembly: AssemblyTitle("CodeSmith MSBuild Task v3.5")]
[assembly: AssemblyDescription("CodeSmith MSBuild Task v3.5")]
[assembly: AssemblyCompany("CodeSmith Tools, LLC")]
[assembly: AssemblyProduct("CodeSmith")]
[assembly: AssemblyCopyright("Copyright (c) 2002-2010 CodeSmith Tools, LLC.  All rights reserved.")]
[assembly: AssemblyTrademark("CodeSmith is a trademark of CodeSmith Tools, LLC.")]
[assembly: AssemblyCulture("")]

/// <summary>
/// These are separate literals from the attributes above, so changing one does not change the
/// other; being const, they are copied into the code that reads them.
/// </summary>
internal static class ThisAssembly
{
	internal const string AssemblyCompany = "CodeSmith Tools, LLC";
	internal const string AssemblyProduct = "CodeSmith";
	internal const string AssemblyConfiguration = "Release";
	internal const string AssemblyCopyright = "Copyright (c) 2002-2010 CodeSmith Tools, LLC.  All rights reserved.";
	internal const string AssemblyVersion = "5.0.3.5";
	internal const string AssemblyFileVersion = "5.2.0.10552";
	internal const string AssemblyInformationalVersion = "5.2.0.10552";
}
