using System.Runtime.CompilerServices;

// The engine's tests reach its internal classes (the license form and its pages among them).
[assembly: InternalsVisibleTo("CodeSmith.Engine.Tests")]

// The version numbers of ThisAssembly; VersionCheck and the per-version settings paths read them.
[assembly: System.Reflection.AssemblyVersion(ThisAssembly.AssemblyVersion)]
[assembly: System.Reflection.AssemblyFileVersion(ThisAssembly.AssemblyFileVersion)]
[assembly: System.Reflection.AssemblyInformationalVersion(ThisAssembly.AssemblyInformationalVersion)]
[assembly: System.Reflection.AssemblyCompany(ThisAssembly.AssemblyCompany)]
[assembly: System.Reflection.AssemblyProduct(ThisAssembly.AssemblyProduct)]
[assembly: System.Reflection.AssemblyCopyright(ThisAssembly.AssemblyCopyright)]
