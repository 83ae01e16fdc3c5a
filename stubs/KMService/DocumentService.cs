// Stand-in for the KM server's IDocumentService (not in the code): documents with their versions,
// attachments, view and download logs, reviews and replies, recommendations, favourites, and a
// small approval workflow (one work item per started instance), all in the in-memory store.
using System;
using System.Collections.Generic;
using System.Linq;
using BRARORIA.KM.Core.Common;
using BRARORIA.KM.Core.Enum;
using BRARORIA.KM.Core.Workflow;
using BRARORIA.KM.Service.Contracts;
using BRARORIA.KM.Service.Criterias;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Messages;
using static BRARORIA.KM.Service.DataTransferObjects.DocumentReviewInfo;

namespace KMService
{
    public partial class KMService : IDocumentService
    {
        /// <summary>Stores the document as a new version: 1.0 when it is new, else the next sub-version.</summary>
        public SaveDodumentInfoResponse SaveDodumentInfo(SaveDodumentInfoRequest request)
        {
            var d = request.Body;
            var old = store.Find<DocumentInfo>(d.ID);
            d.LatestlyVersion = old == null ? d.LatestlyVersion ?? new DocumentVersionManager(null).OriginalVersion : new DocumentVersionManager(old.LatestlyVersion).IncrementalSubVersion();
            d.LatestVersionID = Guid.NewGuid();
            d.CreateTime = old?.CreateTime ?? DateTime.Now;
            d.CreateByName = d.CreateByName ?? UserName(d.CreateByID);
            Guid id = store.Save(d);
            foreach (var a in d.Attachments ?? new List<DocumentInfo.AttachmentInfo>())
            {
                a.ID = a.ID == Guid.Empty ? Guid.NewGuid() : a.ID;
                a.DocumentID = id;
                a.DocumentVersionID = d.LatestVersionID;
            }
            store.Save(new DocumentVersionInfo { ID = d.LatestVersionID, DocumentID = id, Version = d.LatestlyVersion, AddUserID = d.CreateByID, AddUserName = d.CreateByName, AddTime = DateTime.Now });
            return new SaveDodumentInfoResponse { Body = new SaveDodumentInfoResponse.SaveDodumentInfoBody { ID = id, LatestVersionID = d.LatestVersionID } };
        }

        public Response<bool> RemoveDocumentAttachmentInfo(Request<Guid> request)
        {
            return One(store.Rows<DocumentInfo>().Sum(d => d.Attachments?.RemoveAll(a => a.ID == request.Body) ?? 0) > 0);
        }

        public SetDocumentStateResponse SetDocumentState(SetDocumentStateRequest request)
        {
            var b = request.Body;
            var documents = Documents(b.IDs);
            documents.ForEach(d => d.State = b.State);
            return new SetDocumentStateResponse { Body = new SetDocumentStateResponse.SetDocumentStateBody { Result = documents.Count > 0 } };
        }

        public bool PublishDocument(Guid workflowInstanceID, Guid publishByID)
        {
            var documents = store.Rows<DocumentInfo>().Where(d => d.WorkflowInstanceID == workflowInstanceID).ToList();
            documents.ForEach(d => Publish(d, publishByID));
            return documents.Count > 0;
        }

        public GetDocumentInfoResponse GetDocumentInfo(GetDocumentInfoRequest request)
        {
            return new GetDocumentInfoResponse { Body = store.Find<DocumentInfo>(request.Body.ID) };
        }

        public GetDocumentAttachmentInfoResponse GetDocumentAttachmentInfo(GetDocumentAttachmentInfoRequest request)
        {
            return new GetDocumentAttachmentInfoResponse { Body = store.Rows<DocumentInfo>().SelectMany(d => d.Attachments ?? new List<DocumentInfo.AttachmentInfo>()).FirstOrDefault(a => a.ID == request.Body.ID) };
        }

