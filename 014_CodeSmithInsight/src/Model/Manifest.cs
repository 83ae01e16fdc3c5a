/*
 * Tracks one queued item and its delivery state: an identifier, a type, a file name, retry
 * bookkeeping (attempt count, last attempt time, last error, log messages) and a sent flag. Only
 * members marked with both DataMember and JsonProperty are serialized. Manifest adds a list of
 * ManifestAttachment entries and can be built from a Case. It counts as complete only when it and
 * each of its attachments are marked sent.
 */
using System;
using System.Collections.Generic;
using System.Data.Linq.Mapping;
using System.Linq;
using System.Runtime.Serialization;
using CodeSmith.Core.Data;
using CodeSmith.Core.Extensions;
using CodeSmith.Insight.Client.Queue;
using Newtonsoft.Json;
using Newtonsoft.Json.Converters;

namespace CodeSmith.Insight.Model
{
	[KnownType(typeof(Manifest))]
	[KnownType(typeof(ManifestAttachment))]
	[DataContract(Name = "manifestBase", Namespace = XmlNamespace)]
	[JsonObject(MemberSerialization.OptIn)]
	public class ManifestBase : ModelBase
	{
		public const string XmlNamespace = "http://schemas.codesmithinsight.com/manifest/v1";

		public ManifestBase()
		{
			// Starting with an empty list lets LogError call Add with no null check on instances
			// built by this constructor.
			this.LogMessages = new List<string>();
		}

		[DataMember(Name = "identifier")]
		[JsonProperty("identifier")]
		public Guid Identifier { get; set; }

		[DataMember(Name = "type")]
		[JsonProperty("type")]
		[JsonConverter(typeof(StringEnumConverter))]
		public ManifestType Type { get; set; }

		[DataMember(Name = "fileName")]
		[JsonProperty("fileName")]
		public string FileName { get; set; }

		[DataMember(Name = "lastError")]
		[JsonProperty("lastError")]
		public string LastError { get; set; }

		[DataMember(Name = "lastAttempt")]
		[JsonProperty("lastAttempt")]
		public DateTime LastAttempt { get; set; }

		[DataMember(Name = "attempts")]
		[JsonProperty("attempts")]
		public int Attempts { get; set; }

		[DataMember(Name = "logMessages")]
		[JsonProperty("logMessages")]
		public List<string> LogMessages { get; set; }

		[DataMember(Name = "isSent")]
		[JsonProperty("isSent")]
		public bool IsSent { get; set; }

		public void LogError(Exception error)
		{
			// The generic text is set first so that a null error still leaves a non-empty
			// LastError. A non-null error replaces it with GetAllMessages and adds one log line
			// holding only the short date, with no time of day, plus the full exception text.
			this.LastError = "Error trying to process manifest.";

			if (error == null)
				return;

			this.LogMessages.Add(DateTime.Now.ToShortDateString() + " - " + error.ToString());
			this.LastError = error.GetAllMessages();
		}
	}

	[DataContract(Name = "manifest", Namespace = XmlNamespace)]
	[JsonObject(MemberSerialization.OptIn)]
	public class Manifest : ManifestBase
	{
		public Manifest()
		{
			this.Attachments = new List<ManifestAttachment>();
		}

		/// <summary>
		/// Copies the case's MessageIdentifier and wraps each of its attachments in order. This
		/// needs a non-null case whose Attachments collection is also non-null.
		/// </summary>
		public Manifest(Case c) : this()
		{
			this.Identifier = c.MessageIdentifier;
			this.Type = ManifestType.Case;

			foreach (Attachment a in c.Attachments)
			{
				this.AddAttachment(a);
			}

			this.Case = c;
		}

		[DataMember(Name = "attachments")]
		[JsonProperty("attachments")]
		public IList<ManifestAttachment> Attachments { get; set; }

		/// <summary>
		/// Case and BreakProcessing have no DataMember or JsonProperty attributes, so opt-in
		/// serialization leaves them out.
		/// </summary>
		public Case Case { get; set; }
		public bool BreakProcessing { get; set; }

		public ManifestAttachment AddAttachment(Attachment attachment)
		{
			ManifestAttachment manifestAttachment = new ManifestAttachment(attachment);
			this.Attachments.Add(manifestAttachment);

			return manifestAttachment;
		}

		public bool IsComplete()
		{
			// All returns true for an empty list, so a manifest with no attachments is complete as
			// soon as IsSent is true.
			return this.IsSent && this.Attachments.All(a => a.IsSent);
		}
	}

}
