/*
 * Runs the command-line generator. `Main` wraps `Go`, and turns three licensing exceptions into
 * exit code -1. `Go` first handles help and argument errors. It then runs at most one maintenance
 * switch, checked in a fixed order, and returns. Failing that, it upgrades one file or generates
 * code from each project file. The exit code is 0 for success and 1 for failure. Progress,
 * generator messages and errors go to the console through the callbacks below.
 */
using System;
using System.IO;
using System.Text;
using Ionic.Zip;
using System.Diagnostics;
using System.Xml.Schema;
using System.ComponentModel;

using CodeSmith.Gui;
using CodeSmith.Engine;
using CodeSmith.Engine.Schema;
using CodeSmith.Engine.Compiler;
using CodeSmith.Core.CommandLine;
using Configuration = CodeSmith.Engine.Configuration;

namespace MelnoRix
{
	public class EntryPoint
	{
		/// <summary>
		/// Collects messages from the parser callback; printed only when parsing fails.
		/// </summary>
		private StringBuilder _errorReporter = new StringBuilder();
		
		/// <summary>
		/// Last progress percentage printed; -1 lets the first 0% report through.
		/// </summary>
		private int _currentPercentage = -1;

		public EntryPoint()
		{
		}

		[STAThread]
		private static int Main(string[] args)
		{
            Insight.MonitorUnhandledExceptions("CodeSmith Generator Console", false);

			// Licensing failures exit with -1, distinct from the 1 that `Go` returns.
			try
			{
				EntryPoint ep = new EntryPoint();
				return ep.Go(args);
			}
			catch(FeatureNotAllowedException fnae)
			{
				Console.WriteLine(fnae.Message);
				return -1;
			}
			catch(LicenseException le)
			{
				Console.WriteLine("A valid license could not be found:  " + le.Message);
				return -1;
			}
			catch(DidNotAcceptTrialException dnate)
			{
				Console.WriteLine(dnate.Message);
				return -1;
			}
		}

		private void ErrorReporter(string message)
		{
			_errorReporter.AppendLine(message);
		}
		
		internal int Go(string[] args)
		{
			try
			{
				ConsoleArguments ca = new ConsoleArguments();
				
				// Help is handled before `ParseArguments` runs and exits with 0.
				if (Parser.ParseHelp(args))
				{
					this.OutputHeader();
					this.OutputUsageHelp();

					return 0;
				}

				// `ErrorReporter` is passed as the callback, so parse errors pile up in
				// `_errorReporter`.
				if (!Parser.ParseArguments(args, ca,  ErrorReporter))
				{
					this.OutputHeader();

					Console.Error.WriteLine(_errorReporter.ToString());
					this.OutputUsageHelp();

					return 1;
				}

				// Combined with `&=`, so one failed step makes the exit code 1 while later steps
				// still run.
				bool ret = true;

				if (!ca.NoLogo)
					this.OutputHeader();

				// Each maintenance branch returns, so only the first set switch runs:
				// `/resetconfig /clearcache` only resets configuration.
				if (ca.ResetAll)
				{
					Console.WriteLine();
					Console.WriteLine("WARNING: If you have made any changes to the samples, your changes will be lost.  You will also lose all configuration settings including data sources and template explorer shortcuts.");
					Console.WriteLine();
					Console.Write("Press Y to confirm that you would like to reset all: ");
					
					ConsoleKeyInfo keyInfo = Console.ReadKey();
					Console.WriteLine();
					// Any key other than Y cancels; `ret` stays true, so the exit code is 0.
					if (keyInfo.Key == ConsoleKey.Y)
					{
						// `&=` does not short-circuit, so every reset runs even after one returns
						// false.
						ret &= this.ResetSamples();
						ret &= this.ResetMaps();
						ret &= this.ResetConfig();
						ret &= this.ResetLicense();

						if (ret) Console.WriteLine("Reset all complete.");
					}

					return ret ? 0 : 1;
				}

				if (ca.ResetLicense)
				{
					Console.WriteLine();
					Console.WriteLine("WARNING: This will reset your license files and you will need to re-register and activate your license.  It will not extend your trial period.");
					Console.WriteLine();
					Console.Write("Press Y to confirm that you would like to reset your license: ");
					
					ConsoleKeyInfo keyInfo = Console.ReadKey();
					Console.WriteLine();
					if (keyInfo.Key == ConsoleKey.Y)
					{
						ret = this.ResetLicense();
						if (ret) Console.WriteLine("Reset license complete.");
					}

					return ret ? 0 : 1;
				}

				if (ca.ResetConfig)
				{
					Console.WriteLine();
					Console.WriteLine("WARNING: You will lose all configuration settings including data sources and template explorer shortcuts.");
					Console.WriteLine();
					Console.Write("Press Y to confirm that you would like to reset all configuration: ");
					
					ConsoleKeyInfo keyInfo = Console.ReadKey();
					Console.WriteLine();
					if (keyInfo.Key == ConsoleKey.Y)
					{
						ret = this.ResetConfig();
						if (ret) Console.WriteLine("Reset configuration complete.");
					}

					return ret ? 0 : 1;
				}

				if (ca.ResetSamples)
				{
					Console.WriteLine();
					Console.WriteLine("WARNING: If you have made any changes to the samples, your changes will be lost.");
					Console.WriteLine();
					Console.Write("Press Y to confirm that you would like to delete all samples: ");
					
					ConsoleKeyInfo keyInfo = Console.ReadKey();
					Console.WriteLine();
					if (keyInfo.Key == ConsoleKey.Y)
					{
						ret = this.ResetSamples();
						if (ret) Console.WriteLine("Reset samples complete.");
					}

					return ret ? 0 : 1;
				}

				// Unlike the resets, clearing the cache asks for no confirmation.
				if (ca.ClearCache)
				{
					ret = this.ClearCache();
					if (ret) Console.WriteLine("Clear cache complete.");
					return ret ? 0 : 1;
				}

				if (ca.ResetMaps)
				{
					Console.WriteLine();
					Console.WriteLine("WARNING: If you have made any changes to the samples, your changes will be lost.");
					Console.WriteLine();
					Console.Write("Press Y to confirm that you would like to delete all maps: ");
					
					ConsoleKeyInfo keyInfo = Console.ReadKey();
					Console.WriteLine();
					if (keyInfo.Key == ConsoleKey.Y)
					{
						ret = this.ResetMaps();
						if (ret) Console.WriteLine("Reset maps complete.");
					}

					return ret ? 0 : 1;
				}

				// Routes `Trace` output to standard output.
				if(ca.Verbose)
					Trace.Listeners.Add(new TextWriterTraceListener(Console.Out));
					
				// Upgrade takes precedence over generation; `UpgradeFile` checks the file count
				// itself.
				if (!string.IsNullOrEmpty(ca.Upgrade))
					ret = this.UpgradeFile(ca);
				else 
				{
					if(ca.Files.Length > 0)
					{
						// A missing file throws instead of returning false, so the remaining files
						// are skipped and the handler below prints the error.
						foreach(string batchFileName in ca.Files)
							ret &= this.ExecuteBatchFile(batchFileName, ca);
					}
					else
					{
						// `ret` is still true here, so this case exits with 0.
						Console.Error.WriteLine("No target file(s) specified.");
					}
				}

				// Waits for input when a debugger is attached, so the console stays open.
				this.PauseIfDebug();

				return ret ? 0 : 1;
			}
			catch(FileNotFoundException ex)
			{
				Console.Error.WriteLine("{0} ({1})", ex.Message, ex.FileName);
				this.PauseIfDebug();

				return 1;
			}
			catch(Exception ex)
			{
				Console.Error.WriteLine(ex.ToString());
				this.PauseIfDebug();

				return 1;
			}
		}

