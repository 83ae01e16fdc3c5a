/*
 * Unit tests for the library's helpers: path arithmetic, identifier and namespace rules, file
 * hashing, string conversion, retries, directory locks, collections and dictionaries that raise
 * change events, flag enums, exception message chains, dumping objects to XML, tracing,
 * asynchronous event invocation and screen capture. A new temp folder with a unique name is
 * created before each test and deleted with its contents afterwards, so file-based tests never see
 * each other's files. Nested helper types give the dictionary, trace and dumper tests something to
 * observe.
 */
using System;
using System.Collections.Generic;
using System.Collections.Specialized;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using System.Threading;
using System.Threading.Tasks;
using System.Xml;
using CodeSmith.Core.Collections;
using CodeSmith.Core.Diagnostics;
using CodeSmith.Core.Extensions;
using CodeSmith.Core.Helpers;
using CodeSmith.Core.IO;
using CodeSmith.Core.Threading;
using NUnit.Framework;

namespace CodeSmith.Core.Tests
{
	/// <summary>
	/// The helpers whose rules a job rests on: project and cache paths, generated class names, the
	/// template cache, configuration values, error lists, edition flags and report data.
	/// </summary>
	[TestFixture]
	public class HelperTests
	{
		private string _folder;

		[SetUp]
		public void CreateFolder()
		{
			// The N format gives a Guid without dashes, so each test gets its own folder name.
			_folder = Path.Combine(Path.GetTempPath(), "CoreTests" + Guid.NewGuid().ToString("N"));
			Directory.CreateDirectory(_folder);
		}

		[TearDown]
		public void DeleteFolder()
		{
			// Passing true removes the folder together with everything the test wrote.
			Directory.Delete(_folder, true);
		}

		/// <summary>
		/// From a folder to a file inside it the path goes down; to a sibling it climbs with ..; a
		/// trailing slash changes nothing; /P/Proj shows that case is ignored; drive paths work;
		/// the same path gives a dot.
		/// </summary>
		[TestCase("/p/proj", "/p/proj/out/a.cs", ExpectedResult = "out/a.cs")]
		[TestCase("/p/proj/", "/p/other/a.cs", ExpectedResult = "../other/a.cs")]
		[TestCase("/P/Proj", "/p/proj/a.cs", ExpectedResult = "a.cs")]
		[TestCase(@"C:\p\proj", @"C:\p\x\a.cs", ExpectedResult = "../x/a.cs")]
		[TestCase("/p", "/p", ExpectedResult = ".")]
		public string RelativePathToGoesUpToTheCommonFolder(string fromDirectory, string toPath)
		{
			// Separators become forward slashes, so one expected string serves every platform.
			return PathHelper.RelativePathTo(fromDirectory, toPath).Replace(Path.DirectorySeparatorChar, '/');
		}

		[Test]
		public void GetUniqueNameNumbersAnExistingFile()
		{
			string file = Path.Combine(_folder, "Report.zip");
			// A name not yet on disk is returned unchanged.
			Assert.AreEqual(file, PathHelper.GetUniqueName(file));

			File.WriteAllText(file, "");
			File.WriteAllText(Path.Combine(_folder, "Report (2).zip"), "");
			// With Report.zip and Report (2).zip taken, the next free number is 3; numbering
			// starts at 2 and goes before the extension.
			Assert.AreEqual(Path.Combine(_folder, "Report (3).zip"), PathHelper.GetUniqueName(file));
		}

		[Test]
		public void IdentifiersAndNamespaces()
		{
			Assert.AreEqual("My_Template_cst", "My-Template.cst".ToIdentifier());
			// Characters not allowed in identifiers become underscores, and a leading digit gets
			// an underscore prefix, so 1st_cst becomes _1st_cst.
			Assert.AreEqual("_1st_cst", "1st_cst".ToIdentifier());
			Assert.IsTrue("_Entity1".IsValidIdentifier());
			Assert.IsFalse("1Entity".IsValidIdentifier());
			Assert.IsFalse("".IsValidIdentifier());
			Assert.IsTrue("System.Collections".IsValidNamespace());
			// A namespace is valid only when every dot-separated part is a valid identifier, so an
			// empty part or a part that starts with a digit fails.
			Assert.IsFalse("System..Collections".IsValidNamespace());
			Assert.IsFalse("System.1".IsValidNamespace());
		}

