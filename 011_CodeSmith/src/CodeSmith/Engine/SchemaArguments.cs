/*
 * Declares the command-line options for importing a schema. The parser fills these public fields
 * from their attributes: one required positional value and four optional switches, each accepted
 * at most once.
 */
using System;
using CodeSmith.Core.CommandLine;
using SmartAssembly.Attributes;

namespace CodeSmith.Engine
{
	[DoNotObfuscate]
	public class SchemaArguments
	{
		[DefaultArgument(ArgumentType.Required, HelpText = "Name of a schema containing elements to import.")]
		public string Schema;

		/// <summary>
		/// Output starts as the process's current directory when the object is built, so it keeps
		/// that value when -o/--out is not given.
		/// </summary>
		[Argument(ArgumentType.AtMostOnce, ShortName = "o", LongName = "out", HelpText = "The output directory to create files in. The default is the current directory.")]
		public string Output = Environment.CurrentDirectory;

		[Argument(ArgumentType.AtMostOnce, ShortName = "a", LongName = "assembly", HelpText = "The output directory to create files in. The default is the current directory.")]
		public string AssemblyName;

		[Argument(ArgumentType.AtMostOnce, ShortName = "n", LongName = "namespace", HelpText = "The namespace for generated class files. The default namespace is the global namespace.")]
		public string Namespace;

		/// <summary>
		/// When -l is not given, Language keeps the default value of OutputLanguage, which is its
		/// zero member.
		/// </summary>
		[Argument(ArgumentType.AtMostOnce, ShortName = "l", LongName = "language", HelpText = "The language to use for the generated code. Choose from 'CS' or 'VB'. The default language is 'CS' (CSharp).")]
		public OutputLanguage Language;
	}
}
