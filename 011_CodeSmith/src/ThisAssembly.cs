/// <summary>
/// Constants describing the assembly's identity and versions. The private constructor keeps the
/// class from being instantiated.
/// </summary>
internal sealed class ThisAssembly {
    internal const string AssemblyCompany               = "CodeSmith Tools, LLC";
    internal const string AssemblyProduct               = "CodeSmith Generator";
    internal const string AssemblyConfiguration         = "Release";
    internal const string AssemblyCopyright             = "Copyright (c) 2002-2012 CodeSmith Tools, LLC.  All rights reserved.";
    internal const string AssemblyVersion               = "6.0.0.0";
    internal const string AssemblyFileVersion           = "6.5.0.14342";
    internal const string AssemblyInformationalVersion  = "6.5.0.14342";
    private ThisAssembly() { }
}
