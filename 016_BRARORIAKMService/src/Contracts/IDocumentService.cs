using System;
using System.ServiceModel;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Criterias;
using System.ServiceModel.Web;
using BRARORIA.KM.Service.Messages;

namespace BRARORIA.KM.Service.Contracts
{
    /// <summary>
    /// 文档服务契约接口
    /// </summary>
    [ServiceContract]
    public interface IDocumentService
    {
        /// <summary>
        /// 保存文档信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "SaveDodumentInfo")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SaveDodumentInfoResponse SaveDodumentInfo(SaveDodumentInfoRequest request);

        /// <summary>
        /// 批量删除文档附件
        /// </summary>
        /// <param name="request">请求参数实体,Body为文档或附件的ID列表</param>
        /// <returns></returns>
        [OperationContract(Name = "RemoveDocumentAttachmentInfo")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Response<bool> RemoveDocumentAttachmentInfo(Request<Guid> request);

        /// <summary>
        /// 设置文档状态，目前主要针对文档的废弃(正常的删除);或者已废弃的文档在恢复回收站到正常的场合.
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "SetDocumentState")]
        SetDocumentStateResponse SetDocumentState(SetDocumentStateRequest request);

        /// <summary>
        /// 发布文档
        /// </summary>
        /// <param name="workflowInstanceID">文档流程实例ID</param>
        /// <param name="publishByID">发布人ID</param>
        /// <returns>true 正常保存结束; false 异常结束</returns>
        [WebInvoke(Method = "POST", BodyStyle = WebMessageBodyStyle.WrappedRequest, RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "PublishDocument")]
        bool PublishDocument(Guid workflowInstanceID, Guid publishByID);

        /// <summary>
        /// 获取文档详细信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetDocumentInfo")]
        GetDocumentInfoResponse GetDocumentInfo(GetDocumentInfoRequest request);

        /// <summary>
        /// 获取文档附件列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetDocumentAttachmentInfo")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetDocumentAttachmentInfoResponse GetDocumentAttachmentInfo(GetDocumentAttachmentInfoRequest request);

        /// <summary>
        /// 根据查询条件分页查询文档数据集合
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetDocumentList")]
        GetDocumentListResponse GetDocumentList(GetDocumentListRequest request);

        /// <summary>
        /// 获取文档版本记录列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetDocumentVersionList")]
        GetDocumentVersionListResponse GetDocumentVersionList(GetDocumentVersionListRequest request);

        /// <summary>
        /// 获取文档查阅记录列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetDocumentViewLogList")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetDocumentViewLogListResponse GetDocumentViewLogList(GetDocumentViewLogListRequest request);

        /// <summary>
        /// 保存文档查阅记录信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "SaveDocumentViewLogInfo")]
        SaveDocumentViewLogInfoResponse SaveDocumentViewLogInfo(SaveDocumentViewLogInfoRequest request);

        /// <summary>
        /// 获取文档附件下载记录列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetDocumentAttachmentDownloadLogList")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        ManyResponse<AttachmentDownloadLogInfo> GetDocumentAttachmentDownloadLogList(Request<Guid> request);

        /// <summary>
        /// 保存文档附件下载记录信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "SaveDocumentAttachmentDownloadLogInfo")]
        Response<bool> SaveDocumentAttachmentDownloadLogInfo(Request<AttachmentDownloadLogInfo> request);

        /// <summary>
        /// 获取文档评论列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetDocumentReviewList")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetDocumentReviewListResponse GetDocumentReviewList(GetDocumentReviewListRequest request);

        /// <summary>
        /// 保存文档评论信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "SaveDocumentReviewInfo")]
        SaveDocumentReviewInfoResponse SaveDocumentReviewInfo(SaveDocumentReviewInfoRequest request);

        /// <summary>
        /// 删除文档评论信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "RemoveDocumentReviewInfo")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RemoveDocumentReviewInfoResponse RemoveDocumentReviewInfo(RemoveDocumentReviewInfoRequest request);

        /// <summary>
        /// 保存文档评论回复信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "SaveDocumentReviewReplyInfo")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SaveDocumentReviewReplyInfoResponse SaveDocumentReviewReplyInfo(SaveDocumentReviewReplyInfoRequest request);

