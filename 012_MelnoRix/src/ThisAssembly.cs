using System;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Resources;

//
// General Information about an assembly is controlled through the following
// set of attributes. Change these attribute values to modify the information
// associated with an assembly.
//
[assembly:AssemblyTitle("CodeSmith Generator Console 6")]
[assembly:AssemblyDescription("CodeSmith Generator Console")]
[assembly:AssemblyConfiguration("Release")]
[assembly:AssemblyCompany("Example Software Inc.")]
[assembly:AssemblyProduct("CodeSmith Generator")]
[assembly:AssemblyCopyright("Copyright (c) 2002-2012 Example Software Inc.  All rights reserved.")]
[assembly:AssemblyTrademark("")]
[assembly:AssemblyCulture("")]

[assembly:AssemblyVersion("6.0.0.0")]
[assembly:AssemblyFileVersion("6.5.0.14588")]

internal sealed class ThisAssembly
{
	internal const string AssemblyCompany = "Example Software Inc.";
	internal const string AssemblyProduct = "CodeSmith Generator";
	internal const string AssemblyConfiguration = "Release";
	internal const string AssemblyCopyright = "Copyright (c) 2002-2012 Example Software Inc.  All rights reserved.";
	internal const string AssemblyVersion = "6.0.0.0";
	internal const string AssemblyFileVersion = "6.5.0.14588";
	internal const string AssemblyInformationalVersion = "6.5.0.14588";

	private ThisAssembly()
	{
	}
}
