/*
 * Runs the console program as a separate mono process, the way a user starts it, and checks its
 * exit code, its printed text and the files it leaves behind. Each test gets a fresh temporary
 * home folder, which SetUp creates and TearDown deletes with everything in it. Run points HOME and
 * the XDG data and config variables at that folder, so the program's per-user data lands under
 * User. Tests that answer a Y/N prompt pass the answer to Run, which starts the program inside a
 * pseudo-terminal and types the answer once the prompt appears.
 */
using System;
using System.Collections;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using CodeSmith.Engine;
using NUnit.Framework;

namespace MelnoRix.Tests
{
	/// <summary>
	/// cs.exe as its users start it (mono, a home folder of its own; a prompt is answered through
	/// a terminal, as Console.ReadKey needs one): help, argument errors, the resets, the cache,
	/// the upgrade and the project generation, which stops at the licence check.
	/// </summary>
	[TestFixture]
	public class ConsoleTests
	{
		/// <summary>
		/// Temporary root for one test; the working folder and the program's per-user data both
		/// live under it.
		/// </summary>
		private string _home;

		private string Work => Path.Combine(_home, "work");
		/// <summary>
		/// Per-user data folder for this version, under the XDG data home that Run sets; the
		/// assertions hold only if the program uses this same path.
		/// </summary>
		private string User => Path.Combine(_home, ".local", "share", "CodeSmith", "v" + VersionCheck.GetVersionNumber());