        /// <summary>
        /// 删除文档评论回复信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "RemoveDocumentReviewReplyInfo")]
        RemoveDocumentReviewReplyInfoResponse RemoveDocumentReviewReplyInfo(RemoveDocumentReviewReplyInfoRequest request);

        /// <summary>
        /// 获取文档评论回复列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetDocumentReviewReplyList")]
        GetDocumentReviewReplyListResponse GetDocumentReviewReplyList(GetDocumentReviewReplyListRequest request);

        /// <summary>
        /// 获取文档推荐列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetDocumentRecommendList")]
        GetDocumentRecommendListResponse GetDocumentRecommendList(GetDocumentRecommendListRequest request);

        /// <summary>
        /// 保存文档推荐信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "SaveDocumentRecommendInfo")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SaveDocumentRecommendInfoResponse SaveDocumentRecommendInfo(SaveDocumentRecommendInfoRequest request);

        /// <summary>
        /// 删除文档推荐信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "RemoveDocumentRecommendInfo")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RemoveDocumentRecommendInfoResponse RemoveDocumentRecommendInfo(RemoveDocumentRecommendInfoRequest request);

        /// <summary>
        /// 获取我的收藏文件夹列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetFavoritesFolderList")]
        GetFavoritesFolderListResponse GetFavoritesFolderList(GetFavoritesFolderListRequest request);

        /// <summary>
        /// 新增或保存我的收藏文件夹
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "SaveFavoritesFolderInfo")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SaveFavoritesFolderInfoResponse SaveFavoritesFolderInfo(SaveFavoritesFolderInfoRequest request);

        /// <summary>
        /// 删除我的收藏文件夹
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "RemoveFavoritesFolderInfo")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RemoveFavoritesFolderInfoResponse RemoveFavoritesFolderInfo(RemoveFavoritesFolderInfoRequest request);

        /// <summary>
        /// 保存文档收藏
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "SaveDocumentFavoritesInfo")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        SaveDocumentFavoritesInfoResponse SaveDocumentFavoritesInfo(SaveDocumentFavoritesInfoRequest request);

        /// <summary>
        /// 删除文档收藏
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "RemoveDocumentFavoritesInfo")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        RemoveDocumentFavoritesInfoResponse RemoveDocumentFavoritesInfo(RemoveDocumentFavoritesInfoRequest request);

        /// <summary>
        /// 获取文档流程列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetDocumentWorkflowDefinitionList")]
        GetDocumentWorkflowDefinitionListResponse GetDocumentWorkflowDefinitionList(GetDocumentWorkflowDefinitionListRequest request);

        /// <summary>
        /// 发起文档流程
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "StartDocumentWorkflow")]
        StartDocumentWorkflowResponse StartDocumentWorkflow(StartDocumentWorkflowRequest request);

        /// <summary>
        /// 批准文档审批
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "ApproveDocument")]
        ApproveDocumentResponse ApproveDocument(ApproveDocumentRequest request);

        /// <summary>
        /// 调整文档的过期时间
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "AdjustDocumentExpiredTime")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        Response<bool> AdjustDocumentExpiredTime(Request<AdjustDocumentExpiredTimeInfo> request);

        /// <summary>
        /// 获取我发起的流程列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetStartedDocumenttWorkflowInstanceList")]
        GetStartedDocumenttWorkflowInstanceListResponse GetStartedDocumenttWorkflowInstanceList(GetStartedDocumenttWorkflowInstanceListRequest request);

        /// <summary>
        /// 获取我的待我审批的流程文档列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetApprovingDocumentWorkItemList")]
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        GetApprovingDocumentWorkItemListResponse GetApprovingDocumentWorkItemList(GetApprovingDocumentWorkItemListRequest request);

        /// <summary>
        /// 获取我的已审批的流程文档列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetApprovedDocumentWorkItemList")]
        GetApprovedDocumentWorkItemListResponse GetApprovedDocumentWorkItemList(GetApprovedDocumentWorkItemListRequest request);

        /// <summary>
        /// 获取文档的流程审批历史记录
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetDocumentFlowApproveLogList")]
        ManyResponse<DocumentFlowApproveLogInfo> GetDocumentFlowApproveLogList(Request<GetDocumentFlowApproveLogListCriteria> request);
    }
}
