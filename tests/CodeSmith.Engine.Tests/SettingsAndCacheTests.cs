/*
 * Exercises three engine services against a scratch folder that SetUp creates and TearDown deletes
 * for every test. The first service is the configuration singleton, with its helpers that resolve
 * merge-strategy aliases and language region patterns. The second is the pair of template caches,
 * the on-disk cache manager and the static template cache. The third is the factory that builds
 * objects in a separate application domain. Static fields are swapped through reflection and put
 * back in finally blocks, and records written in the background are awaited by polling rather than
 * by one fixed sleep.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using CodeSmith.Engine.Compiler;
using NUnit.Framework;
using ZaltaVex.Licensing.v5;

namespace CodeSmith.Engine.Tests
{
	/// <summary>
	/// The engine's settings (in Mono's registry emulation), the template caches and the generation
	/// AppDomain.
	/// </summary>
	[TestFixture]
	public class SettingsAndCacheTests
	{
		/// <summary>
		/// Recreated for each test; its constructor also points the user configuration directory
		/// into the new folder.
		/// </summary>
		private TemplateFolder _folder;

		[SetUp]
		public void CreateFolder() => _folder = new TemplateFolder();

		[TearDown]
		public void DeleteFolder() => _folder.Dispose();

		[Test]
		public void TheSettingsHoldTheDefaultsAndKeepWhatIsSet()
		{
			Configuration configuration = Configuration.Instance;

			// The lookup is expected to ignore both case and the leading space, so " insertregion"
			// still resolves to the region merge strategy.
			Assert.AreEqual(typeof(InsertRegionMergeStrategy), Util.GetMergeType(" insertregion"));
			Assert.IsNull(Util.GetMergeType("InsertClass"), "its assembly is not part of this code");
			Assert.IsNull(Util.GetMergeType("Unknown"));
			// A name that is no alias is taken as a type name, so a framework type resolves
			// directly.
			Assert.AreEqual(typeof(string), Util.GetMergeType("System.String"));
			// The options' collection editor hands the edited list back as it is.
			configuration.MergeStrategyAliases = configuration.MergeStrategyAliases;
			// Assigning the same list back must leave the alias lookup working as before.
			Assert.AreEqual(typeof(InsertRegionMergeStrategy), Util.GetMergeType("InsertRegion"));
			Assert.That(configuration.ConditionalCompilation, Does.Contain("CodeSmith80"));
			// Single also checks that exactly one designer map lists the XmlSchema data type.
			Assert.AreEqual(typeof(XmlSchemaSerializer).FullName, configuration.PropertyDesignerMaps.Single(m => m.DataTypes.Contains("XmlSchema")).SerializerType);
			Assert.IsTrue(Directory.Exists(Configuration.UserConfigurationDirectory));
			Assert.IsNotEmpty(configuration.TemplateCacheDirectory);

			// Each language's region markers, by any of its keys; the default language when none is given.
			Regex regions = Util.GetLangaugeRegionRegex("", "CSharp");
			// The sample has one named #region and its #endregion, so two matches: the first
			// captures Fields, the second has an empty name and a successful endregion group.
			MatchCollection matches = regions.Matches("class A\r\n{\r\n    #region Fields\r\n    int a;\r\n    #endregion\r\n}\r\n");
			Assert.AreEqual(new[] { "Fields", "" }, matches.Cast<Match>().Select(m => m.Groups["name"].Value));
			Assert.IsTrue(matches[1].Groups["endregion"].Success);
			// The language is given in lowercase with no default; the VB form quotes the region
			// name, and the captured name comes without the quotes.
			Assert.AreEqual("Gen", Util.GetLangaugeRegionRegex("vb.net", "").Match("#Region \"Gen\"\r\n").Groups["name"].Value);
			// An unknown language yields null rather than falling back to the default that is
			// named.
			Assert.IsNull(Util.GetLangaugeRegionRegex("Cobol", "C#"));

			// A setting is kept in the registry: a new instance reads it back.
			int linesPerHour = configuration.AverageLinesPerHour;
			// The original value is restored in finally so a failed assertion does not leave 40 in
			// the stored settings.
			try
			{
				configuration.AverageLinesPerHour = 40;
				// The nonPublic flag lets a second instance be built past Instance, so the value
				// has to come from storage and not from the singleton's memory.
				var fresh = (Configuration)Activator.CreateInstance(typeof(Configuration), true);
				Assert.AreEqual(40, fresh.AverageLinesPerHour);
			}
			finally
			{
				configuration.AverageLinesPerHour = linesPerHour;
			}
		}

		[Test]
		public void TheCacheManagerAddsGetsDeletesAndClearsEntries()
		{
			// The manager works in the folder's cache directory, which the folder deletes after
			// the test.
			CacheManager manager = CacheManager.GetManager(_folder.CacheDirectory);
			// Asking again for the same key after Add returns a different folder, kept as stale;
			// Cleanup later tells the two apart.
			string data = manager.GetCacheEntryDataDirectory("a.cst");
			string assembly = Path.Combine(data, "a.dll");
			File.WriteAllText(assembly, "dll");
			// An empty file list is hashed, so no file change can make the entry invalid during
			// the test.
			manager.Add(new CacheEntry { CacheKey = "a.cst", PathToAssembly = assembly, HashCode = Util.GetFilesHashCode(new string[0]) });
			string stale = manager.GetCacheEntryDataDirectory("a.cst");

			// The entry is written in the background.
			CacheEntry entry = null;
			// Up to 100 polls 50 ms apart, about five seconds; the sleep sits in the increment so
			// the first Get runs at once. If no record appears, entry stays null and the next line
			// fails.
			for (int wait = 0; wait < 100 && entry == null; wait++, System.Threading.Thread.Sleep(50))
				entry = manager.Get("a.cst");
			Assert.AreEqual(assembly, entry.PathToAssembly);
			Assert.IsTrue(entry.IsValid());
			// An empty key finds nothing and returns null instead of throwing.
			Assert.IsNull(manager.Get(""));

			// Cleanup keeps the entry's assembly folder and removes the rest.
			manager.Cleanup();
			Assert.IsTrue(Directory.Exists(data));
			Assert.IsFalse(Directory.Exists(stale));

			// Delete removes the assembly's folder; a later Get for the key still returns an
			// object, but one that reports itself invalid.
			manager.Delete(entry);
			Assert.IsFalse(Directory.Exists(data));
			Assert.IsFalse(manager.Get("a.cst").IsValid());

			// Creates one more data folder so Clear has something besides the deleted entry to
			// remove.
			manager.GetCacheEntryDataDirectory("b.cst");
			manager.Clear();
			Assert.IsEmpty(Directory.GetDirectories(_folder.CacheDirectory));
			Assert.IsEmpty(manager.GetCacheEntries());
		}

		[Test]
		public void TheTemplateCacheKeepsOneItemATemplateAndDropsWhatIsGone()
		{
			// A private directory with a trailing separator replaces the static cache directory,
			// and the cache field is nulled so GetCache loads from there instead of reusing an
			// earlier instance.
			string directory = Path.Combine(_folder.Path, "Cache") + Path.DirectorySeparatorChar;
			Directory.CreateDirectory(directory);
			FieldInfo directoryField = typeof(CodeTemplateCache).GetField("directory", BindingFlags.NonPublic | BindingFlags.Static);
			FieldInfo cacheField = typeof(CodeTemplateCache).GetField("cache", BindingFlags.NonPublic | BindingFlags.Static);
			directoryField.SetValue(null, directory);
			cacheField.SetValue(null, null);
			try
			{
				string kept = Path.Combine(directory, "Kept.dll");
				string expired = Path.Combine(directory, "Expired.dll");
				string orphan = Path.Combine(directory, "Orphan.dll");
				// Kept, Expired and Orphan exist on disk with a pdb beside Kept; Gone.dll is never
				// written.
				foreach (string file in new[] { kept, expired, orphan, Path.ChangeExtension(kept, ".pdb") })
					File.WriteAllText(file, "x");

				CodeTemplateCache cache = CodeTemplateCache.GetCache();
				// Template paths compare without regard to case, so a.CST replaces A.cst: four
				// adds leave three items, and for A.cst only hash 2 is found.
				cache.Add(new CodeTemplateCacheItem { TemplatePath = "A.cst", AssemblyLocation = expired, ContentHashCode = 1, ExpirationDate = DateTime.Now.AddDays(1) });
				cache.Add(new CodeTemplateCacheItem { TemplatePath = "a.CST", AssemblyLocation = kept, ContentHashCode = 2, ExpirationDate = DateTime.Now.AddDays(1) });
				// B.cst's expiry is already past, which Cleanup below uses to drop it.
				cache.Add(new CodeTemplateCacheItem { TemplatePath = "B.cst", AssemblyLocation = expired, ContentHashCode = 3, ExpirationDate = DateTime.Now.AddDays(-1) });
				// C.cst points at an assembly that does not exist, so Cleanup drops it although it
				// has not expired.
				cache.Add(new CodeTemplateCacheItem { TemplatePath = "C.cst", AssemblyLocation = Path.Combine(directory, "Gone.dll"), ContentHashCode = 4, ExpirationDate = DateTime.Now.AddDays(1) });
				Assert.AreEqual(3, cache.Templates.Count);
				Assert.AreEqual(kept, cache.FindByTemplatePathAndContentHashCode("A.cst", 2).AssemblyLocation);
				Assert.IsNull(cache.FindByTemplatePathAndContentHashCode("A.cst", 1));
				// Save writes the index file that the last assertion expects to find beside the
				// assemblies.
				cache.Save();

				// Nulling the field forces a reload from the saved index; all three items survive,
				// the expired one included.
				cacheField.SetValue(null, null);
				Assert.AreEqual(3, CodeTemplateCache.GetCache().Templates.Count);
				// Cleanup drops the expired and the missing-assembly items and deletes the files
				// no remaining item uses, here Expired.dll and Orphan.dll, while Kept.pdb stays
				// with Kept.dll.
				CodeTemplateCache.Cleanup();

				cacheField.SetValue(null, null);
				Assert.AreEqual(new[] { "a.CST" }, CodeTemplateCache.GetCache().Templates.Cast<CodeTemplateCacheItem>().Select(i => i.TemplatePath));
				// Ordinal ordering keeps the expected order independent of culture.
				Assert.AreEqual(new[] { "CodeSmith.Cache", "Kept.dll", "Kept.pdb" }, Directory.GetFiles(directory).Select(Path.GetFileName).OrderBy(n => n, StringComparer.Ordinal));
			}
			finally
			{
				// Empty and null put the static cache back to its unset state for the tests that
				// follow.
				directoryField.SetValue(null, string.Empty);
				cacheField.SetValue(null, null);
			}
		}

		[Test]
		public void TheDomainFactoryCreatesObjectsInItsOwnDomain()
		{
			// Every call through the proxies happens inside the using block, before the factory is
			// disposed.
			using (var factory = new CodeSmithDomainFactory())
			{
				DomainProbe probe = factory.CreateInstance<DomainProbe>();
				// The probe derives from MarshalByRefObject, so its properties run in the domain
				// where it was created and report that domain's name and id.
				Assert.AreEqual("CodeSmithDomain", probe.DomainName);
				Assert.AreNotEqual(AppDomain.CurrentDomain.Id, probe.DomainId);
				// The argument overload picks the constructor taking a string and an int, which
				// joins them as x:3.
				Assert.AreEqual("x:3", factory.CreateInstance<DomainProbe>("x", 3).Text);

				// The generator's licence check runs there as well.
				Assert.That(() => factory.CreateInstance<ProjectCodeGenerator>(), Throws.InstanceOf<TargetInvocationException>().With.InnerException.InstanceOf<NoLicenseException>());
			}
		}
	}

	/// <summary>
	/// Its members read AppDomain.CurrentDomain at call time, so they describe the domain the
	/// object lives in, not the caller's.
	/// </summary>
	public class DomainProbe : MarshalByRefObject
	{
		public DomainProbe()
		{
		}

		public DomainProbe(string text, int number)
		{
			Text = text + ":" + number;
		}

		public string Text { get; }
		public string DomainName => AppDomain.CurrentDomain.FriendlyName;
		public int DomainId => AppDomain.CurrentDomain.Id;
	}
}