		[Test]
		public void FilesHashChangesWhenAFileChanges()
		{
			string a = Path.Combine(_folder, "a.cst"), b = Path.Combine(_folder, "b.cst");
			File.WriteAllText(a, "one");
			File.WriteAllText(b, "two");
			Func<string[], int> hash = files =>
			{
				var combiner = new HashCodeCombiner();
				foreach (string file in files)
					combiner.AddFile(file);
				// CombinedHash32 folds in every file added to the combiner.
				return combiner.CombinedHash32;
			};

			int before = hash(new[] { a, b });
			Assert.AreEqual(before, hash(new[] { a, b }));
			// Dropping a file from the set changes the hash, and so does rewriting one.
			Assert.AreNotEqual(before, hash(new[] { a }));

			File.WriteAllText(b, "three");
			Assert.AreNotEqual(before, hash(new[] { a, b }));
		}

		[Test]
		public void ChangeTypeConvertsStoredStrings()
		{
			// Strings are parsed into the target type, and enum names match regardless of case.
			Assert.AreEqual(DayOfWeek.Friday, TypeHelper.ChangeType<DayOfWeek>("friday"));
			Assert.AreEqual(12, TypeHelper.ChangeType<int>("12"));
			Assert.AreEqual(1.5, TypeHelper.ChangeType<double>("1.5"));
			Assert.AreEqual(60.5m, TypeHelper.ChangeType<decimal>("60.5"));
			// A value that is not a string, such as an int, is converted to the target type as
			// well.
			Assert.AreEqual(5L, TypeHelper.ChangeType<long>(5));
			Assert.IsNull(TypeHelper.ChangeType<int?>(null));
			// Text that does not parse throws; Catch accepts any exception type.
			Assert.Catch(() => TypeHelper.ChangeType<int>("twelve"));
		}

		[Test]
		public void RetryRunsAgainAfterAFailureAndThrowsTheLastOne()
		{
			int calls = 0;
			// The action fails once and succeeds on its second call, so the second argument allows
			// at least two attempts.
			RetryUtil.Retry(() => { if (++calls < 2) throw new IOException("busy"); }, 2, 1);
			Assert.AreEqual(2, calls);

			calls = 0;
			// When every attempt fails, the last attempt's exception is rethrown with its own type
			// after exactly 3 calls, so the second argument is the number of attempts.
			Assert.Throws<IOException>(() => RetryUtil.Retry(() => { calls++; throw new IOException("busy"); }, 3, 1));
			Assert.AreEqual(3, calls);
		}

		[Test]
		public void DirectoryLockMakesASecondHolderWait()
		{
			string entry = Path.Combine(_folder, "entry");
			DirectoryLock first = DirectoryLock.Acquire(entry);

			Task<DirectoryLock> second = Task.Run(() => DirectoryLock.Acquire(entry));
			// Acquire blocks while another holder has the lock on the same path, so the second
			// call has not returned after 300 ms.
			Assert.IsFalse(second.Wait(300));

			first.ReleaseLock();
			// Releasing the first lock lets the waiting call finish.
			Assert.IsTrue(second.Wait(5000));
			// The second lock is released as well, before the folder is deleted.
			second.Result.ReleaseLock();
		}

