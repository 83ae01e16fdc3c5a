using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.ComponentModel;
using System.Runtime.Serialization;
using System.Text;
using System.Xml;

namespace CodeSmith.Insight.Client
{
	[DataContract(Name = "CaseType", Namespace = ClientConstants.ContractNamespace)]
	public enum CaseType
	{
		[EnumMember] CrashReport,
		[EnumMember] FeatureRequest,
		[EnumMember] DefectReport,
		[EnumMember] Inquiry
	}

	public static class ClientConstants
	{
		internal const string ContractNamespace = "http://schemas.codesmithtools.com/insight/v2";

		public static readonly XmlWriterSettings DefaultXmlWriterSettings = new XmlWriterSettings { Indent = true, Encoding = new UTF8Encoding(false) };
	}

	/// <summary>
	/// Base of the messages sent to the server, with the property change plumbing of the
	/// generated contracts.
	/// </summary>
	[DataContract(Name = "RequestBase", Namespace = ClientConstants.ContractNamespace)]
	public class RequestBase : IExtensibleDataObject, INotifyPropertyChanged
	{
		[NonSerialized]
		private ExtensionDataObject _extensionData;

		ExtensionDataObject IExtensibleDataObject.ExtensionData
		{
			get { return _extensionData; }
			set { _extensionData = value; }
		}

		public event PropertyChangedEventHandler PropertyChanged;

		protected void RaisePropertyChanged(string propertyName)
		{
			PropertyChangedEventHandler handler = PropertyChanged;
			if (handler != null)
				handler(this, new PropertyChangedEventArgs(propertyName));
		}
	}

	/// <summary>
	/// A report of the older contracts: identified by its message identifier, for one project.
	/// </summary>
	[DataContract(Name = "ReportBase", Namespace = ClientConstants.ContractNamespace)]
	public class ReportBase : RequestBase, IMessage
	{
		[DataMember] public Guid MessageIdentifier { get; set; }
		[DataMember] public int ProjectId { get; set; }
	}

	[DataContract(Name = "ResponseBase", Namespace = ClientConstants.ContractNamespace)]
	public class ResponseBase : RequestBase
	{
		[DataMember] public ResponseStatusType Status { get; set; }
		[DataMember] public string ExceptionMessage { get; set; }
	}

	[CollectionDataContract(Name = "CustomFieldDictionary", Namespace = ClientConstants.ContractNamespace)]
	public class CustomFieldDictionary : Dictionary<string, string>
	{
		public CustomFieldDictionary() { }
		public CustomFieldDictionary(IEqualityComparer<string> comparer) : base(comparer) { }
	}

	/// <summary>
	/// Tags of a report; a tag that is already there is not added again.
	/// </summary>
	[CollectionDataContract(Name = "TagCollection", Namespace = ClientConstants.ContractNamespace)]
	public class TagCollection : Collection<string>
	{
		protected override void InsertItem(int index, string item)
		{
			if (!Contains(item))
				base.InsertItem(index, item);
		}
	}

	public interface IConfigurationDictionary : IDictionary<string, string>
	{
	}

	[CollectionDataContract(Name = "ConfigurationDictionary", Namespace = ClientConstants.ContractNamespace)]
	public class ConfigurationDictionary : Dictionary<string, string>, IConfigurationDictionary
	{
	}

	/// <summary>
	/// The exception detail of the older contracts, filled from an exception.
	/// </summary>
	[DataContract(Name = "ExceptionDetail", Namespace = ClientConstants.ContractNamespace)]
	public class ExceptionDetail : Model.ExceptionDetail
	{
		public ExceptionDetail(Exception ex)
		{
			Model.ExceptionDetailExtensions.PopulateFromException(this, ex);
		}
	}

	[DataContract(Name = "Attachment", Namespace = ClientConstants.ContractNamespace)]
	public class Attachment : Model.Attachment
	{
	}

	[DataContract(Name = "SearchResult", Namespace = ClientConstants.ContractNamespace)]
	public class SearchResult : Model.SearchData
	{
	}

	[DataContract(Name = "SearchRequest", Namespace = ClientConstants.ContractNamespace)]
	public class SearchRequest : RequestBase
	{
		[DataMember] public int ProjectId { get; set; }
		[DataMember] public string Query { get; set; }
		[DataMember] public CaseType CaseType { get; set; }
	}

	[DataContract(Name = "SearchResponse", Namespace = ClientConstants.ContractNamespace)]
	public class SearchResponse : ResponseBase
	{
		[DataMember] public SearchResultCollection Results { get; set; }
	}

	[DataContract(Name = "VoteRequest", Namespace = ClientConstants.ContractNamespace)]
	public class VoteRequest : RequestBase
	{
	}

	[DataContract(Name = "TransferResponse", Namespace = ClientConstants.ContractNamespace)]
	public class TransferResponse : ResponseBase
	{
	}

	[DataContract(Name = "AddCaseDetailReport", Namespace = ClientConstants.ContractNamespace)]
	public class AddCaseDetailReport : ReportBase
	{
	}
}
