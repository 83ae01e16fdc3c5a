/*
 * Extension methods that fill a Case with diagnostic data and compute its grouping hash. Create
 * builds an internal case from an exception and by default calls CalculateHash;
 * AddDefaultInformation then adds request, usage, machine, module, screenshot and trace data as
 * configuration allows, plus tags and custom fields. XML data goes through AddXml, which never
 * overwrites an existing attachment key, while AddFile and AddScreenshot store under a fixed or
 * file name and replace any earlier entry of that name.
 */
using System;
using System.Collections;
using System.Collections.Generic;
using System.Diagnostics;
using System.Drawing;
using System.Drawing.Imaging;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text;
using System.Xml;
using CodeSmith.Core.Extensions;
using CodeSmith.Core.Helpers;
using CodeSmith.Core.IO;
using CodeSmith.Core.Reflection;
using CodeSmith.Insight.Client;
using CodeSmith.Insight.Client.Configuration;
using CodeSmith.Insight.Client.Diagnostics;
using CodeSmith.Insight.Client.ExtendedInfo;
using CodeSmith.Insight.Signature;

namespace CodeSmith.Insight.Model
{
	public static class CaseExtensions
	{
		/// <summary>
		/// Each optional section runs in its own try block, so a failure in one is logged and the
		/// remaining sections still run; the tag and custom field steps after them are not guarded.
		/// </summary>
		public static void AddDefaultInformation(this Case caseModel)
		{
			CodeSmith.Insight.Client.Configuration.Configuration config = InsightManager.Current.Configuration;

			try
			{
				if (config.EnableAddRequestInfo)
					caseModel.AddRequestInfo();
			}
			catch (Exception ex)
			{
				Insight.Logger.Error(typeof(CaseExtensions), ex, "Error adding request information.");
			}

			try
			{
				if (config.EnableAddUsageStats)
					caseModel.AddUsageStats();
			}
			catch (Exception ex)
			{
				Insight.Logger.Error(typeof(CaseExtensions), ex, "Error adding usage stats.");
			}

			try
			{
				if (config.EnableAddMachineInfo)
					caseModel.AddMachineInfo();
			}
			catch (Exception ex)
			{
				Insight.Logger.Error(typeof(CaseExtensions), ex, "Error adding machine information.");
			}

			try
			{
				if (config.EnableAddLoadedModules)
					caseModel.AddLoadedModules();
			}
			catch (Exception ex)
			{
				Insight.Logger.Error(typeof(CaseExtensions), ex, "Error adding loaded modules.");
			}


			try
			{
				// Screenshots are taken only for Internal cases, the type Create assigns.
				if (config.EnableAddScreenShot && caseModel.CaseType == CaseType.Internal)
					caseModel.AddScreenshot();
			}
			catch (Exception ex)
			{
				Insight.Logger.Error(typeof(CaseExtensions), ex, "Error adding screen shot.");
			}

			
			try
			{
				// A limit of zero or less turns trace history off.
				if (config.RecentHistoryLogLimit > 0)
					caseModel.AddTraceInfo();
			}
			catch (Exception ex)
			{
				Insight.Logger.Error(typeof(CaseExtensions), ex, "Error adding trace information.");
			}


			//add global tags
			foreach (string tag in InsightManager.Current.Tags)
				caseModel.Tags.Add(tag);

			//custom fields
			Assembly info = AssemblyHelper.GetRootAssembly();
			if (info != null) caseModel.CustomFields["Version"] = info.GetName().Version.ToString();

			MachineInfo machineInfo = MachineInfo.Create();
			// Platform combines the OS version and architecture in the form "{version},
			// ({architecture})".
			caseModel.CustomFields["Platform"] = String.Format("{0}, ({1})", machineInfo.OperatingSystemVersion, machineInfo.Architecture);


			//get config defined custom fields
			var settings = ConfigurationReader.GetApplicationConfiguration();
			// Without application configuration the config-defined fields and tags are skipped;
			// everything above has already been added.
			if (settings == null) return;

			// Config fields are written last, so an entry named Version or Platform replaces the
			// computed value; entries with an empty name are ignored.
			foreach (NameValueConfigurationElement pair in settings.CustomFields)
			{
				if (!String.IsNullOrEmpty(pair.Name))
					caseModel.CustomFields[pair.Name] = pair.Value;
			}

			foreach (string tag in settings.Tags)
			{
				if (!String.IsNullOrEmpty(tag))
					caseModel.Tags.Add(tag);
			}
		}

