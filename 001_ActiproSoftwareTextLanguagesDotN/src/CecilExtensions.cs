/*
 * Builds this library's assembly name for a Cecil module from the simple name and version of the
 * module's owning assembly.
 */
namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	using ActiproSoftware.Text.Languages.DotNet.Reflection.Implementation;
	using System;
	using System.Diagnostics.CodeAnalysis;

	public static class CecilExtensions
	{
		/// <summary>
		/// Returns the module's assembly name.
		/// </summary>
		public static AssemblyName GetAssemblyName(this Mono.Cecil.ModuleDefinition module)
		{
			// Only the name and version are passed on, so culture and public key token from the
			// Cecil name are dropped.
			return new AssemblyName(module.Assembly.Name.Name, module.Assembly.Name.Version);
		}
	}
}
