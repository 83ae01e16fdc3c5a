/*
 * Acts as the client-side WCF proxy for the document service contract. Each operation passes its
 * argument unchanged to the channel that ClientBase builds from the chosen endpoint, and returns
 * whatever the service sends back. The constructors only decide where the endpoint, binding and
 * address come from. Nothing here validates requests, caches results or retries. An instance owns
 * its channel, and once that channel faults, later calls on the same instance fail, so a faulted
 * client should be disposed and replaced rather than reused.
 */
using System;

using System.ServiceModel;
using System.ServiceModel.Channels;
using BRARORIA.KM.Service.Contracts;
using BRARORIA.KM.Service.Messages;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Criterias;

namespace BRARORIA.KM.Service.ServiceProxy
{
	/// <summary>
	/// ServiceProxyFactory creates this class through the parameterless constructor when GetService
	/// is asked for a type named IDocumentService.
	/// </summary>
	internal class DocumentServiceClient : ClientBase<IDocumentService>, IDocumentService
	{
        /// <summary>
        /// Takes the endpoint for IDocumentService from the application configuration; construction
        /// throws if no such endpoint exists, or if several exist and none is named.
        /// </summary>
        public DocumentServiceClient()
        {
        }
        /// <summary>
        /// Selects one named endpoint element from configuration, which is needed when several
        /// endpoints share this contract.
        /// </summary>
        public DocumentServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {
        }
        /// <summary>
        /// Keeps the configured binding and behaviors but replaces the configured address with the
        /// given URI string.
        /// </summary>
        public DocumentServiceClient(string endpointConfigurationName, string remoteAddress)
			: base(endpointConfigurationName, remoteAddress)
		{
        }
        /// <summary>
        /// Same as the string overload, but an EndpointAddress can also carry identity and headers
        /// along with the URI.
        /// </summary>
        public DocumentServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
			: base(endpointConfigurationName, remoteAddress)
		{
        }
        /// <summary>
        /// Needs no configuration file at all, because both binding and address are supplied in
        /// code.
        /// </summary>
        public DocumentServiceClient(Binding binding, EndpointAddress remoteAddress)
			: base(binding, remoteAddress)
		{
        }
        #region 文档编辑
        /// <summary>
        /// Every operation in this class has this shape: the request goes to Channel as is, and a
        /// fault, timeout or communication error from the service surfaces to the caller as an
        /// exception rather than as a response value.
        /// </summary>
        public SaveDodumentInfoResponse SaveDodumentInfo(SaveDodumentInfoRequest request)
        {
            return base.Channel.SaveDodumentInfo(request);
        }

        /// <summary>
        /// Uses the generic Request&lt;T&gt;/Response&lt;T&gt; wrappers instead of a dedicated
        /// message pair; the only input is a single Guid.
        /// </summary>
        public Response<bool> RemoveDocumentAttachmentInfo(Request<Guid> request)
        {
            return base.Channel.RemoveDocumentAttachmentInfo(request);
        }

        public SetDocumentStateResponse SetDocumentState(SetDocumentStateRequest request)
        {
            return base.Channel.SetDocumentState(request);
        }

        /// <summary>
        /// This is the only operation here that takes bare identifiers and returns a plain bool, so
        /// there is no response envelope to carry anything beyond true or false.
        /// </summary>
        public bool PublishDocument(Guid workflowInstanceID, Guid publishByID)
        {
            return base.Channel.PublishDocument(workflowInstanceID, publishByID);
        }

        public GetDocumentInfoResponse GetDocumentInfo(GetDocumentInfoRequest request)
        {
            return base.Channel.GetDocumentInfo(request);
        }

        public GetDocumentAttachmentInfoResponse GetDocumentAttachmentInfo(GetDocumentAttachmentInfoRequest request)
        {
            return base.Channel.GetDocumentAttachmentInfo(request);
        }

        #endregion

        #region 文档版本管理

        /// <summary>
        /// The listing and logging calls below are each one independent round trip; the proxy keeps
        /// no paging or query state between them.
        /// </summary>
        public GetDocumentListResponse GetDocumentList(GetDocumentListRequest request)
        {
            return base.Channel.GetDocumentList(request);
        }

        public GetDocumentVersionListResponse GetDocumentVersionList(GetDocumentVersionListRequest request)
        {
            return base.Channel.GetDocumentVersionList(request);
        }

        public GetDocumentViewLogListResponse GetDocumentViewLogList(GetDocumentViewLogListRequest request)
        {
            return base.Channel.GetDocumentViewLogList(request);
        }

        public SaveDocumentViewLogInfoResponse SaveDocumentViewLogInfo(SaveDocumentViewLogInfoRequest request)
        {
            return base.Channel.SaveDocumentViewLogInfo(request);
        }

        /// <summary>
        /// The element type returned here is the same one that
        /// SaveDocumentAttachmentDownloadLogInfo accepts, so entries are read back in the shape
        /// they were written.
        /// </summary>
        public ManyResponse<AttachmentDownloadLogInfo> GetDocumentAttachmentDownloadLogList(Request<Guid> request)
        {
            return base.Channel.GetDocumentAttachmentDownloadLogList(request);
        }

        public Response<bool> SaveDocumentAttachmentDownloadLogInfo(Request<AttachmentDownloadLogInfo> request)
        {
            return base.Channel.SaveDocumentAttachmentDownloadLogInfo(request);
        }

        #endregion

        #region 文档评论管理

        /// <summary>
        /// Reading reviews and working with their replies are separate calls on the same client;
        /// combining them is left to the caller.
        /// </summary>
        public GetDocumentReviewListResponse GetDocumentReviewList(GetDocumentReviewListRequest request)
        {
            return base.Channel.GetDocumentReviewList(request);
        }

