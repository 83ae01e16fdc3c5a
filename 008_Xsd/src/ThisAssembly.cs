/*
 * Holds the assembly's metadata as compile-time constants; the console banner reads the file
 * version from here. Warning 1591, which flags missing XML doc comments, is turned off for these
 * members.
 */
#pragma warning disable 1591

internal sealed class ThisAssembly
{
	internal const string AssemblyCompany = "Fabrikam Tools, LLC";
	internal const string AssemblyProduct = "Fabrikam Generator";
	internal const string AssemblyConfiguration = "Release";
	internal const string AssemblyCopyright = "Copyright (c) 2002-2017 Fabrikam Tools, LLC.  All rights reserved.";
	internal const string AssemblyVersion = "6.0.0.0";
	internal const string AssemblyFileVersion = "8.0.1.15459";
	internal const string AssemblyInformationalVersion = "8.0.1.15459";

	/// <summary>
	/// The private constructor prevents instances, so the type serves only as a holder for its
	/// constants.
	/// </summary>
	private ThisAssembly()
	{
	}
}
