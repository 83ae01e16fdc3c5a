using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Runtime.Serialization;
using CodeSmith.Insight.Client.Configuration;
using CodeSmith.Insight.Client.Diagnostics;
using CodeSmith.Insight.Client.Queue;
using CodeSmith.Insight.Model;
using CodeSmith.Insight.Net;
using CodeSmith.Insight.Serialization;
using ClientConfiguration = CodeSmith.Insight.Client.Configuration.Configuration;

namespace CodeSmith.Insight.Client
{
	/// <summary>
	/// The client's centre: its configuration, the offline queue, and the exchanges with the
	/// report server at Configuration.ServerUrl (JSON over HTTP: "api/configuration", "api/case"
	/// with one chunked upload per attachment, "api/search", "api/vote").
	/// </summary>
	public class InsightManager
	{
		private const string JsonContentType = "application/json";
		private const int ChunkSize = 64 * 1024;

		private static readonly Lazy<InsightManager> _current = new Lazy<InsightManager>(() => new InsightManager());
		private readonly object _queueLock = new object();
		private readonly ErrorHandlerBase _errorHandler = new SubmitErrorHandler();
		private bool _started;

		private InsightManager()
		{
			Configuration = ClientConfiguration.Create();
			LocalStorage = LocalStorage.Load(Configuration.StoreId);
			Queue = new QueueManager(string.IsNullOrEmpty(Configuration.QueuePath));
			Tags = new List<string>();
		}

		public static InsightManager Current
		{
			get { return _current.Value; }
		}

		public ClientConfiguration Configuration { get; private set; }
		public LocalStorage LocalStorage { get; private set; }
		public QueueManager Queue { get; private set; }
		/// <summary>
		/// Tags added to every case.
		/// </summary>
		public ICollection<string> Tags { get; private set; }

		public event EventHandler<UnhandledExceptionReportingEventArgs> UnhandledExceptionReporting;

		public void OnUnhandledExceptionReporting(UnhandledExceptionReportingEventArgs e)
		{
			EventHandler<UnhandledExceptionReportingEventArgs> handler = UnhandledExceptionReporting;
			if (handler != null)
				handler(this, e);
		}

		/// <summary>
		/// Fetches the server's configuration, sends what is queued and reports the unhandled
		/// exceptions of the application domain from now on; the start is counted once.
		/// </summary>
		public void Startup()
		{
			UpdateConfiguration();
			ProcessQueue();

			if (Configuration.RecentHistoryLogLimit > 0 && !Trace.Listeners.OfType<InsightTraceListener>().Any())
				Trace.Listeners.Add(new InsightTraceListener());

			AppDomain.CurrentDomain.UnhandledException -= OnAppDomainUnhandledException;
			AppDomain.CurrentDomain.UnhandledException += OnAppDomainUnhandledException;

			if (_started)
				return;

			_started = true;
			LocalStorage.StartCount++;
			LocalStorage.Save();
		}

		public void Shutdown()
		{
			AppDomain.CurrentDomain.UnhandledException -= OnAppDomainUnhandledException;
		}

		private void OnAppDomainUnhandledException(object sender, UnhandledExceptionEventArgs e)
		{
			ProcessUnhandledException(e.ExceptionObject as Exception);
		}

		/// <summary>
		/// Builds the crash case, lets the UnhandledExceptionReporting handlers see it (a dialog
		/// there may cancel it) and sends it.
		/// </summary>
		public void ProcessUnhandledException(Exception ex)
		{
			_errorHandler.HandleError(ex);
		}

		private class SubmitErrorHandler : ErrorHandlerBase
		{
			public override bool ShowDialog(Case report)
			{
				Current.SubmitCase(report);
				return true;
			}
		}

		public Case CreateCase()
		{
			return new Case { EmailAddress = LocalStorage.EmailAddress };
		}

		public Case CreateCase(Exception ex, bool calculateHash)
		{
			Case report = CaseExtensions.Create(ex, calculateHash);
			report.EmailAddress = LocalStorage.EmailAddress;
			report.AddDefaultInformation();
			return report;
		}

		/// <summary>
		/// Queues the case with its attachments, then sends the queue; a case that can't be
		/// sent now stays queued.
		/// </summary>
		public void SubmitCase(Case report)
		{
			report.AddDefaultInformation();

			if (!string.IsNullOrEmpty(report.EmailAddress))
				LocalStorage.EmailAddress = report.EmailAddress;
			LocalStorage.SubmitCount++;
			LocalStorage.Save();

			lock (_queueLock)
				Queue.Save(new Manifest(report));

			ProcessQueue();
		}