		public static void AddLoadedModules(this Case caseModel)
		{
			caseModel.AddLoadedModules(true);
		}

		public static void AddLoadedModules(this Case caseModel, bool ignoreSystemAssemblies)
		{
			// Returns early when LoadedModules.xml is present, so the module list is added once
			// per case; the other Add*Info methods guard the same way with their own names.
			if (caseModel.Attachments.Contains("LoadedModules.xml"))
				return;

			var moduleInfo = ModuleInfo.Create(ignoreSystemAssemblies);
			caseModel.AddXml("LoadedModules.xml", moduleInfo.ToXml(), "http://schemas.vendor.example/insight/moduledata");
		}

		public static void AddXml(this Case caseModel, string fileName)
		{
			// Reads the whole file and attaches it under its bare file name, leaving the namespace
			// to be taken from the XML itself.
			string xml = File.ReadAllText(fileName);
			caseModel.AddXml(Path.GetFileName(fileName), xml, string.Empty);
		}

		public static void AddXml(this Case caseModel, string name, string xml)
		{
			caseModel.AddXml(name, xml, string.Empty);
		}

		public static void AddXml(this Case caseModel, string name, string xml, string @namespace)
		{
			// When no namespace is given, the first namespace found in the XML text is recorded on
			// the attachment.
			if (string.IsNullOrEmpty(@namespace))
				@namespace = XmlHelper.GetFirstNamespace(xml);

			var attachment = new Attachment
			{
				Name = name,
				ContentType = "text/xml",
				Namespace = @namespace,
				Data = Encoding.UTF8.GetBytes(xml)
			};

			// Finds a free key by appending a counter: with Data.xml and Data.xml2 present, i goes
			// to 2 then 3 and the attachment is stored under Data.xml3, while its own Name stays
			// Data.xml.
			int i = 1;
			string key = attachment.Name;
			while (caseModel.Attachments.Contains(key))
			{
				i++;
				key = attachment.Name + i;
			}

			caseModel.Attachments[key] = attachment;
		}

		public static void AddMachineInfo(this Case caseModel)
		{
			if (caseModel.Attachments.Contains("MachineInfo.xml"))
				return;

			MachineInfo machineInfo = MachineInfo.Create();
			caseModel.AddXml("MachineInfo.xml", machineInfo.ToXml(), "http://schemas.vendor.example/insight/machinedata");
		}

		public static void AddTraceInfo(this Case caseModel)
		{
			if (caseModel.Attachments.Contains("TraceInfo.xml"))
				return;

			// Only the first InsightTraceListener registered with Trace is read; without one no
			// trace data is attached.
			var listener = Trace.Listeners.OfType<InsightTraceListener>().FirstOrDefault();
			if (listener == null)
				return;

			caseModel.AddXml("TraceInfo.xml", listener.ToXml(), "http://schemas.vendor.example/insight/tracedata");
		}

		public static void AddRequestInfo(this Case caseModel)
		{
			// Request data exists only inside an HTTP context; outside one this does nothing.
			if (!RequestInfo.InHttpContext)
				return;

			if (caseModel.Attachments.Contains("RequestInfo.xml"))
				return;

			RequestInfo requestInfo = RequestInfo.Create();
			caseModel.AddXml("RequestInfo.xml", requestInfo.ToXml(), "http://schemas.vendor.example/insight/requestdata");
		}