		private bool ResetSamples()
		{
			// Progress arrives through `OnExtractProgress`; exceptions propagate to `Go`, so
			// success is reported as true.
			SamplesManager.ExtractSamplesAndMaps(true, OnExtractProgress);
			return true;
		}

		private void OnExtractProgress(object sender, ExtractProgressEventArgs e)
		{
			// Only completed entries count toward progress.
			if(e.EventType == ZipProgressEventType.Extracting_AfterExtractEntry)
			{
				int percent = CalculateProgressPercentage(e.EntriesExtracted, e.EntriesTotal);

				// Prints only new multiples of 10. With 120 entries, 37 gives 31% (skipped) and 36
				// gives 30% (printed once).
				if(percent == this._currentPercentage)
					return;

				if(percent % 10 != 0)
					return;

				this._currentPercentage = percent;

				UpdateProgress(percent);
			}
		}

		private static void UpdateProgress(int value)
		{
			Console.WriteLine("Extracting Samples... {0}% complete.", value);
		}

		private static int CalculateProgressPercentage(double entriesExtracted, double entriesTotal)
		{
			// A zero total yields 0 instead of dividing by zero.
			return entriesTotal > 0 ? (int)Math.Round(entriesExtracted / entriesTotal * 100) : 0;
		}

		private bool ResetLicense()
		{
			return Configuration.DeleteLicenseFiles();
		}

		private bool ResetConfig()
		{
			bool success;
			try
			{
				// Only `*.config` files in that folder are deleted; a missing folder counts as
				// success.
				if(Directory.Exists(Configuration.UserConfigurationDirectory))
				{
					string[] configFiles = Directory.GetFiles(Configuration.UserConfigurationDirectory, "*.config");
					foreach(string file in configFiles)
						File.Delete(file);
				}

				success = true;
			}
			catch(Exception ex)
			{
				Console.Error.WriteLine(ex.ToString());

				success = false;
			}

			return success;
		}