        /// <summary>One page of the documents (all but deleted ones) that match the criteria, in the
        /// order of the search type; the category ID matches a document's category, folder or department.</summary>
        public GetDocumentListResponse GetDocumentList(GetDocumentListRequest request)
        {
            var c = request.Body;
            Func<string, string, bool> has = (text, part) => part == null || (text ?? "").Contains(part);
            var found = store.Rows<DocumentInfo>().Where(d => d.State != DocumentState.Deleted && has(d.Title, c.Title) && has(d.Name, c.Name) && has(d.Lable, c.Lable)
                && (c.Version == null || d.LatestlyVersion == c.Version) && (c.IsValid == null || d.IsValid == c.IsValid)
                && (c.CategaryID == null || d.CategaryID == c.CategaryID || d.FolderID == c.CategaryID || d.DepartmentID == c.CategaryID));
            found = c.SearchType == DocumentSearchType.Newest ? found.OrderByDescending(d => d.CreateTime) : c.SearchType == DocumentSearchType.MostPopular ? found.OrderByDescending(d => d.ViewCount) : found;
            var list = found.ToList();
            return new GetDocumentListResponse { Body = new GetDocumentListResponse.GetDocumentListBody
                { Result = KMStore.Page(list, c.PageIndex, c.PageSize).Select(KMStore.Copy<DocumentListInfo>).ToList(), TotalCount = list.Count } };
        }

        public GetDocumentVersionListResponse GetDocumentVersionList(GetDocumentVersionListRequest request)
        {
            var c = request.Body;
            var rows = store.Rows<DocumentVersionInfo>().Where(v => v.DocumentID == c.DocumentID).OrderByDescending(v => v.AddTime).ToList();
            return new GetDocumentVersionListResponse { Body = new GetDocumentVersionListResponse.GetDocumentVersionListBody { Result = KMStore.Page(rows, c.PageIndex, c.PageSize), TotalCount = rows.Count } };
        }

        public GetDocumentViewLogListResponse GetDocumentViewLogList(GetDocumentViewLogListRequest request)
        {
            var c = request.Body;
            var rows = store.Rows<DocumentViewLogInfo>().Where(v => v.DocumentID == c.DocumentID).OrderByDescending(v => v.ViewTime).ToList();
            return new GetDocumentViewLogListResponse { Body = new GetDocumentViewLogListResponse.GetDocumentViewLogListBody { Result = KMStore.Page(rows, c.PageIndex, c.PageSize), TotalCount = rows.Count } };
        }

        /// <summary>Stores the view and counts it on the document.</summary>
        public SaveDocumentViewLogInfoResponse SaveDocumentViewLogInfo(SaveDocumentViewLogInfoRequest request)
        {
            var document = store.Find<DocumentInfo>(request.Body.DocumentID);
            if (document != null)
            {
                document.ViewCount++;
            }
            return new SaveDocumentViewLogInfoResponse { Body = new SaveDocumentViewLogInfoResponse.SaveDocumentViewLogInfoBody { ID = store.Save(request.Body) } };
        }

        /// <summary>The downloads of a document's attachments, or of one attachment.</summary>
        public ManyResponse<AttachmentDownloadLogInfo> GetDocumentAttachmentDownloadLogList(Request<Guid> request)
        {
            return Many(store.Rows<AttachmentDownloadLogInfo>().Where(l => l.DocumentID == request.Body || l.AttachmentID == request.Body), 0, 0);
        }

        public Response<bool> SaveDocumentAttachmentDownloadLogInfo(Request<AttachmentDownloadLogInfo> request)
        {
            return One(store.Save(request.Body) != Guid.Empty);
        }

        /// <summary>The document's reviews, each with its replies.</summary>
        public GetDocumentReviewListResponse GetDocumentReviewList(GetDocumentReviewListRequest request)
        {
            var c = request.Body;
            var rows = store.Rows<DocumentReviewInfo>().Where(r => r.DocumentID == c.DocumentID && (c.IsValid == null || r.IsValid == c.IsValid)).OrderBy(r => r.ReviewTime).ToList();
            rows.ForEach(r => r.Replies = store.Rows<ReviewReplyInfo>().Where(p => p.DocumentReviewID == r.ID).ToList());
            return new GetDocumentReviewListResponse { Body = new GetDocumentReviewListResponse.GetDocumentReviewListBody { Result = KMStore.Page(rows, c.PageIndex, c.PageSize), TotalCount = rows.Count } };
        }

        public SaveDocumentReviewInfoResponse SaveDocumentReviewInfo(SaveDocumentReviewInfoRequest request)
        {
            return new SaveDocumentReviewInfoResponse { Body = new SaveDocumentReviewInfoResponse.SaveDocumentReviewInfoBody { ID = store.Save(request.Body) } };
        }

        public RemoveDocumentReviewInfoResponse RemoveDocumentReviewInfo(RemoveDocumentReviewInfoRequest request)
        {
            store.Rows<ReviewReplyInfo>().RemoveAll(p => p.DocumentReviewID == request.Body.ID);
            return new RemoveDocumentReviewInfoResponse { Body = new RemoveDocumentReviewInfoResponse.RemoveDocumentReviewInfoBody { Result = store.Remove<DocumentReviewInfo>(request.Body.ID) } };
        }

