using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using CodeSmith.Core.Extensions;
using CodeSmith.Core.Helpers;
using CodeSmith.Core.IO;
using CodeSmith.Insight.Client;
using CodeSmith.Insight.Client.ExtendedInfo;
using CodeSmith.Insight.Client.Configuration;
using CodeSmith.Insight.Client.Diagnostics;
using CodeSmith.Core.Reflection;

namespace CodeSmith.Insight.Model
{
	/// <summary>
	/// Extension class to add debugging data to the class.
	/// </summary>
	public static class CaseExtensions
	{
		#region Public Methods

		/// <summary>
		/// Adds default information to the case.
		/// </summary>
		public static void AddDefaultInformation(this Case caseModel)
		{
			#region EnableAddRequestInfo

			// Each collector has its own try/catch, so a failing source is only logged and the
			// remaining sources still run; building the report never aborts here.
			try
			{
				if (InsightManager.Current.Configuration.EnableAddRequestInfo)
					caseModel.AddRequestInfo();
			}
			catch (Exception ex)
			{
				Logger.Error(typeof (CaseExtensions), ex, "Error adding request information.");
			}

			#endregion

			#region EnableAddUsageStats

			try
			{
				if (InsightManager.Current.Configuration.EnableAddUsageStats)
					caseModel.AddUsageStats();
			}
			catch (Exception ex)
			{
				Logger.Error(typeof (CaseExtensions), ex, "Error adding usage stats.");
			}

			#endregion

			#region EnableAddMachineInfo

			try
			{
				if (InsightManager.Current.Configuration.EnableAddMachineInfo)
					caseModel.AddMachineInfo();
			}
			catch (Exception ex)
			{
				Logger.Error(typeof (CaseExtensions), ex, "Error adding machine information.");
			}

			#endregion

			#region EnableAddLoadedModules

			try
			{
				if (InsightManager.Current.Configuration.EnableAddLoadedModules)
					caseModel.AddLoadedModules();
			}
			catch (Exception ex)
			{
				Logger.Error(typeof (CaseExtensions), ex, "Error adding loaded modules.");
			}

			#endregion

			#region EnableAddScreenShot

			try
			{
				// Screenshots are taken only for crash reports, never for other case types, even
				// when enabled.
				if (InsightManager.Current.Configuration.EnableAddScreenShot && caseModel.CaseType == CaseType.CrashReport)
					caseModel.AddScreenshot();
			}
			catch (Exception ex)
			{
				Logger.Error(typeof (CaseExtensions), ex, "Error adding screen shot.");
			}

			#endregion

			#region RecentHistoryLogLimit

			try
			{
				// A limit of zero or less turns trace collection off entirely.
				if (InsightManager.Current.Configuration.RecentHistoryLogLimit > 0)
					caseModel.AddTraceInfo();
			}
			catch (Exception ex)
			{
				Logger.Error(typeof (CaseExtensions), ex, "Error adding trace information.");
			}

			#endregion

			#region tags

			// Manager tags are added before the configuration tags further down.
			foreach (string tag in InsightManager.Current.Tags)
				caseModel.Tags.Add(tag);

			#endregion

			#region append configuration

			// get root assembly
			Assembly rootAssembly = AssemblyHelper.GetRootAssembly();

			// Version is set only when a root assembly is found; otherwise no Version field is
			// written.
			if (rootAssembly != null)
			{
				caseModel.CustomFields["Version"] = rootAssembly.GetName().Version.ToString();
			}

			MachineInfo machineInfo = MachineInfo.Create();

			// Produces "<OperatingSystemVersion>, (<Architecture>)", with the architecture always
			// in parentheses.
			caseModel.CustomFields["Platform"] = string.Format("{0}, ({1})", machineInfo.OperatingSystemVersion, machineInfo.Architecture);

			InsightSection applicationConfiguration = ConfigurationReader.GetApplicationConfiguration();
			// Without application configuration the report keeps everything added above and only
			// skips the configured fields and tags.
			if (applicationConfiguration == null)
				return;

			// Configured fields are applied last, so a configured "Version" or "Platform"
			// overwrites the computed value.
			foreach (NameValueConfigurationElement item in applicationConfiguration.CustomFields)
			{
				// Entries with an empty name are skipped; a later entry with the same name
				// overwrites an earlier one.
				if (!string.IsNullOrEmpty(item.Name))
					caseModel.CustomFields[item.Name] = item.Value;
			}

			foreach (string tag in applicationConfiguration.Tags)
			{
				if (!string.IsNullOrEmpty(tag))
					caseModel.Tags.Add(tag);
			}

			#endregion
		}

