using System.Runtime.CompilerServices;

// The task's tests reach its internal steps (ProjectUtility, the parsed properties, the project).
[assembly: InternalsVisibleTo("CodeSmith.MSBuild.Tests")]

[assembly: System.Reflection.AssemblyVersion(ThisAssembly.AssemblyVersion)]
[assembly: System.Reflection.AssemblyFileVersion(ThisAssembly.AssemblyFileVersion)]
[assembly: System.Reflection.AssemblyCompany(ThisAssembly.AssemblyCompany)]
[assembly: System.Reflection.AssemblyProduct(ThisAssembly.AssemblyProduct)]
