// Stand-in for WPF's PresentationFramework, which Mono does not ship: the members that the Visual
// Studio SDK's shell framework (Microsoft.VisualStudio.Shell.15.0) reaches while a package is
// sited and its menu commands run. There is no WPF application in the process (Current is null),
// so the SDK takes the thread that sites the package as its UI thread (WindowsBase's Dispatcher,
// which Mono has).
using System.Reflection;
using System.Windows.Threading;

[assembly: AssemblyVersion("4.0.0.0")]

namespace System.Windows
{
	public class Application : DispatcherObject
	{
		public static Application Current
		{
			get { return null; }
		}
	}

	public enum ResourceDictionaryLocation
	{
		None,
		SourceAssembly,
		ExternalAssembly
	}

	/// <summary>Where an assembly's theme resources are; the SDK's assemblies carry one.</summary>
	[AttributeUsage(AttributeTargets.Assembly)]
	public sealed class ThemeInfoAttribute : Attribute
	{
		public ThemeInfoAttribute(ResourceDictionaryLocation themeDictionaryLocation, ResourceDictionaryLocation genericDictionaryLocation)
		{
		}
	}
}
