using System.Runtime.CompilerServices;

// The package's tests reach its internal parts (the commands' generator callbacks).
[assembly: InternalsVisibleTo("CodeSmith.VisualStudio.Tests")]

[assembly: System.Reflection.AssemblyVersion(ThisAssembly.AssemblyVersion)]
[assembly: System.Reflection.AssemblyFileVersion(ThisAssembly.AssemblyFileVersion)]
[assembly: System.Reflection.AssemblyCompany(ThisAssembly.AssemblyCompany)]
[assembly: System.Reflection.AssemblyProduct(ThisAssembly.AssemblyProduct)]
