using System;
using System.Collections.Generic;
using System.Drawing;
using System.Runtime.Serialization;
using CodeSmith.Insight.Client;
using CodeSmith.Insight.Client.Properties;
using CodeSmith.Insight.Client.Queue;

namespace CodeSmith.Insight.Model
{
	/// <summary>
	/// A report sent to the server: a crash report, feature request, defect report or inquiry.
	/// </summary>
	[DataContract(Name = "case", Namespace = ManifestBase.XmlNamespace)]
	public class Case : ModelBase, IMessage
	{
		public Case()
		{
			MessageIdentifier = Guid.NewGuid();
			MessageDate = DateTime.Now;
			Attachments = new AttachmentCollection();
			CustomFields = new CustomFieldDictionary(StringComparer.OrdinalIgnoreCase);
			Tags = new TagCollection();
		}

		[DataMember(Name = "messageIdentifier")] public Guid MessageIdentifier { get; set; }
		[DataMember(Name = "messageDate")] public DateTime MessageDate { get; set; }
		[DataMember(Name = "caseType")] public CaseType CaseType { get; set; }
		[DataMember(Name = "title")] public string Title { get; set; }
		[DataMember(Name = "description")] public string Description { get; set; }
		[DataMember(Name = "emailAddress")] public string EmailAddress { get; set; }
		[DataMember(Name = "reportHash")] public string ReportHash { get; set; }
		[DataMember(Name = "exceptionDetail")] public ExceptionDetail ExceptionDetail { get; set; }
		[DataMember(Name = "customFields")] public CustomFieldDictionary CustomFields { get; set; }
		[DataMember(Name = "tags")] public TagCollection Tags { get; set; }
		/// <summary>
		/// Sent apart from the case, one upload each (see ManifestAttachment).
		/// </summary>
		public AttachmentCollection Attachments { get; private set; }
	}

	[DataContract(Name = "attachment", Namespace = ManifestBase.XmlNamespace)]
	public class Attachment : ModelBase
	{
		[DataMember(Name = "name")] public string Name { get; set; }
		[DataMember(Name = "contentType")] public string ContentType { get; set; }
		[DataMember(Name = "namespace")] public string Namespace { get; set; }
		/// <summary>
		/// The content; when it is null, the file at SourcePath is read when the case is queued.
		/// </summary>
		public byte[] Data { get; set; }
		public string SourcePath { get; set; }
	}

	/// <summary>
	/// Attachments by key (usually the name); enumerates the attachments themselves.
	/// </summary>
	public class AttachmentCollection : Dictionary<string, Attachment>
	{
		public bool Contains(string key)
		{
			return ContainsKey(key);
		}

		public new IEnumerator<Attachment> GetEnumerator()
		{
			return Values.GetEnumerator();
		}
	}

	[DataContract(Name = "exceptionDetail", Namespace = ManifestBase.XmlNamespace)]
	public class ExceptionDetail : ModelBase
	{
		[DataMember(Name = "message")] public string Message { get; set; }
		[DataMember(Name = "description")] public string Description { get; set; }
		[DataMember(Name = "stackTrace")] public string StackTrace { get; set; }
		[DataMember(Name = "exceptionTypeName")] public string ExceptionTypeName { get; set; }
		[DataMember(Name = "errorCode")] public string ErrorCode { get; set; }
		[DataMember(Name = "source")] public string Source { get; set; }
		[DataMember(Name = "methodName")] public string MethodName { get; set; }
		[DataMember(Name = "moduleName")] public string ModuleName { get; set; }
		[DataMember(Name = "moduleVersion")] public string ModuleVersion { get; set; }
		[DataMember(Name = "exceptionHash")] public string ExceptionHash { get; set; }
		[DataMember(Name = "exceptionSignature")] public string ExceptionSignature { get; set; }
		[DataMember(Name = "exceptionXml")] public string ExceptionXml { get; set; }
		[DataMember(Name = "innerException")] public ExceptionDetail InnerException { get; set; }
	}

	/// <summary>
	/// The queue entry of one attachment of a case: its content lies in the queue file FileName.
	/// </summary>
	[DataContract(Name = "manifestAttachment", Namespace = XmlNamespace)]
	public class ManifestAttachment : ManifestBase
	{
		public ManifestAttachment()
		{
		}

		public ManifestAttachment(Attachment attachment)
		{
			Identifier = Guid.NewGuid();
			Type = ManifestType.Attachment;
			Name = attachment.Name;
			ContentType = attachment.ContentType;
			Attachment = attachment;
		}

		[DataMember(Name = "name")] public string Name { get; set; }
		[DataMember(Name = "contentType")] public string ContentType { get; set; }
		/// <summary>
		/// Not serialized: set until the store has written the content to the queue.
		/// </summary>
		public Attachment Attachment { get; set; }
	}

	[DataContract(Name = "vote", Namespace = ManifestBase.XmlNamespace)]
	public class Vote : ModelBase
	{
		[DataMember(Name = "caseId")] public int CaseId { get; set; }
		[DataMember(Name = "description")] public string Description { get; set; }
		[DataMember(Name = "emailAddress")] public string EmailAddress { get; set; }
	}

	/// <summary>
	/// One search hit; IsDisplay marks a row that only carries a message, such as "nothing found".
	/// </summary>
	[DataContract(Name = "searchData", Namespace = ManifestBase.XmlNamespace)]
	public class SearchData : ModelBase
	{
		[DataMember(Name = "id")] public int Id { get; set; }
		[DataMember(Name = "caseType")] public CaseType CaseType { get; set; }
		[DataMember(Name = "title")] public string Title { get; set; }
		[DataMember(Name = "description")] public string Description { get; set; }
		[DataMember(Name = "votes")] public int Votes { get; set; }
		public bool IsDisplay { get; set; }

		public Image TypeImage
		{
			get
			{
				if (IsDisplay)
					return Resources.info;
				switch (CaseType)
				{
					case CaseType.FeatureRequest: return Resources.feature;
					case CaseType.DefectReport: return Resources.bug;
					case CaseType.Inquiry: return Resources.help;
					default: return Resources.error;
				}
			}
		}
	}
}