        public SaveDocumentReviewReplyInfoResponse SaveDocumentReviewReplyInfo(SaveDocumentReviewReplyInfoRequest request)
        {
            return new SaveDocumentReviewReplyInfoResponse { Body = new SaveDocumentReviewReplyInfoResponse.SaveDocumentReviewReplyInfoBody { ID = store.Save(request.Body) } };
        }

        public RemoveDocumentReviewReplyInfoResponse RemoveDocumentReviewReplyInfo(RemoveDocumentReviewReplyInfoRequest request)
        {
            return new RemoveDocumentReviewReplyInfoResponse { Body = new RemoveDocumentReviewReplyInfoResponse.RemoveDocumentReviewReplyInfoBody { Result = store.Remove<ReviewReplyInfo>(request.Body.ID) } };
        }

        public GetDocumentReviewReplyListResponse GetDocumentReviewReplyList(GetDocumentReviewReplyListRequest request)
        {
            var c = request.Body;
            var rows = store.Rows<ReviewReplyInfo>().Where(p => p.DocumentID == c.DocumentID && (c.IsValid == null || p.IsValid == c.IsValid)).OrderBy(p => p.ReplyTime).ToList();
            return new GetDocumentReviewReplyListResponse { Body = new GetDocumentReviewReplyListResponse.GetDocumentReviewReplyListBody { Result = KMStore.Page(rows, c.PageIndex, c.PageSize), TotalCount = rows.Count } };
        }

        /// <summary>Recommendations of the document, and those made by or to the user.</summary>
        public GetDocumentRecommendListResponse GetDocumentRecommendList(GetDocumentRecommendListRequest request)
        {
            var c = request.Body;
            var rows = store.Rows<DocumentRecommendInfo>().Where(r => (c.DocumentID == null || r.DocumentID == c.DocumentID)
                && (c.UserID == null || r.RecommendByID == c.UserID || (r.RecommendToIDs ?? new Guid[0]).Contains(c.UserID.Value))).OrderByDescending(r => r.RecommendTime).ToList();
            return new GetDocumentRecommendListResponse { Body = new GetDocumentRecommendListResponse.GetDocumentRecommendListBody { Result = KMStore.Page(rows, c.PageIndex, c.PageSize), TotalCount = rows.Count } };
        }

        public SaveDocumentRecommendInfoResponse SaveDocumentRecommendInfo(SaveDocumentRecommendInfoRequest request)
        {
            return new SaveDocumentRecommendInfoResponse { Body = new SaveDocumentRecommendInfoResponse.SaveDocumentRecommendInfoBody { ID = store.Save(request.Body) } };
        }

        public RemoveDocumentRecommendInfoResponse RemoveDocumentRecommendInfo(RemoveDocumentRecommendInfoRequest request)
        {
            return new RemoveDocumentRecommendInfoResponse { Body = new RemoveDocumentRecommendInfoResponse.RemoveDocumentRecommendInfoBody { Result = store.Remove<DocumentRecommendInfo>(request.Body.ID) } };
        }

        public GetFavoritesFolderListResponse GetFavoritesFolderList(GetFavoritesFolderListRequest request)
        {
            var c = request.Body;
            var rows = store.Rows<FavoritesFolderInfo>().Where(f => f.AddUserID == c.UserID && store.Under(f, c.ParentID, c.IncludeDescendants, r => r.ParentID)).ToList();
            return new GetFavoritesFolderListResponse { Body = new GetFavoritesFolderListResponse.GetFavoritesFolderListBody { Result = rows, TotalCount = rows.Count } };
        }

        public SaveFavoritesFolderInfoResponse SaveFavoritesFolderInfo(SaveFavoritesFolderInfoRequest request)
        {
            return new SaveFavoritesFolderInfoResponse { Body = new SaveFavoritesFolderInfoResponse.SaveFavoritesFolderInfoBody { Result = store.Save(request.Body) } };
        }

        /// <summary>Removes the folder and the favourites in it.</summary>
        public RemoveFavoritesFolderInfoResponse RemoveFavoritesFolderInfo(RemoveFavoritesFolderInfoRequest request)
        {
            store.Rows<DocumentFavoritesInfo>().RemoveAll(f => f.FavoritesFolderID == request.Body.ID);
            return new RemoveFavoritesFolderInfoResponse { Body = new RemoveFavoritesFolderInfoResponse.RemoveFavoritesFolderInfoBody { Result = store.Remove<FavoritesFolderInfo>(request.Body.ID) } };
        }