        public SaveDocumentReviewInfoResponse SaveDocumentReviewInfo(SaveDocumentReviewInfoRequest request)
        {
            return base.Channel.SaveDocumentReviewInfo(request);
        }

        public RemoveDocumentReviewInfoResponse RemoveDocumentReviewInfo(RemoveDocumentReviewInfoRequest request)
        {
            return base.Channel.RemoveDocumentReviewInfo(request);
        }

        public SaveDocumentReviewReplyInfoResponse SaveDocumentReviewReplyInfo(SaveDocumentReviewReplyInfoRequest request)
        {
            return base.Channel.SaveDocumentReviewReplyInfo(request);
        }

        public RemoveDocumentReviewReplyInfoResponse RemoveDocumentReviewReplyInfo(RemoveDocumentReviewReplyInfoRequest request)
        {
            return base.Channel.RemoveDocumentReviewReplyInfo(request);
        }

        public GetDocumentReviewReplyListResponse GetDocumentReviewReplyList(GetDocumentReviewReplyListRequest request)
        {
            return base.Channel.GetDocumentReviewReplyList(request);
        }

        #endregion

        #region 文档推荐管理

        /// <summary>
        /// Listing, saving and removing recommendations are separate round trips, and this proxy
        /// enforces no order among them.
        /// </summary>
        public GetDocumentRecommendListResponse GetDocumentRecommendList(GetDocumentRecommendListRequest request)
        {
            return base.Channel.GetDocumentRecommendList(request);
        }
        public SaveDocumentRecommendInfoResponse SaveDocumentRecommendInfo(SaveDocumentRecommendInfoRequest request)
        {
            return base.Channel.SaveDocumentRecommendInfo(request);
        }

        public RemoveDocumentRecommendInfoResponse RemoveDocumentRecommendInfo(RemoveDocumentRecommendInfoRequest request)
        {
            return base.Channel.RemoveDocumentRecommendInfo(request);
        }

        #endregion

        #region 文档收藏管理

        /// <summary>
        /// Folder calls and document-in-folder calls are independent, and the client holds no
        /// current-folder state between them.
        /// </summary>
        public GetFavoritesFolderListResponse GetFavoritesFolderList(GetFavoritesFolderListRequest request)
        {
            return base.Channel.GetFavoritesFolderList(request);
        }

        public SaveFavoritesFolderInfoResponse SaveFavoritesFolderInfo(SaveFavoritesFolderInfoRequest request)
        {
            return base.Channel.SaveFavoritesFolderInfo(request);
        }

        public RemoveFavoritesFolderInfoResponse RemoveFavoritesFolderInfo(RemoveFavoritesFolderInfoRequest request)
        {
            return base.Channel.RemoveFavoritesFolderInfo(request);
        }

        public SaveDocumentFavoritesInfoResponse SaveDocumentFavoritesInfo(SaveDocumentFavoritesInfoRequest request)
        {
            return base.Channel.SaveDocumentFavoritesInfo(request);
        }

        public RemoveDocumentFavoritesInfoResponse RemoveDocumentFavoritesInfo(RemoveDocumentFavoritesInfoRequest request)
        {
            return base.Channel.RemoveDocumentFavoritesInfo(request);
        }

        #endregion

        #region 文档审批

        /// <summary>
        /// StartDocumentWorkflow, ApproveDocument and PublishDocument are distinct round trips, and
        /// this proxy imposes no sequence on them.
        /// </summary>
        public GetDocumentWorkflowDefinitionListResponse GetDocumentWorkflowDefinitionList(GetDocumentWorkflowDefinitionListRequest request)
        {
            return base.Channel.GetDocumentWorkflowDefinitionList(request);
        }

        public StartDocumentWorkflowResponse StartDocumentWorkflow(StartDocumentWorkflowRequest request)
        {
            return base.Channel.StartDocumentWorkflow(request);
        }

        public ApproveDocumentResponse ApproveDocument(ApproveDocumentRequest request)
        {
            return base.Channel.ApproveDocument(request);
        }

        /// <summary>
        /// Like the attachment calls, this uses the generic wrappers, with its argument typed as
        /// AdjustDocumentExpiredTimeInfo.
        /// </summary>
        public Response<bool> AdjustDocumentExpiredTime(Request<AdjustDocumentExpiredTimeInfo> request)
        {
            return base.Channel.AdjustDocumentExpiredTime(request);
        }

        public GetStartedDocumenttWorkflowInstanceListResponse GetStartedDocumenttWorkflowInstanceList(GetStartedDocumenttWorkflowInstanceListRequest request)
        {
            return base.Channel.GetStartedDocumenttWorkflowInstanceList(request);
        }

        public GetApprovingDocumentWorkItemListResponse GetApprovingDocumentWorkItemList(GetApprovingDocumentWorkItemListRequest request)
        {
            return base.Channel.GetApprovingDocumentWorkItemList(request);
        }

        public GetApprovedDocumentWorkItemListResponse GetApprovedDocumentWorkItemList(GetApprovedDocumentWorkItemListRequest request)
        {
            return base.Channel.GetApprovedDocumentWorkItemList(request);
        }

        /// <summary>
        /// The filter arrives as a criteria object inside Request&lt;T&gt;, and the log entries
        /// come back in a ManyResponse collection.
        /// </summary>
        public ManyResponse<DocumentFlowApproveLogInfo> GetDocumentFlowApproveLogList(Request<GetDocumentFlowApproveLogListCriteria> request)
        {
            return base.Channel.GetDocumentFlowApproveLogList(request);
        }

        #endregion

	}
}