		/// <summary>
		/// Sends each queued case, and then its attachments, that has not used up its
		/// RetryCount; a complete one leaves the queue, a failure is recorded on its manifest.
		/// </summary>
		public void ProcessQueue()
		{
			lock (_queueLock)
			{
				foreach (Manifest manifest in Queue.GetManifests())
				{
					if (manifest.Attempts >= Configuration.RetryCount)
						continue;

					try
					{
						Send(manifest);
						Queue.Delete(manifest);
					}
					catch (Exception ex)
					{
						Logger.Error(this, ex, "Unable to send the case '{0}'.", manifest.Identifier);
						manifest.LogError(ex);
						manifest.Attempts++;
						manifest.LastAttempt = DateTime.Now;
						Queue.Save(manifest);
					}
				}
			}
		}

		private void Send(Manifest manifest)
		{
			manifest.LastAttempt = DateTime.Now;
			if (!manifest.IsSent)
			{
				Case report = manifest.Case ?? Queue.GetMessage<Case>(manifest.FileName);
				CheckResponse(Post<ReportResponse>("api/case", report));
				manifest.IsSent = true;
			}

			foreach (ManifestAttachment attachment in manifest.Attachments.Where(a => !a.IsSent))
			{
				Upload(manifest, attachment);
				attachment.IsSent = true;
			}
		}

		/// <summary>
		/// Sends the attachment in chunks, each with its Content-Range; the server's Range
		/// answer to a first empty request tells what it already has, so a broken upload
		/// resumes there.
		/// </summary>
		private void Upload(Manifest manifest, ManifestAttachment attachment)
		{
			string url = string.Format("api/case/{0}/attachment/{1}?name={2}&contentType={3}",
				manifest.Identifier.ToString("N"), attachment.Identifier.ToString("N"),
				Uri.EscapeDataString(attachment.Name ?? string.Empty), Uri.EscapeDataString(attachment.ContentType ?? string.Empty));

			using (IQueueStream queueStream = Queue.OpenRead(attachment.FileName))
			{
				Stream data = queueStream.ReadStream;
				long total = data.Length;
				RangeHeader received = PutChunk(url, new ContentRangeHeader { Length = total }, null, 0);
				long offset = received != null && received.End != null ? received.End.Value + 1 : 0;

				var buffer = new byte[ChunkSize];
				data.Position = offset;
				while (offset < total)
				{
					int count = data.Read(buffer, 0, (int)Math.Min(buffer.Length, total - offset));
					PutChunk(url, new ContentRangeHeader { Start = offset, End = offset + count - 1, Length = total }, buffer, count);
					offset += count;
				}
			}
		}

		private RangeHeader PutChunk(string url, ContentRangeHeader range, byte[] buffer, int count)
		{
			HttpWebRequest request = CreateRequest(url, "PUT");
			request.Headers["Content-Range"] = range;
			request.ContentType = "application/octet-stream";
			request.ContentLength = count;
			if (count > 0)
				using (Stream stream = request.GetRequestStream())
					stream.Write(buffer, 0, count);

			using (WebResponse response = request.GetResponse())
			{
				string header = response.Headers["Range"];
				return string.IsNullOrEmpty(header) ? null : new RangeHeader(header);
			}
		}

		/// <summary>
		/// Asks the server for its configuration once the cached one is older than
		/// ConfigurationCacheDuration; a new one is applied and saved.
		/// </summary>
		public void UpdateConfiguration()
		{
			if (LocalStorage.ConfigurationDate + Configuration.ConfigurationCacheDuration > DateTime.Now)
				return;

			try
			{
				var request = new ConfigurationRequest { ProjectId = Configuration.ProjectId, ExistingVersion = LocalStorage.ConfigurationVersion };
				ConfigurationResponse response = Post<ConfigurationResponse>("api/configuration", request);
				CheckResponse(response);
				Configuration.ApplyResponse(response);

				LocalStorage.ConfigurationVersion = response.CurrentVersion;
				LocalStorage.ConfigurationDate = DateTime.Now;
				LocalStorage.Save();
			}
			catch (Exception ex)
			{
				Logger.Error(this, ex, "Unable to update the configuration: {0}", ex.Message);
			}
		}