        public SaveDocumentFavoritesInfoResponse SaveDocumentFavoritesInfo(SaveDocumentFavoritesInfoRequest request)
        {
            return new SaveDocumentFavoritesInfoResponse { Body = new SaveDocumentFavoritesInfoResponse.SaveDocumentFavoritesInfoBody { Result = store.Save(request.Body) } };
        }

        public RemoveDocumentFavoritesInfoResponse RemoveDocumentFavoritesInfo(RemoveDocumentFavoritesInfoRequest request)
        {
            bool removed = (request.Body.IDs ?? new Guid[0]).Count(id => store.Remove<DocumentFavoritesInfo>(id)) > 0;
            return new RemoveDocumentFavoritesInfoResponse { Body = new RemoveDocumentFavoritesInfoResponse.RemoveDocumentFavoritesInfoBody { Result = removed } };
        }

        public GetDocumentWorkflowDefinitionListResponse GetDocumentWorkflowDefinitionList(GetDocumentWorkflowDefinitionListRequest request)
        {
            return new GetDocumentWorkflowDefinitionListResponse { Body = new GetDocumentWorkflowDefinitionListResponse.GetDocumentWorkflowDefinitionListBody { Result = store.Rows<WorkflowDefinitionCategaryInfo>() } };
        }

        /// <summary>Starts an instance of the definition for the document of the version, with one
        /// work item waiting for approval; the document is pending (a draft when asked).</summary>
        public StartDocumentWorkflowResponse StartDocumentWorkflow(StartDocumentWorkflowRequest request)
        {
            var b = request.Body;
            var category = store.Rows<WorkflowDefinitionCategaryInfo>().FirstOrDefault(g => g.WorkflowDefinitions.Any(w => w.ID == b.WorkflowDefinitionID));
            var document = store.Rows<DocumentInfo>().Find(d => d.LatestVersionID == b.DocumentVersionID);
            var instance = new WorkflowInstanceInfo
            {
                ID = Guid.NewGuid().ToString(), No = (store.Rows<WorkflowInstanceInfo>().Count + 1).ToString(), Caption = b.WorkflowInstanceCaption, StartByName = UserName(b.StartByID),
                Name = category?.WorkflowDefinitions.First(w => w.ID == b.WorkflowDefinitionID).Name, CategaryName = category?.Name, StartTime = DateTime.Now,
                Priority = Enum.IsDefined(typeof(Priority), b.Priority) ? b.Priority : Priority.Normal
            };
            store.Rows<WorkflowInstanceInfo>().Add(instance);
            store.Rows<WorkItemInstanceInfo>().Add(new WorkItemInstanceInfo
            {
                ID = Guid.NewGuid().ToString(), DocumentID = document?.ID ?? Guid.Empty, WorkflowNo = instance.No, WorkItemCaption = b.DocumentTitle, WorkflowInstanceCaption = instance.Caption,
                WorkflowCategaryName = instance.CategaryName, StartByName = instance.StartByName, Priority = instance.Priority, StartTime = instance.StartTime,
                WorkflowID = b.WorkflowDefinitionID, WorkflowInstanceID = new Guid(instance.ID), WorkitemInstanceID = Guid.NewGuid(), OperatorInstanceID = Guid.NewGuid()
            });
            if (document != null)
            {
                document.WorkflowID = b.WorkflowDefinitionID;
                document.WorkflowInstanceID = new Guid(instance.ID);
                document.State = b.IsDraft ? DocumentState.Draft : DocumentState.Pending;
            }
            return new StartDocumentWorkflowResponse { Body = new StartDocumentWorkflowResponse.StartDocumentWorkflowBody { Result = new Guid(instance.ID) } };
        }