		[Test]
		public void SmartCollectionAddsAndRemovesManyWithOneNotification()
		{
			// The initializer adds 1 before the handler is attached, so that addition is not
			// recorded.
			var collection = new SmartObservableCollection<int> { 1 };
			var actions = new List<NotifyCollectionChangedAction>();
			collection.CollectionChanged += (sender, e) => actions.Add(e.Action);

			collection.AddRange(new[] { 2, 3, 4 });
			// RemoveWhere returns how many items it removed: 2 and 4, so the count is 2.
			Assert.AreEqual(2, collection.RemoveWhere(i => i % 2 == 0));
			Assert.AreEqual(0, collection.RemoveWhere(i => i > 10));

			CollectionAssert.AreEqual(new[] { 1, 3 }, collection);
			// AddRange and a RemoveWhere that removes items each raise a single Reset, not one
			// event per item; a RemoveWhere that removes nothing raises none, giving two Resets in
			// all.
			CollectionAssert.AreEqual(new[] { NotifyCollectionChangedAction.Reset, NotifyCollectionChangedAction.Reset }, actions);
		}

		private class Settings : ConcurrentDictionary<string, string>
		{
			/// <summary>
			/// The comparer handed to the base makes keys case-insensitive.
			/// </summary>
			public Settings() : base(StringComparer.OrdinalIgnoreCase) { }

			public int Changes;

			protected override void OnCollectionChanged()
			{
				// The base runs first so its own change handling still happens, and only then is
				// the call counted.
				base.OnCollectionChanged();
				Changes++;
			}
		}

		[Test]
		public void DictionaryReportsEachWrite()
		{
			var settings = new Settings();
			settings["Email"] = "a@b.example";
			// The same key in other casing replaces the stored value yet still counts as a write,
			// so two writes give two changes.
			settings["EMAIL"] = "c@d.example";

			Assert.AreEqual(2, settings.Changes);
			Assert.IsTrue(settings.ContainsKey("email"));
			string value;
			Assert.IsTrue(settings.TryGetValue("Email", out value));
			Assert.AreEqual("c@d.example", value);
		}

		[Flags]
		private enum Editions { None = 0, Standard = 1, Professional = 2, Trial = 32 }

		[Test]
		public void EditionFlags()
		{
			// SetFlagOn returns the combined value, so the calls chain.
			Editions editions = Editions.None.SetFlagOn(Editions.Trial).SetFlagOn(Editions.Standard);

			Assert.AreEqual(Editions.Standard | Editions.Trial, editions);
			Assert.IsTrue(editions.IsAnyFlagOn(Editions.Professional | Editions.Trial));
			Assert.IsFalse(editions.IsAnyFlagOn(Editions.Professional));
			// IsAnyFlagOn is true when any bit of the mask is set; Professional alone shares no
			// bit with the value, and None, being zero, never matches.
			Assert.IsFalse(editions.IsAnyFlagOn(Editions.None));
		}

		[Test]
		public void ExceptionMessagesFollowTheInnerChain()
		{
			Exception error;
			try
			{
				throw new InvalidOperationException("outer", new IOException("inner"));
			}
			catch (Exception ex)
			{
				error = ex;
			}

			// The messages of the exception and its inner exceptions are joined by newlines,
			// outermost first; passing true adds detail that includes this test method's name.
			Assert.AreEqual("outer" + Environment.NewLine + "inner", error.GetAllMessages());
			StringAssert.Contains(nameof(ExceptionMessagesFollowTheInnerChain), error.GetAllMessages(true));

			var aggregate = new AggregateException(new AggregateException(new IOException("first")), new IOException("second"));
			// GetInnerException unwraps the nested aggregates to the first real inner exception,
			// giving first rather than second.
			Assert.AreEqual("first", aggregate.GetInnerException().Message);
		}

		/// <summary>
		/// Each member meets one dumper rule: a field, a property, a property to exclude by name, a
		/// property that throws, a list and a property of its own type to test depth.
		/// </summary>
		public class Report
		{
			public string Title = "crash";
			public int Count { get { return 2; } }
			public string Secret { get { return "hidden"; } }
			public string Broken { get { throw new InvalidOperationException(); } }
			public List<string> Tags = new List<string> { "a", "b" };
			public Report Inner { get; set; }
		}

