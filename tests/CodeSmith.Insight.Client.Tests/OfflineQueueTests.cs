/*
 * Covers the offline queue. A case submitted while Fixture's server is stopped is saved as a
 * Manifest with its attempt count and last error, and ProcessQueue either resends it later or
 * leaves it alone once RetryCount is used up. The tests also check that a QueueManager over
 * isolated storage keeps a case and its attachment, and that a large attachment reaches the server
 * intact. TearDown deletes every manifest, so each test starts with an empty queue.
 */
using System;
using System.Linq;
using CodeSmith.Insight.Model;
using NUnit.Framework;

namespace CodeSmith.Insight.Client.Tests
{
	[TestFixture]
	public class OfflineQueueTests
	{
		[TearDown]
		public void EmptyQueue()
		{
			foreach (Manifest manifest in InsightManager.Current.Queue.GetManifests())
				InsightManager.Current.Queue.Delete(manifest);
		}

		private static Case SubmitWhileServerIsDown(string title)
		{
			// The server is restarted in finally so a failure here cannot leave later tests
			// offline; the submit fails and the case is queued instead.
			Fixture.StopServer();
			try
			{
				Case report = InsightManager.Current.CreateCase(new InvalidOperationException(title), true);
				InsightManager.Current.SubmitCase(report);
				return report;
			}
			finally
			{
				Fixture.StartServer();
			}
		}

		[Test]
		public void CaseIsQueuedWhileTheServerIsDownAndResentLater()
		{
			SubmitWhileServerIsDown("Offline crash");
			Manifest manifest = InsightManager.Current.Queue.GetManifests().Single();
			// The one failed submit counts as one attempt and leaves its error on the manifest.
			Assert.AreEqual(1, manifest.Attempts);
			Assert.IsFalse(manifest.IsSent);
			Assert.IsNotEmpty(manifest.LastError);

			InsightManager.Current.ProcessQueue();

			Assert.IsEmpty(InsightManager.Current.Queue.GetManifests());
			Assert.AreEqual("Offline crash", (string)Fixture.Server.Cases.Single()["title"]);
		}

		[Test]
		public void CaseThatUsedUpItsRetriesStaysQueued()
		{
			SubmitWhileServerIsDown("Given up");
			Manifest manifest = InsightManager.Current.Queue.GetManifests().Single();
			// Setting Attempts to RetryCount and saving marks the case as used up, so ProcessQueue
			// skips it: it stays queued and the server receives nothing.
			manifest.Attempts = InsightManager.Current.Configuration.RetryCount;
			InsightManager.Current.Queue.Save(manifest);

			InsightManager.Current.ProcessQueue();

			Assert.AreEqual(1, InsightManager.Current.Queue.GetManifests().Count);
			Assert.IsEmpty(Fixture.Server.Cases);
		}

		[Test]
		public void IsolatedStorageQueueKeepsACaseWithItsAttachments()
		{
			// A separate queue created with true, which the test reads and writes in isolated
			// storage.
			var queue = new Queue.QueueManager(true);
			Case report = InsightManager.Current.CreateCase();
			report.Title = "Kept in isolated storage";
			report.AddFile("notes.txt", new byte[] { 7, 8 });
			var manifest = new Manifest(report);
			queue.Save(manifest);
			try
			{
				Manifest saved = queue.GetManifests().Single(m => m.Identifier == manifest.Identifier);
				Assert.AreEqual("Kept in isolated storage", queue.GetMessage<Case>(saved.FileName).Title);
				// The attachment is kept in its own file named in the manifest, and the two bytes
				// written come back.
				using (var stream = queue.OpenRead(saved.Attachments.Single().FileName))
					Assert.AreEqual(2, stream.ReadStream.Length);
			}
			finally
			{
				// Deleted in finally so the isolated store keeps nothing from this test even if an
				// assert fails.
				queue.Delete(manifest);
			}

			Assert.IsFalse(queue.GetManifests().Any(m => m.Identifier == manifest.Identifier));
			var next = new Case();
			next.AddDefaultInformation();
			Assert.AreEqual("Test", next.CustomFields["Edition"], "the config file's section still reads");
		}

		[Test]
		public void LargeAttachmentArrivesWholeInChunks()
		{
			// 200 KiB filled from a Random with a fixed seed, so the bytes are the same on every
			// run.
			var data = new byte[200 * 1024];
			new Random(1).NextBytes(data);
			Case report = InsightManager.Current.CreateCase();
			report.Title = "With a large file";
			report.AddFile("large.bin", data);

			InsightManager.Current.SubmitCase(report);

			// ToString("N") gives the identifier's 32 digits without hyphens, matching the
			// server's attachment key.
			Assert.AreEqual(data, Fixture.Server.Attachments[report.MessageIdentifier.ToString("N") + "/large.bin"].ToArray());
		}
	}
}
