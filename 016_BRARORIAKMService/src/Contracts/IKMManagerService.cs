using System;
using System.ServiceModel;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Criterias;
using System.ServiceModel.Web;
using BRARORIA.KM.Core.Permission;
using BRARORIA.KM.Service.Messages;

namespace BRARORIA.KM.Service.Contracts
{
    /// <summary>
    /// 知识管理服务契约接口
    /// </summary>
    [ServiceContract]
    public interface IKMManagerService
    {
        /// <summary>
        /// 根据查询条件分页查询文件柜数据集合
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetCabinetList")]
        ManyResponse<CabinetInfo> GetCabinetList(Request<GetCabinetListCriteria> request);

        /// <summary>
        /// 获取文件柜详细信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetCabinetInfo")]
        Response<CabinetInfo> GetCabinetInfo(Request<GetCabinetInfoCriteria> request);

        /// <summary>
        /// 保存文件柜信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "SaveCabinetInfo")]
        Response<Guid> SaveCabinetInfo(Request<CabinetInfo> request);

        /// <summary>
        /// 设置文件柜状态
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "SetCabinetState")]
        Response<bool> SetCabinetState(Request<SetStateInfo> request);

        /// <summary>
        /// 根据查询条件分页查询文件夹数据集合
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetFolderList")]
        ManyResponse<FolderInfo> GetFolderList(Request<GetFolderListCriteria> request);

        /// <summary>
        /// 获取文件夹详细信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetFolderInfo")]
        Response<FolderInfo> GetFolderInfo(Request<GetFolderInfoCriteria> request);

        /// <summary>
        /// 保存文件夹信息
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "SaveFolderInfo")]
        Response<Guid> SaveFolderInfo(Request<FolderInfo> request);

        /// <summary>
        /// 设置文件夹状态
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "SetFolderState")]
        Response<bool> SetFolderState(Request<SetStateInfo> request);

        /// <summary>
        /// 获取字典树列表
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", RequestFormat = WebMessageFormat.Json, ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetDictionaryTreeList")]
        GetDictionaryTreeListResponse GetDictionaryTreeList(GetDictionaryTreeListRequest request);
    }
}