		/// <summary>
		/// Adds the loaded modules to the case, ignoring system assemblies.
		/// </summary>
		public static void AddLoadedModules(this Case caseModel)
		{
			caseModel.AddLoadedModules(true);
		}

		/// <summary>
		/// Adds the loaded modules to the case.
		/// </summary>
		public static void AddLoadedModules(this Case caseModel, bool ignoreSystemAssemblies)
		{
			// Returns early because AddXml would otherwise store a second copy under
			// "LoadedModules.xml2".
			if (caseModel.Attachments.Contains("LoadedModules.xml"))
				return;

			caseModel.AddXml("LoadedModules.xml",
				ModuleInfo.Create(ignoreSystemAssemblies).ToXml(),
				"http://schemas.codesmithtools.com/insight/moduledata");
		}

		/// <summary>
		/// Adds the xml to the case.
		/// </summary>
		/// <param name="caseModel">The case.</param>
		/// <param name="fileName">The xml file.</param>
		public static void AddXml(this Case caseModel, string fileName)
		{
			string xml = File.ReadAllText(fileName);
			caseModel.AddXml(Path.GetFileName(fileName), xml, string.Empty);
		}

		/// <summary>
		/// Adds the custom xml to the case.
		/// </summary>
		public static void AddXml(this Case caseModel, string name, string xml)
		{
			caseModel.AddXml(name, xml, string.Empty);
		}

		/// <summary>
		/// Adds the custom xml to the case.
		/// </summary>
		public static void AddXml(this Case caseModel, string name, string xml, string @namespace)
		{
			// When no namespace is supplied, the first namespace found in the xml is used instead.
			if (string.IsNullOrEmpty(@namespace))
				@namespace = XmlHelper.GetFirstNamespace(xml);

			Attachment attachment = new Attachment
						{
							Name = name,
							ContentType = "text/xml",
							Namespace = @namespace,
							Data = Encoding.UTF8.GetBytes(xml)
						};

			// Finds a free key by appending a counter after the extension: "Data.xml", then
			// "Data.xml2", "Data.xml3". The attachment's Name stays unchanged; only the key
			// differs.
			int counter = 1;
			string key = attachment.Name;

			while (caseModel.Attachments.Contains(key))
			{
				counter++;
				key = attachment.Name + counter;
			}

			caseModel.Attachments[key] = attachment;
		}

		/// <summary>
		/// Adds the machine information to the case.
		/// </summary>
		public static void AddMachineInfo(this Case caseModel)
		{
			if (caseModel.Attachments.Contains("MachineInfo.xml"))
				return;

			caseModel.AddXml("MachineInfo.xml",
				MachineInfo.Create().ToXml(),
				"http://schemas.codesmithtools.com/insight/machinedata");
		}

		/// <summary>
		/// Adds the trace information to the case.
		/// </summary>
		public static void AddTraceInfo(this Case caseModel)
		{
			if (caseModel.Attachments.Contains("TraceInfo.xml"))
				return;

			// find the InsightTraceListener
			InsightTraceListener insightListener = Trace.Listeners.OfType<InsightTraceListener>().FirstOrDefault();
			if (insightListener == null)
				return;

			caseModel.AddXml("TraceInfo.xml",
				insightListener.ToXml(),
				"http://schemas.codesmithtools.com/insight/tracedata");
		}

		/// <summary>
		/// Adds the request information to the case.
		/// </summary>
		public static void AddRequestInfo(this Case caseModel)
		{
			// Request info exists only inside an HTTP context, while usage stats and screenshots
			// are skipped there.
			if (!RequestInfo.InHttpContext)
				return;

			if (caseModel.Attachments.Contains("RequestInfo.xml"))
				return;

			caseModel.AddXml("RequestInfo.xml",
				RequestInfo.Create().ToXml(),
				"http://schemas.codesmithtools.com/insight/requestdata");
		}

		/// <summary>
		/// Adds a screenshot attachment based on the supplied window handle.
		/// </summary>
		public static void AddScreenshot(this Case caseModel, IntPtr handle)
		{
			if (RequestInfo.InHttpContext)
				return;

			Attachment attachment = new Attachment();
			// The image is disposed once its bytes have been copied into the attachment.
			using (Image image = ImageHelper.CaptureWindow(handle))
			{
				attachment.Name = "CurrentWindow.jpg";
				attachment.ContentType = "image/jpeg";
				attachment.Data = ImageHelper.GetBytes(image);
			}

			// Assigning through the indexer replaces an earlier "CurrentWindow.jpg" instead of
			// adding a numbered key as AddXml does.
			caseModel.Attachments[attachment.Name] = attachment;
		}