		[SetUp]
		public void CreateHome()
		{
			// The "N" format gives 32 hex digits without hyphens, so each test gets a folder of
			// its own.
			_home = Path.Combine(Path.GetTempPath(), "cs-" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(Work);
		}

		[TearDown]
		public void DeleteHome() => Directory.Delete(_home, true);

		/// <summary>
		/// Writes a file into the working folder, creating any parent folders first so a name with
		/// a subfolder also works, and returns its full path.
		/// </summary>
		private string Write(string name, string text)
		{
			string path = Path.Combine(Work, name);
			Directory.CreateDirectory(Path.GetDirectoryName(path));
			File.WriteAllText(path, text);
			return path;
		}

		[Test]
		public void HelpAndArgumentErrorsPrintTheUsage()
		{
			// /? succeeds with exit code 0 and prints the usage text.
			Assert.AreEqual(0, Run(null, out string output, "/?"));
			StringAssert.Contains("Generator Console v", output);
			StringAssert.Contains("/clearcache", output);
			StringAssert.Contains("cs sample.csp /p:property1=sample", output);

			// The header comes with the errors, /nologo or not.
			Assert.AreEqual(1, Run(null, out output, "-bogus", "/nologo"));
			StringAssert.Contains("Copyright", output);
			StringAssert.Contains("Unrecognized command line argument '-bogus'.", output);
			StringAssert.Contains("Generator Console Options", output);
		}

		[Test]
		public void EachProjectFileIsGeneratedBehindTheLicenceCheck()
		{
			// A template with one string property, and a project that feeds it to a single output
			// file.
			Write("Entity.cst", "<%@ Template Language=\"C#\" TargetLanguage=\"C#\" %>\n<%@ Property Name=\"Name\" Type=\"System.String\" %>\nclass <%= Name %> {}\n");
			Write("One.csp", "<codeSmith xmlns=\"http://www.codesmithtools.com/schema/csp.xsd\"><propertySets><propertySet template=\"Entity.cst\" output=\"Out.cs\" /></propertySets></codeSmith>");

			// With every flag set, generation still fails at the licence check (exit code 1) and
			// no output file is written.
			Assert.AreEqual(1, Run(null, out string output, "One.csp", "/p:Name=Order", "/v", "/debug", "/tempfiles"));
			StringAssert.Contains("LicenseException", output);
			Assert.IsFalse(File.Exists(Path.Combine(Work, "Out.cs")));

			Assert.AreEqual(1, Run(null, out output, "/nologo", "Missing.csp"));
			StringAssert.DoesNotContain("Copyright", output);
			// The missing project is reported by its full path, resolved against the working
			// folder Run starts the program in.
			StringAssert.Contains("Could not find project file (" + Path.Combine(Work, "Missing.csp") + ").", output);

			// No arguments at all is not an error: exit code 0 with a notice.
			Assert.AreEqual(0, Run(null, out output));
			StringAssert.Contains("No target file(s) specified.", output);
		}

		[Test]
		public void PropertyArgumentsAreSplitIntoNamesAndValues()
		{
			// Values may be quoted to keep ';' and '=' in them; a doubled quote inside quotes
			// stands for one quote, and the trailing tab is not part of the value.
			var arguments = new ConsoleArguments { Property = new[] { "a=1;b=x=y", "c=\"d;e=f\";g=say \"\"hi\"\"\t" } };
			// Properties is non-public, so it is read through reflection.
			PropertyInfo properties = typeof(ConsoleArguments).GetProperty("Properties", BindingFlags.NonPublic | BindingFlags.Instance);

			var values = (Hashtable)properties.GetValue(arguments);

			// Each pair splits at its first '=' only, so b gets "x=y".
			Assert.AreEqual(new[] { "1", "x=y", "d;e=f", "say \"hi\"" }, new[] { "a", "b", "c", "g" }.Select(k => values[k]).ToArray());
			arguments = new ConsoleArguments { Property = new[] { "a=1", "a=2" } };
			// A name given twice is rejected; reflection wraps the thrown exception, hence the
			// check on InnerException.
			Assert.IsInstanceOf<ArgumentException>(Assert.Catch(() => properties.GetValue(arguments)).InnerException);
		}

		[Test]
		public void UpgradeWritesAnOldFileAsAProjectUnlessItIsOneAlready()
		{
			// An old-format file: no schema namespace on the root element.
			Write("Old.xml", "<codeSmith><propertySets><propertySet output=\"Order.cs\" template=\"Entity.cst\"><property name=\"Name\">Order</property></propertySet></propertySets></codeSmith>");

			Assert.AreEqual(0, Run(null, out string output, "Old.xml", "/u:New.csp"));
			StringAssert.Contains("Upgraded file 'Old.xml' to new format: New.csp", output);
			string project = File.ReadAllText(Path.Combine(Work, "New.csp"));
			StringAssert.Contains("<codeSmith xmlns=\"http://www.codesmithtools.com/schema/csp.xsd\">", project);
			StringAssert.Contains("<property name=\"Name\">Order</property>", project);

			// A file that is already a project is only validated, and no new file is written.
			Assert.AreEqual(0, Run(null, out output, "New.csp", "/u:Newer.csp"));
			StringAssert.Contains("File 'New.csp' validated, upgrade not needed.", output);
			Assert.IsFalse(File.Exists(Path.Combine(Work, "Newer.csp")));

			// Two input files with /u is an error with exit code 1.
			Assert.AreEqual(1, Run(null, out output, "Old.xml", "New.csp", "/u:Newer.csp"));
			StringAssert.Contains("Only one file can be upgraded at a time.", output);
		}

		[Test]
		public void ResetConfigDeletesTheConfigFilesOnly()
		{
			// A config file inside a cache subfolder shows that only the top-level config files
			// are deleted.
			Directory.CreateDirectory(Path.Combine(User, "PropertySetCache"));
			File.WriteAllText(Path.Combine(User, "a.config"), "<a />");
			File.WriteAllText(Path.Combine(User, "PropertySetCache", "b.config"), "<b />");

			Assert.AreEqual(0, Run("y", out string output, "/resetconfig"));

			StringAssert.Contains("Press Y to confirm that you would like to reset all configuration", output);
			StringAssert.Contains("Reset configuration complete.", output);
			Assert.IsFalse(File.Exists(Path.Combine(User, "a.config")));
			Assert.IsTrue(File.Exists(Path.Combine(User, "PropertySetCache", "b.config")));
		}

		/// <summary>The files of that pattern extracted into the home folder.</summary>
		private string[] Extracted(string pattern) => Directory.GetFiles(_home, pattern, SearchOption.AllDirectories);

		[Test]
		public void ResetSamplesAndResetMapsExtractTheirArchivesAfresh()
		{
			// An uppercase Y is accepted as well as a lowercase one.
			Assert.AreEqual(0, Run("Y", out string output, "/resetsamples", "/nologo"));
			StringAssert.Contains("Extracting Samples... 100% complete.", output);
			StringAssert.Contains("Reset samples complete.", output);
			string sample = Extracted("Hello.cst").Single();
			StringAssert.Contains(Path.Combine("Samples", "v" + VersionCheck.GetVersionNumber(), "Templates"), sample);

			// After the sample is changed and the maps folder deleted, /resetmaps must restore the
			// maps and leave the sample as it is.
			File.WriteAllText(sample, "changed");
			Directory.Delete(Path.GetDirectoryName(Extracted("*.csmap")[0]), true);
			Assert.AreEqual(0, Run("y", out output, "/resetmaps"));
			StringAssert.Contains("Reset maps complete.", output);
			Assert.IsNotEmpty(Extracted("*.csmap"));
			Assert.AreEqual("changed", File.ReadAllText(sample), "the maps only");
		}

		[Test]
		public void ClearCacheRemovesTheTemplateAndPropertySetCaches()
		{
			foreach (string cache in new[] { "TemplateCache", "PropertySetCache" })
			{
				Directory.CreateDirectory(Path.Combine(User, cache));
				File.WriteAllText(Path.Combine(User, cache, "entry"), "");
			}

			// No answer is given: clearing the cache asks nothing.
			Assert.AreEqual(0, Run(null, out string output, "/clearcache"));

			StringAssert.Contains("Clear cache complete.", output);
			Assert.IsFalse(Directory.Exists(Path.Combine(User, "TemplateCache")));
			Assert.IsFalse(Directory.Exists(Path.Combine(User, "PropertySetCache")));
		}

		[Test]
		public void ResetLicenseDeletesTheLicenceFiles()
		{
			Directory.CreateDirectory(User);
			File.WriteAllText(Path.Combine(User, "Old.lic"), "");

			Assert.AreEqual(0, Run("y", out string output, "/resetlicense"));

			StringAssert.Contains("Reset license complete.", output);
			Assert.IsEmpty(Directory.GetFiles(User, "*.lic"));
		}

		[Test]
		public void ResetAllDoesEveryResetOnlyAfterY()
		{
			Directory.CreateDirectory(User);
			File.WriteAllText(Path.Combine(User, "a.config"), "<a />");
			File.WriteAllText(Path.Combine(User, "Old.lic"), "");

			// Answering n ends normally with exit code 0, but nothing is reset or extracted.
			Assert.AreEqual(0, Run("n", out string output, "/resetall"));
			StringAssert.DoesNotContain("complete", output);
			Assert.IsTrue(File.Exists(Path.Combine(User, "a.config")));
			Assert.IsEmpty(Extracted("*.cst"));

			Assert.AreEqual(0, Run("y", out output, "/resetall"));
			StringAssert.Contains("Reset all complete.", output);
			Assert.IsFalse(File.Exists(Path.Combine(User, "a.config")));
			Assert.IsEmpty(Directory.GetFiles(User, "*.lic"));
			Assert.IsNotEmpty(Extracted("*.cst"));
			Assert.IsNotEmpty(Extracted("*.csmap"));
		}

		/// <summary>Runs cs.exe; with an answer, in a terminal that types it at the prompt.</summary>
		private int Run(string answer, out string output, params string[] args)
		{
			string exe = typeof(EntryPoint).Assembly.Location;
			// Each argument is wrapped in double quotes so paths with spaces stay whole.
			var info = new ProcessStartInfo("mono", "--debug \"" + exe + "\" " + string.Join(" ", args.Select(a => "\"" + a + "\"")))
			{
				UseShellExecute = false, RedirectStandardInput = true, RedirectStandardOutput = true, RedirectStandardError = true, WorkingDirectory = Work
			};
			if (answer != null)
			{
				// Console.ReadKey needs a terminal, so the command runs under script, which gives
				// it a pseudo-terminal and discards the typescript to /dev/null; the inner double
				// quotes become single quotes so they can nest inside the -c string.
				info.Arguments = "-qec \"mono " + info.Arguments.Replace("\"", "'") + "\" /dev/null";
				info.FileName = "script";
			}
			// Redirects the program's home and XDG folders into the test folder so a real user's
			// data is never touched.
			info.EnvironmentVariables["HOME"] = _home;
			info.EnvironmentVariables["XDG_DATA_HOME"] = Path.Combine(_home, ".local", "share");
			info.EnvironmentVariables["XDG_CONFIG_HOME"] = Path.Combine(_home, ".config");
			info.EnvironmentVariables["MONO_IOMAP"] = "all";
			info.EnvironmentVariables["TERM"] = "xterm";

			var text = new StringBuilder();
			using (Process process = Process.Start(info))
			{
				// Read as it comes: the prompt ends without a line break.
				var readers = new[] { process.StandardOutput, process.StandardError }.Select(reader => new System.Threading.Thread(() =>
				{
					var buffer = new char[256];
					for (int n; (n = reader.Read(buffer, 0, buffer.Length)) > 0; )
						lock (text) text.Append(buffer, 0, n);
				})).ToList();
				readers.ForEach(thread => thread.Start());
				if (answer != null)
				{
					// Waits up to 600 × 100 ms = 60 seconds for the prompt, or stops sooner if the
					// process has already exited.
					for (int i = 0; i < 600 && !process.HasExited && !Output(text).Contains("Press Y"); i++)
						System.Threading.Thread.Sleep(100);
					// An extra second after the prompt appears, before the key is typed.
					System.Threading.Thread.Sleep(1000);
					process.StandardInput.Write(answer);
					process.StandardInput.Flush();
				}

				// Allows two minutes (120000 ms) for the whole run.
				Assert.IsTrue(process.WaitForExit(120000), "cs.exe ends");
				// Joining the readers after exit makes sure the last output has been collected
				// before it is returned.
				readers.ForEach(thread => thread.Join());
				output = Output(text);
				return process.ExitCode;
			}
		}

		/// <summary>
		/// Takes the same lock as the reader threads, so the text is never read while being
		/// appended to.
		/// </summary>
		private static string Output(StringBuilder text)
		{
			lock (text) return text.ToString();
		}
	}
}