		/// <summary>
		/// The cases of this project that match the text; a failure is logged and gives none.
		/// </summary>
		public IList<SearchData> Search(string text, CaseType caseType)
		{
			try
			{
				var request = new SearchRequest { ProjectId = Configuration.ProjectId, Query = text, CaseType = caseType };
				SearchResponse response = Post<SearchResponse>("api/search", request);
				CheckResponse(response);
				return response.Results.Cast<SearchData>().ToList();
			}
			catch (Exception ex)
			{
				Logger.Error(this, ex, "Unable to search: {0}", ex.Message);
				return new List<SearchData>();
			}
		}

		/// <summary>
		/// Null when the server can't be reached.
		/// </summary>
		public VoteResponse SubmitVote(Vote vote)
		{
			try
			{
				if (!string.IsNullOrEmpty(vote.EmailAddress))
				{
					LocalStorage.EmailAddress = vote.EmailAddress;
					LocalStorage.Save();
				}

				return Post<VoteResponse>("api/vote", vote);
			}
			catch (Exception ex)
			{
				Logger.Error(this, ex, "Unable to send the vote: {0}", ex.Message);
				return null;
			}
		}

		private static void CheckResponse(ResponseBase response)
		{
			if (response.Status != ResponseStatusType.Successful && response.Status != ResponseStatusType.Queued)
				throw new InvalidOperationException(string.Format("The server answered {0}: {1}", response.Status, response.ExceptionMessage));
		}

		private HttpWebRequest CreateRequest(string path, string method)
		{
			var request = (HttpWebRequest)WebRequest.Create(Configuration.ServerUrl.TrimEnd('/') + "/" + path);
			request.Method = method;
			request.Timeout = 30000;
			request.Headers["X-Insight-ApiKey"] = Configuration.ApiKey ?? string.Empty;
			return request;
		}

		private T Post<T>(string path, object body) where T : class
		{
			HttpWebRequest request = CreateRequest(path, "POST");
			request.ContentType = JsonContentType;
			using (var writer = new StreamWriter(request.GetRequestStream()))
				ModelSerialization.Current.Serialize(writer, body, JsonContentType, ModelFormatting.None);

			using (WebResponse response = request.GetResponse())
			using (var reader = new StreamReader(response.GetResponseStream()))
				return (T)ModelSerialization.Current.Deserialize(reader, typeof(T), JsonContentType);
		}
	}

	/// <summary>
	/// What the client keeps about this installation, as JSON in its working storage.
	/// </summary>
	[DataContract(Name = "localStorage", Namespace = ManifestBase.XmlNamespace)]
	public class LocalStorage : ModelBase
	{
		private const string FileName = "LocalStorage.json";
		private string _storeId;

		[DataMember] public Guid InstallIdentifier { get; set; }
		[DataMember] public DateTime InstallDate { get; set; }
		[DataMember] public int StartCount { get; set; }
		[DataMember] public int SubmitCount { get; set; }
		[DataMember] public string EmailAddress { get; set; }
		[DataMember] public int ConfigurationVersion { get; set; }
		[DataMember] public DateTime ConfigurationDate { get; set; }

		internal static LocalStorage Load(string storeId)
		{
			LocalStorage storage = null;
			try
			{
				using (var directory = new WorkingStorageDirectory(storeId))
				using (var reader = new StreamReader(directory.ReadOnlyStream(FileName)))
					storage = ReadJson<LocalStorage>(reader);
			}
			catch (Exception ex)
			{
				Logger.Error(typeof(LocalStorage), ex, "Unable to read the local storage: {0}", ex.Message);
			}

			storage = storage ?? new LocalStorage { InstallIdentifier = Guid.NewGuid(), InstallDate = DateTime.Now };
			storage._storeId = storeId;
			return storage;
		}

		public void Save()
		{
			try
			{
				using (var directory = new WorkingStorageDirectory(_storeId))
				using (Stream stream = directory.ReadWriteStream(FileName))
				{
					stream.SetLength(0);
					using (var writer = new StreamWriter(stream))
						WriteJson(writer);
				}
			}
			catch (IOException ex)
			{
				Logger.Error(this, ex, "Unable to save the local storage: {0}", ex.Message);
			}
		}
	}
}
