/*
 * Checks how a Case is filled for reporting: the attachments, custom fields and tags that default
 * information adds, attaching files by path or by bytes, screenshots and object dumps, and how the
 * exception signature and ReportHash come out so that repeats group together. Most tests go
 * through InsightManager.Current, whose Configuration combines assembly attributes, the test's
 * config file and server settings fetched by UpdateConfiguration. The last test builds a second
 * Configuration through its non-public static Create to see what a later start would read. The
 * fixture runs on an STA thread.
 */
using System;
using System.IO;
using System.Reflection;
using System.Text;
using CodeSmith.Insight.Client.Configuration;
using CodeSmith.Insight.Model;
using NUnit.Framework;

namespace CodeSmith.Insight.Client.Tests
{
	/// <summary>
	/// What CaseExtensions puts into a case, the exception signature, and where the
	/// configuration comes from.
	/// </summary>
	[TestFixture, Apartment(System.Threading.ApartmentState.STA)]
	public class CaseBuildingTests
	{
		/// <summary>
		/// Throws and catches here, so the returned exception carries a stack trace whose throw
		/// site is always this method whatever the message; the signature test relies on that.
		/// </summary>
		private static Exception ThrowFromOnePlace(string message)
		{
			try
			{
				throw new ArgumentException(message);
			}
			catch (Exception ex)
			{
				return ex;
			}
		}

		private static string Text(Model.Attachment attachment)
		{
			return Encoding.UTF8.GetString(attachment.Data);
		}

		[Test]
		public void DefaultInformationAddsMachineModulesUsageFieldsAndTags()
		{
			// With true, CreateCase is expected to add the default information: the asserts below
			// look for the three attachments, the Edition field read from the config file and the
			// tests tag.
			Case report = InsightManager.Current.CreateCase(ThrowFromOnePlace("x"), true);

			StringAssert.Contains("<ProcessorCount>" + Environment.ProcessorCount, Text(report.Attachments["MachineInfo.xml"]));
			StringAssert.Contains("nunit.framework", Text(report.Attachments["LoadedModules.xml"]));
			StringAssert.Contains("<StartCount>", Text(report.Attachments["Usage.xml"]));
			Assert.AreEqual("Test", report.CustomFields["Edition"]);
			// Only checks that Platform holds a comma followed by an opening parenthesis; the rest
			// of its format is left open.
			StringAssert.Contains(", (", report.CustomFields["Platform"]);
			CollectionAssert.Contains(report.Tags, "tests");

			// A second call must leave the case as it was: still three attachments and one tag, so
			// nothing is duplicated or renumbered.
			report.AddDefaultInformation();
			Assert.AreEqual(3, report.Attachments.Count, "a second call adds nothing");
			Assert.AreEqual(1, report.Tags.Count);
		}

		[Test]
		public void FilesAreAttachedByPathOrContent()
		{
			// GetTempFileName already creates the file; once attached by path, the case keys it by
			// the bare file name and keeps the full path as SourcePath.
			string path = Path.GetTempFileName();
			File.WriteAllText(path, "log");
			var report = new Case();

			report.AddFile(path);
			report.AddFile("data.xml", Encoding.UTF8.GetBytes("<a/>"));

			Assert.AreEqual(path, report.Attachments[Path.GetFileName(path)].SourcePath);
			Assert.AreEqual("<a/>", Text(report.Attachments["data.xml"]));
			Assert.AreEqual("text/xml", report.Attachments["data.xml"].ContentType);
			// A missing path fails with FileNotFoundException, and empty content is refused with
			// ArgumentOutOfRangeException, so a zero-length attachment never enters the case.
			Assert.Throws<FileNotFoundException>(() => report.AddFile(path + ".missing"));
			Assert.Throws<ArgumentOutOfRangeException>(() => report.AddFile("empty.bin", new byte[0]));
		}

		[Test]
		public void ScreenshotIsAJpeg()
		{
			var report = new Case();
			report.AddScreenshot(true);

			byte[] data = report.Attachments["Desktop.jpg"].Data;
			// Every JPEG starts with the start-of-image marker FF D8, so the first two bytes show
			// that the screenshot was encoded as JPEG.
			Assert.AreEqual(new byte[] { 0xFF, 0xD8 }, new[] { data[0], data[1] });
		}

		[Test]
		public void ObjectDumpsOfOneTypeGetNumberedKeys()
		{
			var report = new Case();
			// Dumps are keyed by the object's type name, so the second Uri is stored as Uri2 and
			// does not overwrite the first.
			report.AddObject(new Uri("http://localhost/a"));
			report.AddObject(new Uri("http://localhost/b"));

			StringAssert.Contains("http://localhost/a", Text(report.Attachments["Uri"]));
			StringAssert.Contains("http://localhost/b", Text(report.Attachments["Uri2"]));
		}

		[Test]
		public void TwoThrowsFromOnePlaceHaveOneSignature()
		{
			Case first = CaseExtensions.Create(ThrowFromOnePlace("first"));
			Case second = CaseExtensions.Create(ThrowFromOnePlace("second"));
			// This exception is never thrown and has no stack trace, so its hash must differ from
			// the two above, which share one because they differ only in their message.
			Case elsewhere = CaseExtensions.Create(new ArgumentException("never thrown"));

			Assert.AreEqual(first.ReportHash, second.ReportHash);
			Assert.AreEqual(first.ExceptionDetail.ExceptionSignature, second.ExceptionDetail.ExceptionSignature);
			StringAssert.Contains("CaseBuildingTests.ThrowFromOnePlace(String message)", first.ExceptionDetail.ExceptionSignature);
			Assert.AreNotEqual(first.ReportHash, elsewhere.ReportHash);
		}

		[Test]
		public void NotFoundErrorsAreGroupedByRequestPath()
		{
			// With false no default information is added; the status code and path are set
			// afterwards, so CalculateHash has to run again for them to count.
			Case report = CaseExtensions.Create(ThrowFromOnePlace("404"), false);
			report.CustomFields["StatusCode"] = "404";
			report.CustomFields["RequestPath"] = "/missing.aspx";

			report.CalculateHash();

			// For a 404 the request path replaces the stack-based signature, so missing pages
			// group by their URL and not by where the exception was thrown.
			Assert.AreEqual("/missing.aspx", report.ExceptionDetail.ExceptionSignature);
		}

		[Test]
		public void ConfigurationComesFromAttributesConfigFileAndSavedServerConfiguration()
		{
			var configuration = InsightManager.Current.Configuration;
			Assert.AreEqual("from attribute", configuration.GetString("AttributeSetting"));
			Assert.AreEqual("a1b2c3d4e5f6", configuration.ApiKey);
			Assert.AreEqual("a1b2c3d4", configuration.StoreId);
			CollectionAssert.AreEqual(new[] { "CodeSmith.Insight.Client.Tests" }, configuration.UserNamespaces);
			Assert.AreEqual(Path.Combine(TestContext.CurrentContext.TestDirectory, "InsightQueue"), configuration.QueuePath);

			// SupportEmail only has this value after UpdateConfiguration has fetched the server's
			// settings.
			InsightManager.Current.UpdateConfiguration();
			Assert.AreEqual("support@localhost", configuration.SupportEmail);

			// What the next start reads: the server's settings saved in the working storage.
			var next = (Configuration.Configuration)typeof(Configuration.Configuration)
				.GetMethod("Create", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, null);
			Assert.AreEqual("from server", next.GetString("SavedSetting"));
			Assert.AreEqual("from attribute", next.GetString("AttributeSetting"));
		}
	}
}
