// Stand-in for the Insight report server, which can't be had here: a small HTTP server on the
// loopback address that the client's ServerUrl names. It answers the client configuration (its
// settings, with a version), takes cases and the chunked uploads of their attachments, searches
// the cases it holds and counts votes, all in memory.
using System;
using System.Collections.Generic;
using System.Configuration;
using System.IO;
using System.Linq;
using System.Net;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using Newtonsoft.Json.Linq;

namespace InsightServer
{
	public class InsightServer : IDisposable
	{
		private readonly HttpListener _listener = new HttpListener();
		private readonly object _lock = new object();

		/// <param name="url">The prefix to listen on, such as http://127.0.0.1:8642/.</param>
		public InsightServer(string url)
		{
			_listener.Prefixes.Add(url.EndsWith("/") ? url : url + "/");
			Cases = new List<JObject>();
			Attachments = new Dictionary<string, MemoryStream>();
			Votes = new List<JObject>();
			Settings = new Dictionary<string, string>();
			ConfigurationVersion = 1;
		}

		/// <summary>The cases received, each with the "id" the server gave it and its "votes".</summary>
		public List<JObject> Cases { get; private set; }
		/// <summary>Attachment contents by "caseIdentifier/name".</summary>
		public Dictionary<string, MemoryStream> Attachments { get; private set; }
		public List<JObject> Votes { get; private set; }
		/// <summary>The configuration handed to the clients, and its version.</summary>
		public Dictionary<string, string> Settings { get; private set; }
		public int ConfigurationVersion { get; set; }

		public void Start()
		{
			_listener.Start();
			new Thread(Listen) { IsBackground = true }.Start();
		}

		public void Dispose()
		{
			_listener.Close();
		}

		private void Listen()
		{
			while (_listener.IsListening)
			{
				HttpListenerContext context;
				try
				{
					context = _listener.GetContext();
				}
				catch (Exception)
				{
					return;
				}

				ThreadPool.QueueUserWorkItem(state => Handle(context));
			}
		}

		private void Handle(HttpListenerContext context)
		{
			try
			{
				string path = context.Request.Url.AbsolutePath.TrimEnd('/');
				string method = context.Request.HttpMethod;
				JObject response;
				lock (_lock)
				{
					Match upload = Regex.Match(path, @"/api/case/(\w+)/attachment/(\w+)$");
					if (method == "PUT" && upload.Success)
						response = ReceiveChunk(context, upload.Groups[1].Value);
					else if (method != "POST")
						response = null;
					else if (path.EndsWith("/api/configuration"))
						response = GetConfiguration(ReadBody(context));
					else if (path.EndsWith("/api/case"))
						response = ReceiveCase(ReadBody(context), context.Request.Url);
					else if (path.EndsWith("/api/search"))
						response = Search(ReadBody(context));
					else if (path.EndsWith("/api/vote"))
						response = Vote(ReadBody(context));
					else
						response = null;
				}

				if (response == null)
					context.Response.StatusCode = 404;
				else
					Write(context.Response, response);
			}
			catch (Exception ex)
			{
				Console.Error.WriteLine(ex);
				context.Response.StatusCode = 500;
			}

			context.Response.Close();
		}

		private static JObject ReadBody(HttpListenerContext context)
		{
			using (var reader = new StreamReader(context.Request.InputStream, Encoding.UTF8))
				return JObject.Parse(reader.ReadToEnd());
		}

		private static void Write(HttpListenerResponse response, JObject body)
		{
			byte[] data = Encoding.UTF8.GetBytes(body.ToString());
			response.ContentType = "application/json";
			response.ContentLength64 = data.Length;
			response.OutputStream.Write(data, 0, data.Length);
		}

		private static JObject Status(string status, string message = null)
		{
			return new JObject { ["Status"] = status, ["ExceptionMessage"] = message };
		}