		private bool ClearCache()
		{
			try
			{
				// The cache manager is cleared before its folder is deleted. The property-set
				// cache under the user configuration folder goes next. Any exception stops the
				// remaining steps and returns false.
				var cacheManager = CacheManager.GetManager(Configuration.Instance.TemplateCacheDirectory);
				cacheManager.Clear();

				if (Directory.Exists(Configuration.Instance.TemplateCacheDirectory))
					Directory.Delete(Configuration.Instance.TemplateCacheDirectory, true);

				var propertyCacheDirectory = Configuration.UserConfigurationDirectory;
				propertyCacheDirectory = Path.Combine(propertyCacheDirectory, "PropertySetCache");
				if (Directory.Exists(propertyCacheDirectory))
					Directory.Delete(propertyCacheDirectory, true);

				return true;
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex.ToString());
				return false;
			}
		}

		private bool ResetMaps()
		{
			// No callback is given, so no progress is printed for maps.
			SamplesManager.ExtractMaps(true, null);
			return true;
		}

		private bool UpgradeFile(ConsoleArguments ca)
		{
			// Exactly one input file is required; the output name comes from `/upgrade`.
			if (ca.Files.Length > 1)
			{
				Console.WriteLine("Only one file can be upgraded at a time.");
				Console.WriteLine("  cs old.xml /u:new.csp");
				return false;
			}

			if (ca.Files.Length == 0)
			{
				Console.WriteLine("You must specify a file to be upgraded.");
				Console.WriteLine("  cs old.xml /u:new.csp");
				return false;
			}

			string inputFile = ca.Files[0];
			string outputFile = ca.Upgrade;

			SchemaHelper schemaHelper = new SchemaHelper();
			// A file that already validates returns true without writing the output file.
			bool validFile = schemaHelper.ValidateFile(inputFile);

			if (validFile)
			{
				Console.WriteLine("File '{0}' validated, upgrade not needed.", Path.GetFileName(inputFile));
				return validFile;
			}

			bool success = schemaHelper.UpgradeFile(inputFile, outputFile);

			if (!success)
			{
				Console.WriteLine("Failed to upgrade file '{0}'.", Path.GetFileName(inputFile));
				// Validation messages collected by `SchemaHelper` explain the failure.
				foreach (ValidationEventArgs ex in schemaHelper.ValidationErrors)
					Console.Error.WriteLine(ex.Message);
			}
			else
			{
				Console.WriteLine("Upgraded file '{0}' to new format: {1}", Path.GetFileName(inputFile), Path.GetFileName(outputFile));
			}

			return success;
		}

		private bool ExecuteBatchFile(string batchFileName, ConsoleArguments ca)
		{
			// Relative names are resolved against the current directory. A rooted name is kept,
			// because `Path.Combine` returns the second path when it is rooted.
			string fileName = Path.Combine(Environment.CurrentDirectory, batchFileName);

			if(!File.Exists(fileName))
				throw new FileNotFoundException(string.Format("Could not find project file ({0}).", fileName), fileName);

			ProjectCodeGenerator gen;
			
			gen = new ProjectCodeGenerator();
			gen.Verbose = ca.Verbose;
			gen.Debug = ca.Debug;
			// The first read here parses the `/p` values, so a duplicate name throws at this
			// point.
			gen.Properties = ca.Properties;

			// Debug mode implies keeping temp files.
			if (ca.Debug || ca.TempFiles)
				gen.KeepTempFiles = true;
			
			// Generator messages go to standard output and errors to standard error.
			gen.GeneratorError += new GeneratorErrorEventHandler(generator_GeneratorError);
			gen.OutputString += new MessageEventHandler(generator_OutputString);
			
			return gen.GenerateCode(fileName);
		}

		internal void generator_OutputString(object sender, MessageEventArgs e)
		{
			Console.WriteLine(e.Message);
		}
		
		internal void generator_GeneratorError(object sender, GeneratorErrorEventArgs e)
		{
			// Prints in `file(line,column) message` form, e.g. `a.cst(12,5) message`.
			Console.Error.WriteLine("{0}({1},{2}) {3}", e.File, e.Line, e.Column, e.Message);
		}
		
		internal void PauseIfDebug()
		{
			if (Debugger.IsAttached)
				Console.Read();
		}

		internal void OutputHeader()
		{
			Console.WriteLine("CodeSmith Generator Console v{0}", ThisAssembly.AssemblyFileVersion);
			// The end year comes from the current clock.
			Console.WriteLine ("Copyright (c) 2002-{0} Example Software Inc.  All rights reserved.", DateTime.Now.Year);
			Console.WriteLine();
		}

		internal void OutputUsageHelp()
		{
			Console.WriteLine("     - Generator Console Options -");
			Console.WriteLine();
			// The options table is built from the attributes on `ConsoleArguments`.
			Console.WriteLine(Parser.ArgumentsUsage(typeof(ConsoleArguments)));
			Console.WriteLine("Usage samples:");
			Console.WriteLine();
			Console.WriteLine("  cs sample.csp");
			Console.WriteLine("  cs sample.csp /p:property1=sample");
			Console.WriteLine("  cs customtool.xml /u:newproject.csp");
			Console.WriteLine("  cs batch.xml /u:newproject.csp");
		}
	}
}
