/*
 * WCF client proxies for the permission and home-page services. Most IPermissionService members
 * pass the request unchanged to the ClientBase channel, but HasPermission is answered on the
 * client. It opens a second PermissionServiceClient to fetch the resource's ownership entries and
 * the user's positions, caches both, closes that proxy, and then walks the entries to decide. The
 * ownership cache belongs to each client instance, while the position cache is static, shared by
 * all instances and guarded by a lock. The static CloseProxy helper is also used by
 * DocumentPageManager to shut down proxies after a call.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using BRARORIA.KM.Core.Enum;
using BRARORIA.KM.Core.Permission;
using BRARORIA.KM.Service.Contracts;
using BRARORIA.KM.Service.Criterias;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Messages;

namespace BRARORIA.KM.Service.ServiceProxy
{
    /// <summary>
    /// Being both a ClientBase and an IPermissionService, it answers HasPermission locally through
    /// its caches and forwards every other contract member.
    /// </summary>
    class PermissionServiceClient : ClientBase<IPermissionService>, IPermissionService
    {
		/// <summary>
		/// Cached positions per user ID, shared by every instance for the life of the application
		/// domain. Reads and writes lock on the dictionary itself. Entries are never refreshed or
		/// removed, so position changes made on the server later are not seen.
		/// </summary>
		private static Dictionary<Guid, List<UserPositionInfo>> userPositions = new Dictionary<Guid,List<UserPositionInfo>>();
        /// <summary>
        /// Ownership entries per resource ID for this instance only, with no lock. A stored
        /// response, even a null one, is reused for every later check on that resource.
        /// </summary>
        private Dictionary<Guid,GetOwnershipResourceListResponse> ownershipResourceListResponses = new Dictionary<Guid,GetOwnershipResourceListResponse>();

        /// <summary>
        /// The constructors pass their arguments to ClientBase, which builds the channel from the
        /// default or named endpoint configuration, an address, or a binding.
        /// </summary>
        public PermissionServiceClient()
        { 

        }

        public PermissionServiceClient(string endpointConfigurationName) 
            : base(endpointConfigurationName)
        { 

        }

        public PermissionServiceClient(string endpointConfigurationName, string remoteAddress) 
            : base(endpointConfigurationName, remoteAddress)
        { 

        }

        public PermissionServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)  
            : base(endpointConfigurationName, remoteAddress)
        { 

        }

        public PermissionServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress) 
            : base(binding, remoteAddress)
        { 

        }

        #region IPermissionService 成员

        /// <summary>
        /// Members in this region other than HasPermission send the request straight to the service
        /// channel and return its response.
        /// </summary>
        public GetOrganizationListResponse GetOrganizationList(GetOrganizationListRequest request)
        {
            return base.Channel.GetOrganizationList(request);
        }

        public GetOrganizationPositionListResponse GetOrganizationPositionList(GetOrganizationPositionListRequest request)
        {
            return base.Channel.GetOrganizationPositionList(request);
        }

        public GetOrganizationPositionUserListResponse GetOrganizationPositionUserList(GetOrganizationPositionUserListRequest request)
        {
			return base.Channel.GetOrganizationPositionUserList(request);
        }

        public GetUserInfoResponse GetUserInfo(GetUserInfoRequest request)
        {
			return base.Channel.GetUserInfo(request);
        }

        public Response<List<UserPositionInfo>> GetUserPositionList(Request<Guid> request)
        {
            return base.Channel.GetUserPositionList(request);
        }

        public GetOrganizationInfoResponse GetOrganizationInfo(GetOrganizationInfoRequest request)
        {
            return base.Channel.GetOrganizationInfo(request);
        }

        public GetJobInfoResponse GetJobInfo(GetJobInfoRequest request)
        {
            return base.Channel.GetJobInfo(request);
        }

        public SaveOwnershipResourceInfoResponse SaveOwnershipResourceInfo(SaveOwnershipResourceInfoRequest request)
        {
            return base.Channel.SaveOwnershipResourceInfo(request);
        }

        public RemoveOwnershipResourceInfoResponse RemoveOwnershipResourceInfo(RemoveOwnershipResourceInfoRequest request)
        {
            return base.Channel.RemoveOwnershipResourceInfo(request);
        }

        /// <summary>
        /// HasPermission calls this member on its helper proxy, not on the current instance.
        /// </summary>
        public GetOwnershipResourceListResponse GetOwnershipResourceList(GetOwnershipResourceListRequest request)
        {
            return base.Channel.GetOwnershipResourceList(request);
        }

        public HasPermissionResponse HasPermission(HasPermissionRequest request)
        {
            // A separate proxy makes the remote calls, so this instance's own channel is not used
            // here. The finally block below closes that proxy whether or not a call throws.
            var proxy = new PermissionServiceClient();
            GetOwnershipResourceListResponse responseForOwnershipResourceList;
            // Only ResourceID, UserID and Permission are read from the request body.
            Guid objectID = request.Body.ResourceID;
            List<UserPositionInfo> positions = new List<UserPositionInfo>();
            Guid userID = request.Body.UserID;
            try
            {
                // A cache hit skips the remote call; on a miss the response is stored before it is
                // used.
                if (ownershipResourceListResponses.ContainsKey(objectID))
                {
                    responseForOwnershipResourceList = ownershipResourceListResponses[objectID];
                }
                else
                {
                    GetOwnershipResourceListRequest requestForOwnershipResourceList = new GetOwnershipResourceListRequest();
                    requestForOwnershipResourceList.Body = new GetOwnershipResourceListCriteria { ResourceID = objectID };
                    responseForOwnershipResourceList = proxy.GetOwnershipResourceList(requestForOwnershipResourceList);
                    ownershipResourceListResponses.Add(objectID, responseForOwnershipResourceList);
                }

                List<UserPositionInfo> cachedPositions;
                bool isCached;
                // The lock covers only the lookup and the later write, not the remote call, so two
                // concurrent misses for one user may both fetch. The indexer assignment lets the
                // second overwrite the first instead of throwing on a duplicate key.
                lock (userPositions)
                {
                    isCached = userPositions.TryGetValue(userID, out cachedPositions);
                }
                if (isCached)
                {
                    positions = cachedPositions;
                }
                else
                {
                    Request<Guid> userPositionListRequest = new Request<Guid>();
                    userPositionListRequest.Body = userID;
                    Response<List<UserPositionInfo>> userPositionListResponse = proxy.GetUserPositionList(userPositionListRequest);
                    // A missing response or body leaves positions empty and is not cached, so the
                    // next check tries again.
                    if (userPositionListResponse != null && userPositionListResponse.Body != null)
                    {
                        lock (userPositions)
                        {
                            userPositions[userID] = userPositionListResponse.Body;
                        }
                        positions = userPositionListResponse.Body;
                    }
                }
            }
            finally
            {
                CloseProxy(proxy);
            }

            // Default result when nothing below decides.
            bool hasPermission = false;
            if (responseForOwnershipResourceList != null)
            {
                // Entries are checked in the order returned, and the first deciding match returns
                // at once. An earlier entry's rule therefore overrides any later entry.
                foreach (OwnershipResourceInfo info in responseForOwnershipResourceList.Body.Result)
                {
                    // An owner entry for the user grants access without looking at permissions,
                    // but only when it is reached; a deciding position match in an earlier entry
                    // returns first.
                    if (info.IsOwner && info.OwnershipID == request.Body.UserID)
                    {
                        hasPermission = true;
                        return new HasPermissionResponse { Body = new HasPermissionResponse.HasPermissionBody { Result = hasPermission} };
                    }
                    // For each of the user's positions the entry is matched by user ID, then
                    // position ID, then post ID, then organization name. Because of the else-if
                    // chain, only the first kind that matches is tried for a given position.
                    foreach (UserPositionInfo up in positions)
                    {
                        if (info.OwnershipID == up.UserID)
                        {
                            // Only a permission whose name equals the requested one counts. An
                            // explicit IsReject decides first, otherwise IsRejectForInherit does:
                            // IsReject null with IsRejectForInherit true gives false. With neither
                            // set, the search continues.
                            foreach (OwnershipResourceInfo.OwnershipResourcePermissionInfo op in info.Permissions)
                            {
                                if (op.PermissionName.Equals(request.Body.Permission))
                                {
                                    if (op.IsReject.HasValue)
                                    {
                                        hasPermission = !op.IsReject.Value;
                                        return new HasPermissionResponse
                                        {
                                            Body = new HasPermissionResponse.HasPermissionBody
                                            {
                                                Result = hasPermission
                                            }
                                        };
                                    }
                                    else if (op.IsRejectForInherit.HasValue)
                                    {
                                        hasPermission = !op.IsRejectForInherit.Value;
                                        return new HasPermissionResponse
                                        {
                                            Body = new HasPermissionResponse.HasPermissionBody
                                            {
                                                Result = hasPermission
                                            }
                                        };
                                    }
                                }
                            }
                        }
                        else if (info.OwnershipID == up.PositionID)
                        {
                            // Same decision rule as for a direct user match, applied to a position
                            // match.
                            foreach (OwnershipResourceInfo.OwnershipResourcePermissionInfo op in info.Permissions)
                            {
                                if (op.PermissionName.Equals(request.Body.Permission))
                                {
                                    if (op.IsReject.HasValue)
                                    {
                                        hasPermission = !op.IsReject.Value;
                                        return new HasPermissionResponse
                                        {
                                            Body = new HasPermissionResponse.HasPermissionBody
                                            {
                                                Result = hasPermission
                                            }
                                        };
                                    }
                                    else if (op.IsRejectForInherit.HasValue)
                                    {
                                        hasPermission = !op.IsRejectForInherit.Value;
                                        return new HasPermissionResponse
                                        {
                                            Body = new HasPermissionResponse.HasPermissionBody
                                            {
                                                Result = hasPermission
                                            }
                                        };
                                    }
                                }
                            }
                        }
                        else if (info.OwnershipID == up.PostID)
                        {
                            // Same decision rule again, applied to a post match.
                            foreach (OwnershipResourceInfo.OwnershipResourcePermissionInfo op in info.Permissions)
                            {
                                if (op.PermissionName.Equals(request.Body.Permission))
                                {
                                    if (op.IsReject.HasValue)
                                    {
                                        hasPermission = !op.IsReject.Value;
                                        return new HasPermissionResponse
                                        {
                                            Body = new HasPermissionResponse.HasPermissionBody
                                            {
                                                Result = hasPermission
                                            }
                                        };
                                    }
                                    else if (op.IsRejectForInherit.HasValue)
                                    {
                                        hasPermission = !op.IsRejectForInherit.Value;
                                        return new HasPermissionResponse
                                        {
                                            Body = new HasPermissionResponse.HasPermissionBody
                                            {
                                                Result = hasPermission
                                            }
                                        };
                                    }
                                }
                            }
                        }
                        else if (info.OwnershipType == OwnerType.Organization)
                        {
                            // Organization entries match by substring: the entry matches when the
                            // position's DeptFullName contains the entry's OwnershipName anywhere.
                            if (up.DeptFullName.Contains(info.OwnershipName))
                            {
                                foreach (OwnershipResourceInfo.OwnershipResourcePermissionInfo op in info.Permissions)
                                {
                                    if (op.PermissionName.Equals(request.Body.Permission))
                                    {
                                        if (op.IsReject.HasValue)
                                        {
                                            hasPermission = !op.IsReject.Value;
                                            return new HasPermissionResponse
                                            {
                                                Body = new HasPermissionResponse.HasPermissionBody
                                                {
                                                    Result = hasPermission
                                                }
                                            };
                                        }
                                        else if (op.IsRejectForInherit.HasValue)
                                        {
                                            hasPermission = !op.IsRejectForInherit.Value;
                                            return new HasPermissionResponse
                                            {
                                                Body = new HasPermissionResponse.HasPermissionBody
                                                {
                                                    Result = hasPermission
                                                }
                                            };
                                        }
                                    }
                                }
                            }
                        }
                    }
                }
            }
            // Reached when no entry decides, including a null ownership response, an empty list,
            // or a user with no positions, and the result is then false.
            return new HasPermissionResponse { Body = new HasPermissionResponse.HasPermissionBody { Result = hasPermission} };
        }

        internal static void CloseProxy(ICommunicationObject proxy)
        {
            // Close on a faulted channel would throw, so the channel is aborted straight away.
            if (proxy.State == CommunicationState.Faulted)
            {
                proxy.Abort();
                return;
            }
            // Communication and timeout errors from Close fall back to Abort so the channel is
            // still torn down. Any other exception propagates to the caller.
            try
            {
                proxy.Close();
            }
            catch (CommunicationException)
            {
                proxy.Abort();
            }
            catch (TimeoutException)
            {
                proxy.Abort();
            }
        }

        /// <summary>
        /// Forwarded unchanged, like the other contract members.
        /// </summary>
        public GetPermissionListResponse GetPermissionList(GetPermissionListRequest request)
        {
            return base.Channel.GetPermissionList(request);
        }

        public Response<UserInfo> CheckUser(Request<CheckingUserInfo> request)
        {
            return base.Channel.CheckUser(request);
        }

        #endregion
    }

    /// <summary>
    /// Pass-through client for the home-page service: each call goes straight to the channel with
    /// no caching and no client-side logic.
    /// </summary>
    class HomePageServiceClient : ClientBase<IHomePageService>, IHomePageService
    {
        public HomePageServiceClient()
        {

        }

        public HomePageServiceClient(string endpointConfigurationName)
            : base(endpointConfigurationName)
        {

        }

        public HomePageServiceClient(string endpointConfigurationName, string remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {

        }

        public HomePageServiceClient(string endpointConfigurationName, EndpointAddress remoteAddress)
            : base(endpointConfigurationName, remoteAddress)
        {

        }

        public HomePageServiceClient(System.ServiceModel.Channels.Binding binding, EndpointAddress remoteAddress)
            : base(binding, remoteAddress)
        {

        }


        public FullTextSearchResponse FullTextSearch(FullTextSearchRequest request)
        {
            return base.Channel.FullTextSearch(request);
        }

        public NavigationTreeResponse GetNavigationTree(NavigationTreeRequest request)
        {
            return base.Channel.GetNavigationTree(request);
        }
    }
}
