/*
 * Builds a compiled assembly from a schema file named on the command line and reports the result
 * through the exit code. A banner is printed first. The arguments are then parsed into
 * SchemaArguments and handed to XsdHelper for compilation. Exit code 1 means the arguments did not
 * parse, 2 means compiler errors or an exception, and 0 means success.
 */
using System;
using CodeSmith.Engine;
using CodeSmith.Core.CommandLine;

namespace CodeSmith.Console.Xsd
{
	public class EntryPoint
	{
		[STAThread]
		private static int Main(string[] args)
		{
			OutputHeader();

			try
			{
                var arguments = new SchemaArguments();
				// When the arguments do not fit SchemaArguments, the usage help is printed and
				// nothing is compiled.
				if (!Parser.ParseArguments(args, arguments))
				{
					OutputUsageHelp();
					return 1;
				}

				System.CodeDom.Compiler.CompilerResults results = XsdHelper.CompileAssemblyFromSchema(arguments);

				// Any compiler error counts as failure, even though PathToAssembly is still
				// printed in the message.
				if(results.Errors.Count > 0)
				{
					System.Console.WriteLine("Errors building {0} into {1}", arguments.Schema, results.PathToAssembly);
					foreach (System.CodeDom.Compiler.CompilerError error in results.Errors)
					{
						System.Console.WriteLine("  {0}", error);
						System.Console.WriteLine();
					}

					return 2;
				}
				
                System.Console.WriteLine("Schema {0} built into {1} successfully.", arguments.Schema, results.PathToAssembly);
				return 0;
			}
			catch (Exception ex)
			{
				// An exception from parsing or compiling shows only its message and shares exit
				// code 2 with compiler errors.
				System.Console.WriteLine("Errors building assembly");
				System.Console.WriteLine("  {0}", ex.Message);

				return 2;
			}
		}

		private static void OutputHeader() 
		{
			System.Console.WriteLine("Fabrikam Generator Schema Console v{0} Copyright (c) 2002-{1} Fabrikam Tools, LLC.  All rights reserved.",ThisAssembly.AssemblyFileVersion,DateTime.Now.Year);
		}

		private static void OutputUsageHelp() 
		{
			System.Console.WriteLine("csxsd.exe <schema>.xsd /o:<directory> /a:<assembly> /n:<namespace> /l:<language>");
			System.Console.WriteLine("     - OPTIONS -");
			System.Console.WriteLine();
            // The option list is generated from the SchemaArguments type, so it follows that
            // class's declared options.
            System.Console.WriteLine(Parser.ArgumentsUsage(typeof(SchemaArguments)));
		}
	}
}
