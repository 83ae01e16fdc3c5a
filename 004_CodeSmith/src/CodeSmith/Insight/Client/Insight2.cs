using System;
using System.CodeDom.Compiler;
using System.Data.Linq;
using System.Data.Linq.Mapping;
using System.Windows.Forms;
using System.Xml.Serialization;
using System.Drawing.Imaging;
using System.ServiceModel;
using Ionic.Zip;
using System.Web;
using Ionic.Zlib;
using System.ServiceModel.Channels;
using System.Runtime.Serialization;
using System.Configuration;
using System.IO.Compression;
using ConfigurationSection = System.Configuration.ConfigurationSection;

#pragma warning disable 0618

namespace CodeSmith.Insight.Client
{
	#region ClientService
	[GeneratedCode("System.ServiceModel", "3.0.0.0")]
	[ServiceContract(Namespace = "http://schemas.codesmithtools.com/insight/v2", ConfigurationName = "CodeSmith.Insight.Client.IClientService")]
	internal interface IClientService
	{
		[OperationContract(Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/SubmitCase", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/SubmitCaseResponse")]
		ReportResponse SubmitCase(CaseReport data);

		[OperationContract(AsyncPattern = true, Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/SubmitCase", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/SubmitCaseResponse")]
		IAsyncResult BeginSubmitCase(CaseReport data, AsyncCallback callback, object asyncState);

		ReportResponse EndSubmitCase(IAsyncResult result);

		[OperationContract(Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/AddCaseDetail", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/AddCaseDetailResponse")]
		ReportResponse AddCaseDetail(AddCaseDetailReport data);

		[OperationContract(AsyncPattern = true, Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/AddCaseDetail", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/AddCaseDetailResponse")]
		IAsyncResult BeginAddCaseDetail(AddCaseDetailReport data, AsyncCallback callback, object asyncState);

		ReportResponse EndAddCaseDetail(IAsyncResult result);

		[OperationContract(Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/GetConfiguration", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/GetConfigurationResponse")]
		ConfigurationResponse GetConfiguration(ConfigurationRequest request);

		[OperationContract(AsyncPattern = true, Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/GetConfiguration", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/GetConfigurationResponse")]
		IAsyncResult BeginGetConfiguration(ConfigurationRequest request, AsyncCallback callback, object asyncState);

		ConfigurationResponse EndGetConfiguration(IAsyncResult result);

		[OperationContract(Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/InitiateTransfer", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/InitiateTransferResponse")]
		TransferResponse InitiateTransfer(DataTransfer data);

		[OperationContract(AsyncPattern = true, Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/InitiateTransfer", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/InitiateTransferResponse")]
		IAsyncResult BeginInitiateTransfer(DataTransfer data, AsyncCallback callback, object asyncState);

		TransferResponse EndInitiateTransfer(IAsyncResult result);

		[OperationContract(Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/TransferData", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/TransferDataResponse")]
		TransferResponse TransferData(DataTransfer data);

		[OperationContract(AsyncPattern = true, Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/TransferData", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/TransferDataResponse")]
		IAsyncResult BeginTransferData(DataTransfer data, AsyncCallback callback, object asyncState);

		TransferResponse EndTransferData(IAsyncResult result);

		[OperationContract(Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/SearchCases", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/SearchCasesResponse")]
		SearchResponse SearchCases(SearchRequest request);

		[OperationContract(AsyncPattern = true, Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/SearchCases", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/SearchCasesResponse")]
		IAsyncResult BeginSearchCases(SearchRequest request, AsyncCallback callback, object asyncState);

		SearchResponse EndSearchCases(IAsyncResult result);

		[OperationContract(Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/CaseVote", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/CaseVoteResponse")]
		VoteResponse CaseVote(VoteRequest request);

		[OperationContract(AsyncPattern = true, Action = "http://schemas.codesmithtools.com/insight/v2/IClientService/CaseVote", ReplyAction = "http://schemas.codesmithtools.com/insight/v2/IClientService/CaseVoteResponse")]
		IAsyncResult BeginCaseVote(VoteRequest request, AsyncCallback callback, object asyncState);

		VoteResponse EndCaseVote(IAsyncResult result);
	}
	#endregion

	/// <summary>
	/// A message that carries a unique identifier.
	/// </summary>
	public interface IMessage
	{
		/// <summary>
		/// The unique identifier of the message.
		/// </summary>
		Guid MessageIdentifier { get; set; }
	}

	/// <summary>
	/// Defines the response statuses for message reponses.
	/// </summary>
	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[DataContract(Name = "ResponseStatusType", Namespace = "http://schemas.codesmithtools.com/insight/v2")]
	public enum ResponseStatusType
	{
		/// <summary>
		/// Marked for the caller that it is in a succesful state.
		/// </summary>
		[EnumMember]Successful,
		/// <summary>
		/// Marked for the caller that the message has been queued and to not store it in the manifest.
		/// </summary>
		[EnumMember]Queued,
		/// <summary>
		/// Marked for the caller that the central server has experienced an error and the message was not properly received or processed.
		/// </summary>
		[EnumMember]Error,
		/// <summary>
		/// Marked for the caller that the data has been discarded on purpose.
		/// </summary>
		[EnumMember]Discarded,
		/// <summary>
		/// Marked for the caller that the data has been rejected.
		/// </summary>
		[EnumMember] Rejected
	}

	/// <summary>
	/// Defines the actions to performed for the transfer status.
	/// </summary>
	[DataContract(Name = "TransferAction", Namespace = "http://schemas.codesmithtools.com/insight/v2")]
	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	public enum TransferAction
	{
		/// <summary>
		/// Marked for the caller they should send the data.
		/// </summary>
		[EnumMember]SendData,
		/// <summary>
		/// Marked for the caller they should attmept to resend the data.
		/// </summary>
		[EnumMember]ResendData,
		/// <summary>
		/// Marked for the caller they should attmept to resend the data later.
		/// </summary>
		[EnumMember]RetryLater,
		/// <summary>
		/// Marked for the caller they should delete the data.
		/// </summary>
		[EnumMember]DeleteFile
	}
}