		public static void AddScreenshot(this Case caseModel, IntPtr handle)
		{
			// Skipped in an HTTP context; this overload captures the window behind handle and
			// always stores it as CurrentWindow.jpg, replacing any earlier one.
			if (RequestInfo.InHttpContext)
				return;

			var att = new Attachment();

			using (Image img = ImageHelper.CaptureWindow(handle))
			{
				att.Name = "CurrentWindow.jpg";
				att.ContentType = "image/jpeg";
				att.Data = ImageHelper.GetBytes(img);
			}

			caseModel.Attachments[att.Name] = att;
		}

		public static void AddScreenshot(this Case caseModel)
		{
			caseModel.AddScreenshot(false);
		}

		public static void AddScreenshot(this Case caseModel, bool entireDesktop)
		{
			if (RequestInfo.InHttpContext)
				return;

			var att = new Attachment();

			// The image is disposed once its bytes are taken; the name is Desktop.jpg or
			// Screenshot.jpg by mode and replaces an earlier attachment of that name.
			using (Image img = entireDesktop ? ImageHelper.CaptureDesktop() : ImageHelper.CaptureForegroundWindow())
			{
				att.Name = entireDesktop ? "Desktop.jpg" : "Screenshot.jpg";
				att.ContentType = "image/jpeg";
				att.Data = ImageHelper.GetBytes(img);
			}

			caseModel.Attachments[att.Name] = att;
		}

		public static void AddFile(this Case caseModel, string filePath)
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");

			var fi = new FileInfo(filePath);

			if (!fi.Exists)
				throw new FileNotFoundException("The file is not found.", filePath);

			// Only the path and the content type derived from the extension are recorded; unlike
			// the buffer overloads, no bytes are read and Data is not assigned here.
			var attachment = new Attachment();

			attachment.Name = fi.Name;
			attachment.SourcePath = filePath;
			attachment.ContentType = FileHelper.GetContentType(fi.Extension);

			caseModel.Attachments[attachment.Name] = attachment;
		}

		public static void AddFile(this Case caseModel, string fileName, byte[] buffer)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			if (buffer == null)
				throw new ArgumentNullException("buffer");

			// Empty buffers are rejected here and again in the three-argument overload.
			if (buffer.Length == 0)
				throw new ArgumentOutOfRangeException("buffer", "The buffer length must be greater then zero.");

			string ext = Path.GetExtension(fileName);

