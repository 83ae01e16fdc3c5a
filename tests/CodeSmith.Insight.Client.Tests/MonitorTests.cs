/*
 * Tests the static calls that host programs use to report errors: MonitorUnhandledExceptions with
 * a tag and no form, and SendCrashReport for a handled exception, each checked by what reaches
 * Fixture.Server.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using NUnit.Framework;

namespace CodeSmith.Insight.Client.Tests
{
	/// <summary>
	/// What the programs call: CodeSmith.Engine.Insight and Exceptionless.
	/// </summary>
	[TestFixture]
	public class MonitorTests
	{
		[Test]
		public void ConsoleProgramsCrashIsSentWithoutAFormAndTagged()
		{
			// With false the crash goes straight to the server without a form, and every case gets
			// the Console tag.
			CodeSmith.Engine.Insight.MonitorUnhandledExceptions("Console", false);
			try
			{
				InsightManager.Current.ProcessUnhandledException(Fixture.Thrown("Console crash"));
				// Created here and never thrown, so no stack frame lies in UserNamespaces and the
				// case must not be sent.
				InsightManager.Current.ProcessUnhandledException(new InvalidOperationException("Not from user code"));
			}
			finally
			{
				// Shutdown and removing the tag return the shared InsightManager.Current to its
				// earlier state for later tests.
				InsightManager.Current.Shutdown();
				InsightManager.Current.Tags.Remove("Console");
			}

			var report = Fixture.Server.Cases.Single(c => (string)c["title"] == "Console crash");
			CollectionAssert.Contains(report["tags"].Select(t => (string)t), "Console");
			Assert.IsFalse(Fixture.Server.Cases.Any(c => (string)c["title"] == "Not from user code"), "outside UserNamespaces");
		}

		[Test]
		public void SendCrashReportSendsTheHandledExceptionWithItsMessage()
		{
			// The second argument becomes the case's description and the list becomes its tags;
			// the title comes from the exception's message.
			CodeSmith.Engine.Insight.SendCrashReport(Fixture.Thrown("Save failed"), "SaveAll(): could not be saved.", new List<string> { "Package" });

			var report = Fixture.Server.Cases.Last();
			Assert.AreEqual("Save failed", (string)report["title"]);
			Assert.AreEqual("SaveAll(): could not be saved.", (string)report["description"]);
			CollectionAssert.Contains(report["tags"].Select(t => (string)t), "Package");
		}
	}
}
