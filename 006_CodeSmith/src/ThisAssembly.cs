/*
 * Assembly metadata held as compile-time constants, so their values are copied into any code that
 * uses them when it is built.
 */
using System.Reflection;
using System.Resources;
using System.Diagnostics.CodeAnalysis;
using System.Runtime.CompilerServices;
using System.Runtime.Versioning;

internal sealed class ThisAssembly {
	internal const string AssemblyCompany = "CodeSmith Tools, LLC";
	internal const string AssemblyProduct = "CodeSmith Generator";
	internal const string AssemblyConfiguration = "Release";
	internal const string AssemblyCopyright = "Copyright (c) 2002-2011 CodeSmith Tools, LLC.  All rights reserved.";
	/// <summary>
	/// AssemblyVersion differs from the file and informational versions below, which carry the full
	/// build number.
	/// </summary>
	internal const string AssemblyVersion = "5.0.0.0";
	internal const string AssemblyFileVersion = "5.3.4.12823";
	internal const string AssemblyInformationalVersion = "5.3.4.12823";
	/// <summary>
	/// The private constructor prevents instances, so the class only holds the constants.
	/// </summary>
	private ThisAssembly() {
	}
}
