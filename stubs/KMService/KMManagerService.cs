// Stand-in for the KM server's IKMManagerService and IHomePageService (not in the code): cabinets,
// folders, the dictionary tree and the navigation tree in the in-memory store, and a full-text
// search over the stored documents.
using System;
using System.Collections.Generic;
using System.Linq;
using BRARORIA.KM.Core.Enum;
using BRARORIA.KM.Service.Contracts;
using BRARORIA.KM.Service.Criterias;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Messages;

namespace KMService
{
    public partial class KMService : IKMManagerService, IHomePageService
    {
        public ManyResponse<CabinetInfo> GetCabinetList(Request<GetCabinetListCriteria> request)
        {
            var c = request.Body;
            return Many(store.Rows<CabinetInfo>().Where(r => (c.Name == null || r.Name.Contains(c.Name)) && (c.IsValid == null || r.IsValid == c.IsValid)), 0, 0);
        }

        public Response<CabinetInfo> GetCabinetInfo(Request<GetCabinetInfoCriteria> request)
        {
            return One(store.Find<CabinetInfo>(request.Body.ID));
        }

        public Response<Guid> SaveCabinetInfo(Request<CabinetInfo> request)
        {
            return One(store.Save(request.Body));
        }

        public Response<bool> SetCabinetState(Request<SetStateInfo> request)
        {
            return One(store.SetState<CabinetInfo>(request.Body));
        }

        /// <summary>The folders under ParentID (the top ones when it is null): its children, or all its descendants.</summary>
        public ManyResponse<FolderInfo> GetFolderList(Request<GetFolderListCriteria> request)
        {
            var c = request.Body;
            return Many(store.Rows<FolderInfo>().Where(f => store.Under(f, c.ParentID, c.IncludeDescendants, r => r.ParentID) && (c.Name == null || f.Name.Contains(c.Name)) && (c.IsValid == null || f.IsValid == c.IsValid)), 0, 0);
        }

        public Response<FolderInfo> GetFolderInfo(Request<GetFolderInfoCriteria> request)
        {
            return One(store.Find<FolderInfo>(request.Body.ID));
        }

        public Response<Guid> SaveFolderInfo(Request<FolderInfo> request)
        {
            return One(store.Save(request.Body));
        }

        public Response<bool> SetFolderState(Request<SetStateInfo> request)
        {
            return One(store.SetState<FolderInfo>(request.Body));
        }

        public GetDictionaryTreeListResponse GetDictionaryTreeList(GetDictionaryTreeListRequest request)
        {
            var c = request.Body;
            var rows = store.Rows<DictionaryTreeInfo>().Where(d => (c.Type == null || d.Type == c.Type) && store.Under(d, c.ParentID, c.IncludeDescendants, r => r.ParentID)
                && (c.Name == null || d.Value.Contains(c.Name))).ToList();
            return new GetDictionaryTreeListResponse { Body = new GetDictionaryTreeListResponse.GetDictionaryTreeListBody { Result = rows, TotalCount = rows.Count } };
        }

        /// <summary>Documents (all but deleted ones) whose title, label or content holds the key,
        /// narrowed by the senior options that are set.</summary>
        public FullTextSearchResponse FullTextSearch(FullTextSearchRequest request)
        {
            var c = request.Body;
            var o = c.SeniorOption ?? new FullTextSearchSeniorOption();
            Func<string, string, bool> has = (text, part) => part == null || (text ?? "").Contains(part);
            var found = store.Rows<DocumentInfo>().Where(d => d.State != DocumentState.Deleted && (has(d.Title, c.Key) || has(d.Lable, c.Key) || has(d.Content, c.Key))
                && has(d.Title, o.Title) && has(d.Lable, o.Lable) && has(d.DepartmentName, o.Department) && has(d.PublishByName, o.PublishBy)
                && (o.FolderID == null || d.FolderID == o.FolderID) && (o.CategraryID == null || d.CategaryID == o.CategraryID)
                && (o.PublishTimeFrom == null || d.PublishTime >= o.PublishTimeFrom) && (o.PublishTimeTo == null || d.PublishTime <= o.PublishTimeTo)).ToList();
            var page = KMStore.Page(found, c.PageIndex, c.PageSize).Select(d => new ResultInfo
            {
                ID = d.ID.ToString(), Path = d.Path, Title = d.Title, KeyWord = c.Key, Department = d.DepartmentName, PublishBy = d.PublishByName,
                Summary = d.Content == null || d.Content.Length <= 200 ? d.Content : d.Content.Substring(0, 200), PublishTime = d.PublishTime?.ToString("yyyy-MM-dd HH:mm")
            }).ToList();
            return new FullTextSearchResponse { Body = new FullTextSearchResponse.FullTextSearchBody { Result = page, TotalCount = found.Count } };
        }

        /// <summary>The nodes under ParentID (the roots when it is null), with their children when asked.</summary>
        public NavigationTreeResponse GetNavigationTree(NavigationTreeRequest request)
        {
            var c = request.Body;
            var nodes = store.Rows<NavigationTreeNodeInfo>();
            Func<Guid?, List<NavigationTreeNodeInfo>> under = null;
            under = parent => nodes.Where(n => n.ParentID == parent).Select(n =>
            {
                n.HasChild = nodes.Any(child => child.ParentID == n.ID);
                n.Childs = c.IncludeDescendants == true ? under(n.ID) : null;
                return n;
            }).ToList();
            return new NavigationTreeResponse { Body = new NavigationTreeBody { Results = under(c.ParentID) } };
        }
    }
}
