// Stand-in for the two CodeDOM providers of the package Microsoft.CodeDom.Providers.DotNetCompilerPlatform
// (namespace Microsoft.CodeDom.Providers.DotNetCompilerPlatform), compiled into the engine (011).
// The package's providers call a Windows-only API (IsDebuggerPresent) as they start, which Mono
// lacks; these hand on to the framework's own C# and VB providers, which under Mono run its C#
// compiler. Debian has no VB compiler for Mono, so a VB template does not compile here.
namespace Microsoft.CodeDom.Providers.DotNetCompilerPlatform
{
	public class CSharpCodeProvider : Microsoft.CSharp.CSharpCodeProvider
	{
	}

	public class VBCodeProvider : Microsoft.VisualBasic.VBCodeProvider
	{
	}
}