		/// <summary>
		/// Adds a screenshot attachment of the current window.
		/// </summary>
		public static void AddScreenshot(this Case caseModel)
		{
			caseModel.AddScreenshot(false);
		}

		/// <summary>
		/// Adds a screenshot to the attachment for the current application window or the whole desktop with the EntireDesktop option set to true.
		/// </summary>
		public static void AddScreenshot(this Case caseModel, bool entireDesktop)
		{
			if (RequestInfo.InHttpContext)
				return;

			Attachment attachment = new Attachment();
			using (Image image = (entireDesktop) ? ImageHelper.CaptureDesktop() : ImageHelper.CaptureForegroundWindow())
			{
				// Desktop and window captures use different names, so one of each can coexist; a
				// repeat of the same kind replaces the earlier one.
				attachment.Name = (entireDesktop) ? "Desktop.jpg" : "Screenshot.jpg";
				attachment.ContentType = "image/jpeg";
				attachment.Data = ImageHelper.GetBytes(image);
			}

			caseModel.Attachments[attachment.Name] = attachment;
		}

		/// <summary>
		/// Adds a file attachment to the attachments.
		/// </summary>
		/// <param name="filePath">Full path to the file to attach.</param>
		public static void AddFile(this Case caseModel, string filePath)
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			FileInfo fi = new FileInfo(filePath);
			if (!fi.Exists)
				throw new FileNotFoundException("The file is not found.", filePath);

			Attachment attachment = new Attachment();
			attachment.Name = fi.Name;
			// Only the path is stored; Data is not set, so the file's bytes are not read here.
			attachment.SourcePath = filePath;
			attachment.ContentType = FileHelper.GetContentType(fi.Extension);
			// A file with the same name as an existing attachment replaces it.
			caseModel.Attachments[attachment.Name] = attachment;
		}

		/// <summary>
		/// Adds a file attachment to the attachments.
		/// </summary>
		/// <param name="fileName">Name for the file.</param>
		/// <param name="buffer">Buffer to read data from.</param>
		public static void AddFile(this Case caseModel, string fileName, byte[] buffer)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			if (buffer == null)
				throw new ArgumentNullException("buffer");

			if (buffer.Length == 0)
				throw new ArgumentOutOfRangeException("buffer", "The buffer length must be greater then zero.");

			string extension = Path.GetExtension(fileName);

