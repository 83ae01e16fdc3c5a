using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.ServiceModel.Web;
using BRARORIA.KM.Core.Permission;
using BRARORIA.KM.Service.Messages;

namespace BRARORIA.KM.Service.Contracts
{
    /// <summary>
    /// 权限管理服务契约接口
    /// </summary>
    [ServiceContract(Name = "IPermissionService")]
    public interface IPermissionService
    {
        /// <summary>
        /// 获取组织机构列表
        /// </summary>
        /// <param name="request">请求参数实体,Body为机构所属的层级ID</param>
        /// <returns></returns>
        [OperationContract(Name = "GetOrganizationList")]
        GetOrganizationListResponse GetOrganizationList(GetOrganizationListRequest request);

        /// <summary>
        /// 根据机构ID获取所属机构的职位信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetOrganizationPositionList")]
        GetOrganizationPositionListResponse GetOrganizationPositionList(GetOrganizationPositionListRequest request);

        /// <summary>
        /// 根据机构ID获取所属机构的职位及职位对应的用户列表信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetOrganizationPositionUserList")]
        GetOrganizationPositionUserListResponse GetOrganizationPositionUserList(GetOrganizationPositionUserListRequest request);

        /// <summary>
        /// 获取用户信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetUserInfo")]
        GetUserInfoResponse GetUserInfo(GetUserInfoRequest request);

        /// <summary>
        /// 获取用户的职位列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetUserPositionList")]
        Response<List<UserPositionInfo>> GetUserPositionList(Request<Guid> request);

        /// <summary>
        /// 校验用户信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "CheckUser")]
        Response<UserInfo> CheckUser(Request<CheckingUserInfo> request);

        /// <summary>
        /// 获取组织机构信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetOrganizationInfo")]
        GetOrganizationInfoResponse GetOrganizationInfo(GetOrganizationInfoRequest request);

        /// <summary>
        /// 获取职务信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetJobInfo")]
        GetJobInfoResponse GetJobInfo(GetJobInfoRequest request);

        /// <summary>
        /// 授权
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "SaveOwnershipResourceInfo")]
        SaveOwnershipResourceInfoResponse SaveOwnershipResourceInfo(SaveOwnershipResourceInfoRequest request);

        /// <summary>
        /// 取消授权
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "RemoveOwnershipResourceInfo")]
        RemoveOwnershipResourceInfoResponse RemoveOwnershipResourceInfo(RemoveOwnershipResourceInfoRequest request);

        /// <summary>
        /// 获取授权列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetOwnershipResourceList")]
        GetOwnershipResourceListResponse GetOwnershipResourceList(GetOwnershipResourceListRequest request);

        /// <summary>
        /// 判断是否拥有权限
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "HasPermission")]
        HasPermissionResponse HasPermission(HasPermissionRequest request);

        /// <summary>
        /// 获取授权列表(一对多)
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetPermissionList")]
        GetPermissionListResponse GetPermissionList(GetPermissionListRequest request);
    }
}