		[Test]
		public void ObjectDumperWritesMembersToTheRequestedDepth()
		{
			var output = new StringEncodedWriter();
			XmlWriter writer = XmlWriter.Create(output, new XmlWriterSettings { OmitXmlDeclaration = true });
			var report = new Report { Inner = new Report { Inner = new Report() } };

			// Depth 1 writes the root and one nested level in full, and the level below that only
			// as its type's full name. Secret is excluded by name, and the throwing Broken
			// property is left out without failing the dump.
			ObjectDumper.WriteXml(report, 1, new[] { "Secret" }, writer);

			var document = new XmlDocument();
			document.LoadXml(output.ToString());
			XmlElement root = document.DocumentElement;
			Assert.AreEqual("Report", root.Name);
			Assert.AreEqual("crash", root["Title"].InnerText);
			Assert.AreEqual("2", root["Count"].InnerText);
			Assert.IsNull(root["Secret"]);
			Assert.IsNull(root["Broken"]);
			// The list becomes one child element per item.
			Assert.AreEqual(2, root["Tags"].ChildNodes.Count);
			Assert.AreEqual("crash", root["Inner"]["Title"].InnerText);
			Assert.AreEqual(typeof(Report).FullName, root["Inner"]["Inner"].InnerText);
		}

		/// <summary>
		/// The result is the namespace of the first element that declares one, and null when no
		/// element does or when the XML does not parse.
		/// </summary>
		[TestCase("<a><b xmlns='urn:x'/><c xmlns='urn:y'/></a>", ExpectedResult = "urn:x")]
		[TestCase("<a/>", ExpectedResult = null)]
		[TestCase("<a>", ExpectedResult = null)]
		public string FirstNamespaceOfTheXml(string xml)
		{
			return XmlHelper.GetFirstNamespace(xml);
		}

		[Test]
		public void TraceWriterSendsWholeLinesUnderItsCategory()
		{
			var listener = new StringListener();
			Trace.Listeners.Add(listener);
			try
			{
				using (var writer = new TraceTextWriter("Template"))
				{
					writer.Write("Hello ");
					writer.WriteLine("world");
					writer.Write("end");
				}
			}
			finally
			{
				// Removed in finally, so a failing writer does not leave the listener attached for
				// later tests.
				Trace.Listeners.Remove(listener);
			}

			// Partial writes are buffered, and each WriteLine sends one whole line prefixed with
			// the category; disposing the writer sends the unfinished end as its own line.
			Assert.AreEqual("Template: Hello world\nTemplate: end\n", listener.Text.ToString());
		}

		private class StringListener : TraceListener
		{
			public readonly StringBuilder Text = new StringBuilder();
			public override void Write(string message) { Text.Append(message); }
			/// <summary>
			/// Lines end with \n here, so the expected string does not depend on
			/// Environment.NewLine.
			/// </summary>
			public override void WriteLine(string message) { Text.Append(message).Append('\n'); }
		}

		[Test]
		public void InvokeAsyncRunsTheHandlerElsewhereAndKeepsItsException()
		{
			var ran = new ManualResetEventSlim();
			int caller = Thread.CurrentThread.ManagedThreadId, handlerThread = caller;
			EventHandler handler = (sender, e) =>
			{
				handlerThread = Thread.CurrentThread.ManagedThreadId;
				// The event is set before the throw, so the wait succeeds even though the handler
				// fails.
				ran.Set();
				throw new InvalidOperationException("handler failed");
			};

			handler.InvokeAsync(this, EventArgs.Empty);

			Assert.IsTrue(ran.Wait(5000));
			// The handler ran on a thread other than the caller's, and its exception did not
			// surface in the InvokeAsync call.
			Assert.AreNotEqual(caller, handlerThread);
		}

		[Test]
		public void ScreenshotsAreJpegBytes()
		{
			using (System.Drawing.Image image = ImageHelper.CaptureForegroundWindow())
			{
				byte[] bytes = ImageHelper.GetBytes(image);
				// Only the first two bytes are checked, the marker every JPEG stream begins with.
				CollectionAssert.AreEqual(new byte[] { 0xFF, 0xD8 }, bytes.Take(2));
			}
		}
	}
}
