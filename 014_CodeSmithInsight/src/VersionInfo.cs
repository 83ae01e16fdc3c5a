internal sealed class VersionInfo {
    internal const string AssemblyCompany = "CodeSmith Tools, LLC";
    internal const string AssemblyProduct = "CodeSmith Insight";
    internal const string AssemblyCopyright = "Copyright (c) 2002-2011 CodeSmith Tools, LLC.  All rights reserved.";
    internal const string AssemblyConfiguration = "Release";
    /// <summary>
    /// AssemblyVersion differs from the file and informational versions, which match each other.
    /// </summary>
    internal const string AssemblyVersion = "1.1.1.0";
    internal const string AssemblyFileVersion = "1.4.1.13277";
    internal const string AssemblyInformationalVersion = "1.4.1.13277";
    private VersionInfo() { }
}
