/*
 * Holds the assembly's descriptive attribute values as compile-time constants, so code can read
 * them directly; the private constructor keeps the class from being instantiated.
 */
using System;
using System.Reflection;

/// <summary>
/// This class is used to easily access metadata about this assembly.
/// </summary>
internal sealed class ThisAssembly
{
    #region Constructors
    private ThisAssembly() { }
    #endregion

    #region Assembly Attribute Accessors
    /// <summary>
    /// Const values are copied into the code that reads them at compile time, so changing one needs
    /// that code rebuilt.
    /// </summary>
    internal const string AssemblyCompany = "CodeSmith Tools, LLC";
    internal const string AssemblyProduct = "CodeSmith Generator";
    internal const string AssemblyConfiguration = "Release";
    internal const string AssemblyCopyright = "Copyright (c) 2002-2012 CodeSmith Tools, LLC.  All rights reserved.";
    internal const string AssemblyVersion = "6.0.4.0";
    internal const string AssemblyFileVersion = "6.5.0.14588";
    internal const string AssemblyInformationalVersion = "6.5.0.14588";
    #endregion
}