			caseModel.AddFile(fileName, buffer, FileHelper.GetContentType(ext));
		}

		public static void AddFile(this Case caseModel, string fileName, byte[] buffer, string contentType)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");

			if (buffer == null)
				throw new ArgumentNullException("buffer");

			if (buffer.Length == 0)
				throw new ArgumentOutOfRangeException("buffer", "The buffer length must be greater then zero.");

			var attachment = new Attachment();

			attachment.Name = fileName;
			attachment.Data = buffer;
			attachment.ContentType = contentType;

			caseModel.Attachments[attachment.Name] = attachment;
		}

		public static void AddUsageStats(this Case caseModel)
		{
			// Usage stats are skipped in an HTTP context and added at most once, as Usage.xml.
			if (RequestInfo.InHttpContext)
				return;
			
			if (caseModel.Attachments.Contains("Usage.xml"))
				return;

			caseModel.AddXml("Usage.xml", UsageInfo.ToXml(), "http://schemas.vendor.example/insight/usagedata");
		}

		public static void AddObject(this Case caseModel, object target)
		{
			// Depth 0 and no exclusions are the defaults passed down to ObjectDumper.
			caseModel.AddObject(target, 0, null as string[]);
		}

		public static void AddObject(this Case caseModel, object target, int depth)
		{
			caseModel.AddObject(target, depth, null as string[]);
		}

		public static void AddObject(this Case caseModel, object target, params string[] exclusions)
		{
			caseModel.AddObject(target, 0, exclusions);
		}

		public static void AddObject(this Case caseModel, object target, IEnumerable<string> exclusions)
		{
			caseModel.AddObject(target, 0, exclusions);
		}

		public static void AddObject(this Case caseModel, object target, int depth, params string[] exclusions)
		{
			// A null exclusions array is passed on as null rather than as an empty list.
			caseModel.AddObject(target, depth, exclusions != null ? new List<string>(exclusions) : null);
		}

		public static void AddObject(this Case caseModel, object target, int depth, IEnumerable<string> exclusions)
		{
			// Names the attachment after the target's simple type name, so target must not be
			// null; repeated dumps of one type get numbered keys through AddXml.
			caseModel.AddObject(target.GetType().Name, target, depth, exclusions);
		}

		public static void AddObject(this Case caseModel, string name, object target, int depth, IEnumerable<string> exclusions)
		{
			var stringWriter = new StringEncodedWriter();
			XmlWriter writer = XmlWriter.Create(stringWriter);

			ObjectDumper.WriteXml(target, depth, exclusions, writer);

			caseModel.AddXml(name, stringWriter.ToString(), "http://schemas.vendor.example/insight/objectdata");
		}

		/// <summary>
		/// Calculate the report hash of the case on the client.
		/// </summary>
		public static void CalculateHash(this Case caseModel)
		{
			// Cases without exception detail get no hash.
			if (caseModel.ExceptionDetail == null)
				return;

			// figure out if we have a 404
			if (caseModel.CustomFields.Keys.Contains("StatusCode") && caseModel.CustomFields.Keys.Contains("RequestPath"))
			{
				string statusCode = caseModel.CustomFields["StatusCode"];
				string requestPath = caseModel.CustomFields["RequestPath"];

				if (statusCode == "404" && !string.IsNullOrEmpty(requestPath))
				{
					string hash = requestPath.ToSHA1();

					caseModel.ReportHash = hash;
					caseModel.ExceptionDetail.ExceptionHash = hash;
					caseModel.ExceptionDetail.ExceptionSignature = requestPath;
					return;
				}
			}

			// A ReportHash already set is kept unless the detail has a JSON stack trace, in which
			// case it is recomputed; an empty one is filled from the signature.
			if (!string.IsNullOrEmpty(caseModel.ReportHash) && !caseModel.ExceptionDetail.HasJsonStackTrace())
				return;

			ExceptionSignature signature = caseModel.ExceptionDetail.GetSignature();

			// An empty signature hash leaves the existing hash fields unchanged.
			if (string.IsNullOrEmpty(signature.SignatureHash))
				return;

			caseModel.ReportHash = signature.SignatureHash;
			caseModel.ExceptionDetail.ExceptionHash = signature.SignatureHash;
			caseModel.ExceptionDetail.ExceptionSignature = signature.Signature;
		}

		/// <summary>
		/// Create a new case model from the given exception.
		/// </summary>
		public static Case Create(Exception ex)
		{
			return Create(ex, true);
		}

		/// <summary>
		/// Create a new case model from the given exception.
		/// </summary>
		public static Case Create(Exception ex, bool calculateHash)
		{
			var caseModel = new Case { CaseType = CaseType.Internal };

			// The title comes from the base exception, but the detail is built from the exception
			// passed in.
			Exception exception = ex.GetBaseException();

			bool isWrapped = false;
			// If the base exception still has an inner exception and its full type name is listed
			// in WrappedExceptionTypes, the inner exception's message becomes the title instead.
			if (exception.InnerException != null)
			{
				var type = exception.GetType().FullName;
				isWrapped = InsightManager.Current.Configuration.WrappedExceptionTypes.Contains(type);
			}

			caseModel.Title = isWrapped ? exception.InnerException.Message : exception.Message;
			caseModel.ExceptionDetail = ex.GetDetails();

			if (calculateHash)
				caseModel.CalculateHash();

			return caseModel;
		}
	}
}