			caseModel.AddFile(fileName, buffer, FileHelper.GetContentType(extension));
		}

		/// <summary>
		/// Adds a file attachment to the attachments.
		/// </summary>
		/// <param name="fileName">Name for the file.</param>
		/// <param name="buffer">Buffer to read data from.</param>
		/// <param name="contentType">Content type of the file.</param>
		public static void AddFile(this Case caseModel, string fileName, byte[] buffer, string contentType)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			if (buffer == null)
				throw new ArgumentNullException("buffer");

			if (buffer.Length == 0)
				throw new ArgumentOutOfRangeException("buffer", "The buffer length must be greater then zero.");

			Attachment attachment = new Attachment();
			attachment.Name = fileName;
			attachment.Data = buffer;
			attachment.ContentType = contentType;

			caseModel.Attachments[attachment.Name] = attachment;
		}

		/// <summary>
		/// Adds the usage information to the report.
		/// </summary>
		public static void AddUsageStats(this Case caseModel)
		{
			if (RequestInfo.InHttpContext)
				return;

			if (caseModel.Attachments.Contains("Usage.xml"))
				return;

			caseModel.AddXml("Usage.xml",
				UsageInfo.ToXml(),
				"http://schemas.codesmithtools.com/insight/usagedata");
		}

		/// <summary>
		/// Adds the supplied object to the report.
		/// </summary>
		public static void AddObject(this Case caseModel, object target)
		{
			caseModel.AddObject(target, 0, (string[])null);
		}

		/// <summary>
		/// Adds the supplied object to the report.
		/// </summary>
		public static void AddObject(this Case caseModel, object target, int depth)
		{
			caseModel.AddObject(target, depth, (string[])null);
		}

		/// <summary>
		/// Adds the supplied object to the report.
		/// </summary>
		public static void AddObject(this Case caseModel, object target, params string[] exclusions)
		{
			caseModel.AddObject(target, 0, exclusions);
		}

		/// <summary>
		/// Adds the supplied object to the report.
		/// </summary>
		public static void AddObject(this Case caseModel, object target, IEnumerable<string> exclusions)
		{
			caseModel.AddObject(target, 0, exclusions);
		}

		/// <summary>
		/// Adds the supplied object to the report.
		/// </summary>
		public static void AddObject(this Case caseModel, object target, int depth, params string[] exclusions)
		{
			// The exclusions are copied into a list, and null stays null.
			caseModel.AddObject(target, depth, (exclusions != null)
								? new List<string>(exclusions)
								: null);
		}

		/// <summary>
		/// Adds the supplied object to the report.
		/// </summary>
		public static void AddObject(this Case caseModel, object target, int depth, IEnumerable<string> exclusions)
		{
			// The target's type name becomes the attachment name, so target must not be null;
			// dumps of the same type get numbered keys.
			caseModel.AddObject(target.GetType().Name, target, depth, exclusions);
		}

		/// <summary>
		/// Adds the supplied object to the report.
		/// </summary>
		public static void AddObject(this Case caseModel, string name, object target, int depth, IEnumerable<string> exclusions)
		{
			StringEncodedWriter writer = new StringEncodedWriter();
			XmlWriter xmlWriter = XmlWriter.Create(writer);

			ObjectDumper.WriteXml(target, depth, exclusions, xmlWriter);

			caseModel.AddXml(name, writer.ToString(), "http://schemas.codesmithtools.com/insight/objectdata");
		}

		/// <summary>
		/// Calculates the hash code for this report.
		/// </summary>
		public static void CalculateHash(this Case caseModel)
		{
			// Without exception detail there is nothing to hash, and ReportHash is left as it is.
			if (caseModel.ExceptionDetail == null)
				return;

			if (caseModel.CustomFields.Keys.Contains("StatusCode")
				&& caseModel.CustomFields.Keys.Contains("RequestPath"))
			{
				string statusCode = caseModel.CustomFields["StatusCode"];
				string requestPath = caseModel.CustomFields["RequestPath"];

				// A 404 is grouped by request path alone, so every 404 for the same path gets the
				// same hash whatever its stack trace. This runs before the ReportHash check below,
				// so it also replaces an existing hash.
				if (statusCode == "404" && !string.IsNullOrEmpty(requestPath))
				{
					string signature = requestPath.ToSHA1();
					caseModel.ReportHash = signature;
					caseModel.ExceptionDetail.ExceptionHash = signature;
					caseModel.ExceptionDetail.ExceptionSignature = requestPath;
					return;
				}
			}

			// if the report already has a crash report hash, but is a 
			// json stack trace we need to continue to calc the exception signature
			if (!string.IsNullOrEmpty(caseModel.ReportHash) && !caseModel.ExceptionDetail.HasJsonStackTrace())
				return;

			var exceptionSignature = caseModel.ExceptionDetail.GetSignature();
			// An empty signature hash leaves any existing ReportHash untouched.
			if (string.IsNullOrEmpty(exceptionSignature.SignatureHash))
				return;

			// The report and its exception detail carry the same hash so both group identically.
			caseModel.ReportHash = exceptionSignature.SignatureHash;
			caseModel.ExceptionDetail.ExceptionHash = exceptionSignature.SignatureHash;
			caseModel.ExceptionDetail.ExceptionSignature = exceptionSignature.Signature;
		}

		/// <summary>
		/// Calculates the hash by default.
		/// </summary>
		public static Case Create(Exception ex)
		{
			return Create(ex, true);
		}

		/// <summary>
		/// Creates an case from the supplied exception.
		/// </summary>
		/// <returns>The constructed case object.</returns>
		public static Case Create(Exception ex, bool calculateHash)
		{
			Case caseModel = new Case();
			caseModel.CaseType = CaseType.CrashReport;

			// The title uses the base exception's message, or its inner exception's message when
			// the base type is listed in WrappedExceptionTypes.
			Exception wrappedEx = ex.GetBaseException();
			bool isWrappedException = false;

			if (wrappedEx.InnerException != null)
			{
				string exceptionType = wrappedEx.GetType().FullName;
				isWrappedException = InsightManager.Current.Configuration.WrappedExceptionTypes.Contains(exceptionType);
			}

			caseModel.Title = (isWrappedException) ? wrappedEx.InnerException.Message : wrappedEx.Message;
			// Details are built from the original exception, not the base one, so the whole inner
			// chain is kept.
			caseModel.ExceptionDetail = ex.GetDetails();

			if (calculateHash)
				caseModel.CalculateHash();

			return caseModel;
		}

		#endregion
	}
}