		/// <summary>A client that has the current version gets IsNew false and no settings.</summary>
		private JObject GetConfiguration(JObject request)
		{
			bool isNew = (int?)request["ExistingVersion"] != ConfigurationVersion;
			JObject response = Status("Successful");
			response["CurrentVersion"] = ConfigurationVersion;
			response["IsNew"] = isNew;
			response["Configuration"] = isNew ? JObject.FromObject(Settings) : null;
			response["Rules"] = new JArray();
			return response;
		}

		private JObject ReceiveCase(JObject report, Uri url)
		{
			int id = Cases.Count + 1;
			report["id"] = id;
			report["votes"] = 0;
			Cases.Add(report);
			Console.WriteLine("Case {0}: {1} '{2}'", id, report["caseType"], report["title"]);

			JObject response = Status("Successful");
			response["MessageIdentifier"] = report["messageIdentifier"];
			response["TrackUri"] = new Uri(url, "/cases/" + id).ToString();
			return response;
		}

		/// <summary>
		/// Takes the bytes of Content-Range "bytes first-last/length" at their place (a range
		/// without bytes, "bytes */length", only asks); answers with Range "first-last" of what it
		/// holds.
		/// </summary>
		private JObject ReceiveChunk(HttpListenerContext context, string caseIdentifier)
		{
			string key = caseIdentifier + "/" + context.Request.QueryString["name"];
			MemoryStream content;
			if (!Attachments.TryGetValue(key, out content))
				Attachments[key] = content = new MemoryStream();

			Match range = Regex.Match(context.Request.Headers["Content-Range"] ?? string.Empty, @"bytes\s*(?:(\d+)-(\d+)|\*)/(\d+|\*)");
			if (!range.Success)
				return Status("Rejected", "A Content-Range header is needed.");

			if (range.Groups[1].Success)
			{
				long first = long.Parse(range.Groups[1].Value);
				if (first > content.Length)
					return Status("Rejected", "The range starts past the received bytes.");

				content.Position = first;
				context.Request.InputStream.CopyTo(content);
			}

			if (content.Length > 0)
				context.Response.Headers["Range"] = "bytes=0-" + (content.Length - 1);
			return Status("Successful");
		}

		/// <summary>The cases of the asked type whose title or description holds every word.</summary>
		private JObject Search(JObject request)
		{
			string[] words = ((string)request["Query"] ?? string.Empty).Split(new[] { ' ' }, StringSplitOptions.RemoveEmptyEntries);
			var results = Cases.Where(c => (string)c["caseType"] == (string)request["CaseType"]
				&& words.All(w => ((string)c["title"] + " " + (string)c["description"]).IndexOf(w, StringComparison.OrdinalIgnoreCase) >= 0));

			JObject response = Status("Successful");
			response["Results"] = new JArray(results.Select(c => new JObject
			{
				["id"] = c["id"], ["caseType"] = c["caseType"], ["title"] = c["title"], ["description"] = c["description"], ["votes"] = c["votes"]
			}));
			return response;
		}

		private JObject Vote(JObject vote)
		{
			JObject report = Cases.FirstOrDefault(c => (int)c["id"] == (int?)vote["caseId"]);
			if (report == null)
				return Status("Error", "There is no case " + vote["caseId"] + ".");

			report["votes"] = (int)report["votes"] + 1;
			Votes.Add(vote);
			return Status("Successful");
		}

		/// <summary>
		/// Serves at the ServerUrl of InsightServer.exe.config (or the first argument); the other
		/// appSettings are the configuration handed to the clients.
		/// </summary>
		public static void Main(string[] args)
		{
			string url = args.Length > 0 ? args[0] : ConfigurationManager.AppSettings["ServerUrl"];
			using (var server = new InsightServer(url))
			{
				foreach (string key in ConfigurationManager.AppSettings.AllKeys.Where(k => k != "ServerUrl"))
					server.Settings[key] = ConfigurationManager.AppSettings[key];

				server.Start();
				Console.WriteLine("Insight server stand-in at {0}; press Enter to stop.", url);
				Console.ReadLine();
			}
		}
	}
}
