/*
 * Checks that edition queries, deactivation and a licence-server request all refuse, and that a
 * refusal can be found inside wrapped exceptions. OneTimeSetUp points Configuration's private
 * static user-configuration directory at a new temporary folder through reflection, so the licence
 * file the check writes lands there. OneTimeTearDown clears file attributes before deleting,
 * because one test leaves a read-only file behind.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Reflection;
using CodeSmith.Engine.Utility;
using NUnit.Framework;
using ZaltaVex.Licensing.v5;

namespace CodeSmith.Engine.Tests
{
	/// <summary>
	/// The licence check every job of the generator starts behind. The licensing library is a
	/// stand-in that validates no licence, so each query ends in its refusal.
	/// </summary>
	[TestFixture]
	public class LicenseTests
	{
		private string _root;
		private string _licenseDirectory;

		/// <summary>The user configuration directory (the licence directory) is a temporary one.</summary>
		[OneTimeSetUp]
		public void UseTemporaryLicenseDirectory()
		{
			// The GUID in "N" format keeps the folder name unique and free of hyphens.
			_root = Path.Combine(Path.GetTempPath(), "LicenseTests-" + Guid.NewGuid().ToString("N"));
			_licenseDirectory = Path.Combine(_root, "v");
			Directory.CreateDirectory(_licenseDirectory);
			typeof(Configuration).GetField("_userConfigurationDirectory", BindingFlags.NonPublic | BindingFlags.Static).SetValue(null, _licenseDirectory);
		}

		[OneTimeTearDown]
		public void RemoveLicenseDirectory()
		{
			// Clearing the attributes first lets the recursive Directory.Delete remove files that
			// were marked read-only.
			foreach (string file in Directory.GetFiles(_root, "*", SearchOption.AllDirectories))
				File.SetAttributes(file, FileAttributes.Normal);
			Directory.Delete(_root, true);
		}

		[Test]
		public void EditionQueriesRefuseWithoutALicense()
		{
			// Each delegate makes one licence query; the discards let property reads stand as
			// statements.
			TestDelegate[] queries =
			{
				() => CodeSmithLicense.IsAnyEdition(CodeSmithEditions.Professional | CodeSmithEditions.Enterprise),
				() => _ = CodeSmithLicense.AllowStandardFeature,
				() => _ = CodeSmithLicense.AllowSDKFeature,
				() => CodeSmithLicense.GetLicenseName(),
				() => CodeSmithLicense.ValidatePublisher(new object()),
				// The callers' "feature not allowed" message names the licence, so it refuses too.
				() => new FeatureNotAllowedException("Merge", "Professional"),
			};

			foreach (TestDelegate query in queries)
			{
				// Assert.Throws requires exactly NoLicenseException, and the next line checks that
				// it also derives from LicenseException.
				NoLicenseException refusal = Assert.Throws<NoLicenseException>(query);
				Assert.IsInstanceOf<LicenseException>(refusal, "the programs catch LicenseException");
				StringAssert.DoesNotContain("Did not accept terms of the trial", refusal.Message);
				// The licence file the check found (written from the empty template) is named.
				StringAssert.Contains(Configuration.LICENSE_FILE, refusal.Message);
			}
		}

		[Test]
		public void ResetRemovesTheLicenseFilesAndDeactivateIsRefused()
		{
			Assert.Throws<NoLicenseException>(() => CodeSmithLicense.Deactivate(false));

			string directory = Configuration.GetLicenseDirectory();
			// The licence file exists but is empty.
			Assert.AreEqual(0, new FileInfo(Path.Combine(directory, Configuration.LICENSE_FILE)).Length, "the template holds no key");
			string other = Path.Combine(directory, "Other.lic");
			File.WriteAllText(other, "<License />");
			File.SetAttributes(other, FileAttributes.ReadOnly);
			string notes = Path.Combine(directory, "notes.txt");
			File.WriteAllText(notes, "kept");

			// Every *.lic file is removed, including the read-only one, and notes.txt stays.
			Assert.IsTrue(Configuration.DeleteLicenseFiles());

			CollectionAssert.IsEmpty(Directory.GetFiles(directory, "*.lic"));
			Assert.IsTrue(File.Exists(notes));
		}

		[Test]
		public void ExceptionHelperFindsALicenseExceptionDownTheChain()
		{
			NoLicenseException refusal = Assert.Throws<NoLicenseException>(() => CodeSmithLicense.IsAnyEdition(CodeSmithEditions.All));
			// The refusal sits two levels down, inside an ApplicationException inside a
			// TargetInvocationException.
			Exception wrapped = new TargetInvocationException(new ApplicationException("generating", refusal));

			// The helpers follow the inner exceptions: they find the nested refusal and return
			// false for null or a chain without one.
			Assert.IsTrue(ExceptionHelper.IsLicenseException(wrapped));
			Assert.AreSame(refusal, ExceptionHelper.GetLicenseException(wrapped));
			Assert.IsTrue(ExceptionHelper.IsLicenseException(new DidNotAcceptTrialException()));
			Assert.IsFalse(ExceptionHelper.IsLicenseException(new TargetInvocationException(new InvalidOperationException())));
			Assert.IsFalse(ExceptionHelper.IsLicenseException(null));
		}

		[Test]
		public void ALicenseServerRequestIsRefused()
		{
			SecureLicense license = new SecureLicense();
			LicenseServerLimit limit = new LicenseServerLimit();
			limit.Servers.Add("http://localhost/licenseserver.asmx");
			license.Limits.Add(limit);
			// The context is built for CodeSmithLicense with no instance and an empty request
			// info.
			SecureLicenseContext context = new SecureLicenseContext(typeof(CodeSmithLicense), null, new LicenseValidationRequestInfo());

			Assert.AreEqual(ValidationResult.Invalid, limit.Validate(context));
			// A refusal, not a server out of reach.
			Assert.AreEqual(LicenseServerLimit.ValidationStateIds.Denied, limit.State);
			Assert.AreEqual("E_CannotValidateAtServer", context.LatestValidationRecord.ErrorId);
		}
	}
}