        /// <summary>Finishes the work item, logs the decision and publishes or returns the document;
        /// the result is the document's new state.</summary>
        public ApproveDocumentResponse ApproveDocument(ApproveDocumentRequest request)
        {
            var b = request.Body;
            var item = store.Rows<WorkItemInstanceInfo>().Find(w => w.EndTime == null && (w.OperatorInstanceID == b.OperatorInstanceID || w.WorkitemInstanceID == b.WorkflowItemInstanceID));
            if (item == null)
            {
                return new ApproveDocumentResponse { Body = new ApproveDocumentResponse.ApproveDocumentBody() };
            }
            item.EndTime = DateTime.Now;
            item.FinishByName = UserName(b.ApproveByID);
            store.Rows<WorkflowInstanceInfo>().Where(i => i.ID == item.WorkflowInstanceID.ToString()).ToList().ForEach(i => i.EndTime = item.EndTime);
            store.Save(new DocumentFlowApproveLogInfo { WorkflowInstanceID = item.WorkflowInstanceID, Option = b.IsAggree ? "Agree" : "Disagree", Remark = b.Remark, ApproveByID = b.ApproveByID, ApproveByName = item.FinishByName, ApproveTime = DateTime.Now });
            var document = store.Find<DocumentInfo>(item.DocumentID);
            if (document != null && b.IsAggree)
            {
                Publish(document, b.PublishByID == Guid.Empty ? b.ApproveByID : b.PublishByID);
            }
            else if (document != null)
            {
                document.State = DocumentState.Returned;
            }
            return new ApproveDocumentResponse { Body = new ApproveDocumentResponse.ApproveDocumentBody { Result = document?.State.ToString() } };
        }

        public Response<bool> AdjustDocumentExpiredTime(Request<AdjustDocumentExpiredTimeInfo> request)
        {
            var documents = Documents(request.Body.DocumentIDs);
            documents.ForEach(d => d.ExpiredTime = request.Body.ExpiredTime);
            return One(documents.Count > 0);
        }

        /// <summary>The instances that the user started (all of them when no user is given).</summary>
        public GetStartedDocumenttWorkflowInstanceListResponse GetStartedDocumenttWorkflowInstanceList(GetStartedDocumenttWorkflowInstanceListRequest request)
        {
            var c = request.Body;
            var rows = store.Rows<WorkflowInstanceInfo>().Where(i => c.UserID == null || i.StartByName == UserName(c.UserID.Value)).ToList();
            return new GetStartedDocumenttWorkflowInstanceListResponse { Body = new GetStartedDocumenttWorkflowInstanceListResponse.GetStartedDocumenttWorkflowInstanceListBody { Result = KMStore.Page(rows, c.PageIndex, c.PageSize), TotalCount = rows.Count } };
        }

        /// <summary>The work items still waiting for approval.</summary>
        public GetApprovingDocumentWorkItemListResponse GetApprovingDocumentWorkItemList(GetApprovingDocumentWorkItemListRequest request)
        {
            var c = request.Body;
            var rows = store.Rows<WorkItemInstanceInfo>().Where(w => w.EndTime == null).ToList();
            return new GetApprovingDocumentWorkItemListResponse { Body = new GetApprovingDocumentWorkItemListResponse.GetApprovingDocumentWorkItemListBody { Result = KMStore.Page(rows, c.PageIndex, c.PageSize), TotalCount = rows.Count } };
        }

        /// <summary>The work items that the user approved (or anyone, when no user is given).</summary>
        public GetApprovedDocumentWorkItemListResponse GetApprovedDocumentWorkItemList(GetApprovedDocumentWorkItemListRequest request)
        {
            var c = request.Body;
            var rows = store.Rows<WorkItemInstanceInfo>().Where(w => w.EndTime != null && (c.UserID == null || w.FinishByName == UserName(c.UserID.Value))).ToList();
            return new GetApprovedDocumentWorkItemListResponse { Body = new GetApprovedDocumentWorkItemListResponse.GetApprovedDocumentWorkItemListBody { Result = KMStore.Page(rows, c.PageIndex, c.PageSize), TotalCount = rows.Count } };
        }

        public ManyResponse<DocumentFlowApproveLogInfo> GetDocumentFlowApproveLogList(Request<GetDocumentFlowApproveLogListCriteria> request)
        {
            return Many(store.Rows<DocumentFlowApproveLogInfo>().Where(l => l.WorkflowInstanceID == request.Body.WorkflowInstanceID).OrderBy(l => l.ApproveTime), 0, 0);
        }

        List<DocumentInfo> Documents(Guid[] ids)
        {
            return store.Rows<DocumentInfo>().Where(d => (ids ?? new Guid[0]).Contains(d.ID)).ToList();
        }

        void Publish(DocumentInfo document, Guid publishByID)
        {
            document.State = DocumentState.Published;
            document.PublishByID = publishByID;
            document.PublishByName = UserName(publishByID);
            document.PublishTime = DateTime.Now;
        }
    }
}
