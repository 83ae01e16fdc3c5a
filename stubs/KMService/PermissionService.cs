// Stand-in for the KM server's IPermissionService (not in the code): organisations, positions,
// users, jobs and permissions that the host's caller stores, and the ownership entries (grants)
// that SaveOwnershipResourceInfo stores per resource.
using System;
using System.Collections.Generic;
using System.Linq;
using BRARORIA.KM.Core.Permission;
using BRARORIA.KM.Service.Contracts;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Messages;

namespace KMService
{
    public partial class KMService : IPermissionService
    {
        public GetOrganizationListResponse GetOrganizationList(GetOrganizationListRequest request)
        {
            var c = request.Body;
            return new GetOrganizationListResponse { Body = new GetOrganizationListResponse.GetOrganizationListBody { Results = store.Rows<OrganizationInfo>()
                .Where(o => store.Under(o, c.ParentID, c.IncludeDescendants, r => r.ParentID) && (c.Name == null || o.Name.Contains(c.Name))).ToList() } };
        }

        public GetOrganizationPositionListResponse GetOrganizationPositionList(GetOrganizationPositionListRequest request)
        {
            var c = request.Body;
            return new GetOrganizationPositionListResponse { Body = new GetOrganizationPositionListResponse.GetOrganizationPositionListBody { Result = store.Rows<OrganizationPositionInfo>()
                .Where(o => store.Under(o, c.ParentID, c.IncludeDescendants, r => r.ParentID) && (c.Name == null || o.Name.Contains(c.Name))).ToList() } };
        }

        public GetOrganizationPositionUserListResponse GetOrganizationPositionUserList(GetOrganizationPositionUserListRequest request)
        {
            var c = request.Body;
            return new GetOrganizationPositionUserListResponse { Body = new GetOrganizationPositionUserListResponse.GetOrganizationPositionUserListBody { Result = store.Rows<OrganizationPositionUserInfo>()
                .Where(o => store.Under(o, c.ParentID, c.IncludeDescendants, r => r.ParentID) && (c.UserInfo == null || o.Name.Contains(c.UserInfo))).ToList() } };
        }

        public GetUserInfoResponse GetUserInfo(GetUserInfoRequest request)
        {
            return new GetUserInfoResponse { Body = WithPositions(store.Find<UserInfo>(request.Body.ID)) };
        }

        public Response<List<UserPositionInfo>> GetUserPositionList(Request<Guid> request)
        {
            return One(store.Rows<UserPositionInfo>().Where(p => p.UserID == request.Body).ToList());
        }

        /// <summary>The user whose code and password are among the stored credentials (UserInfo
        /// carries no password), or none.</summary>
        public Response<UserInfo> CheckUser(Request<CheckingUserInfo> request)
        {
            var c = request.Body;
            bool known = store.Rows<CheckingUserInfo>().Any(k => k.UserName == c.UserName && k.Password == c.Password);
            return One(known ? WithPositions(store.Rows<UserInfo>().Find(u => u.Code == c.UserName)) : null);
        }

        public GetOrganizationInfoResponse GetOrganizationInfo(GetOrganizationInfoRequest request)
        {
            return new GetOrganizationInfoResponse { Body = store.Find<OrganizationInfo>(request.Body.ID) };
        }

        public GetJobInfoResponse GetJobInfo(GetJobInfoRequest request)
        {
            return new GetJobInfoResponse { Body = store.Find<JobInfo>(request.Body.ID) };
        }

        /// <summary>Replaces the grants of the resource with the given ones.</summary>
        public SaveOwnershipResourceInfoResponse SaveOwnershipResourceInfo(SaveOwnershipResourceInfoRequest request)
        {
            var b = request.Body;
            store.Rows<OwnershipResourceInfo>().RemoveAll(o => o.ResourceID == b.ResourceID);
            foreach (var grant in b.OwnershipResources)
            {
                grant.ResourceID = b.ResourceID;
                grant.AddUserID = b.SaveByID;
                grant.AddTime = DateTime.Now;
                Guid id = store.Save(grant);
                foreach (var p in grant.Permissions ?? new List<OwnershipResourceInfo.OwnershipResourcePermissionInfo>())
                {
                    p.OwnershipResourceId = id;
                }
            }
            return new SaveOwnershipResourceInfoResponse { Body = new SaveOwnershipResourceInfoResponse.SaveOwnershipResourceInfoBody { Result = true } };
        }

        public RemoveOwnershipResourceInfoResponse RemoveOwnershipResourceInfo(RemoveOwnershipResourceInfoRequest request)
        {
            return new RemoveOwnershipResourceInfoResponse { Body = new RemoveOwnershipResourceInfoResponse.RemoveOwnershipResourceInfoBody { Result = store.Remove<OwnershipResourceInfo>(request.Body.ID) } };
        }

        public GetOwnershipResourceListResponse GetOwnershipResourceList(GetOwnershipResourceListRequest request)
        {
            var c = request.Body;
            return new GetOwnershipResourceListResponse { Body = new GetOwnershipResourceListResponse.GetOwnershipResourceListBody { Result = store.Rows<OwnershipResourceInfo>()
                .Where(o => o.ResourceID == c.ResourceID && (c.UserID == null || o.OwnershipID == c.UserID)).ToList() } };
        }

        /// <summary>The owner has every permission; else a grant to the user, one of the user's
        /// positions or posts, or the user's department decides, by its reject flags.</summary>
        public HasPermissionResponse HasPermission(HasPermissionRequest request)
        {
            var b = request.Body;
            var positions = store.Rows<UserPositionInfo>().Where(p => p.UserID == b.UserID).ToList();
            var grants = store.Rows<OwnershipResourceInfo>().Where(o => o.ResourceID == b.ResourceID && (o.OwnershipID == b.UserID
                || positions.Any(p => o.OwnershipID == p.PositionID || o.OwnershipID == p.PostID || o.OwnershipID == p.DeptID))).ToList();
            var isRejected = grants.SelectMany(o => o.Permissions ?? new List<OwnershipResourceInfo.OwnershipResourcePermissionInfo>())
                .Where(p => p.PermissionName == b.Permission).Select(p => p.IsReject ?? p.IsRejectForInherit).FirstOrDefault(f => f != null);
            bool result = grants.Any(o => o.IsOwner && o.OwnershipID == b.UserID) || isRejected == false;
            return new HasPermissionResponse { Body = new HasPermissionResponse.HasPermissionBody { Result = result } };
        }

        public GetPermissionListResponse GetPermissionList(GetPermissionListRequest request)
        {
            var c = request.Body;
            return new GetPermissionListResponse { Body = new GetPermissionListResponse.GetPermissionListBody { Result = store.Rows<PermissionInfo>()
                .Where(p => p.Type == c.Type && (c.IsValid == null || p.IsValid == c.IsValid)).ToList() } };
        }

        UserInfo WithPositions(UserInfo user)
        {
            if (user != null)
            {
                user.UserPositions = store.Rows<UserPositionInfo>().Where(p => p.UserID == user.ID).ToList();
            }
            return user;
        }
    }
}
