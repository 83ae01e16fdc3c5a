using System;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Criterias;
using System.ServiceModel;
using System.ServiceModel.Web;
using BRARORIA.KM.Service.Messages;

namespace BRARORIA.KM.Service.Contracts
{
    /// <summary>
    /// 积分管理服务契约接口
    /// </summary>
    [ServiceContract(Name = "IUserScoreService")]
    public interface IUserScoreService
    {
        #region 奖品接口
        /// <summary>
        /// 获取奖品列表
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetPrizeList")]
        ManyResponse<PrizeInfo> GetPrizeList(Request<GetPrizeListCriteria> request);

        /// <summary>
        /// 保存奖品信息
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns>保存的奖品ID</returns>
        [OperationContract(Name = "SavePrizeInfo")]
        Response<Guid> SavePrizeInfo(Request<PrizeInfo> request);

        /// <summary>
        /// 设置奖品状态
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns></returns>
        [OperationContract(Name = "SetPrizeState")]
        Response<bool> SetPrizeState(Request<SetStateInfo> request);
        #endregion

        #region 奖品兑换接口
        /// <summary>
        /// 获取奖品兑换列表
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetPrizeExchangeList")]
        ManyResponse<PrizeExchangeInfo> GetPrizeExchangeList(Request<GetPrizeExchangeListCriteria> request);

        /// <summary>
        /// 保存奖品兑换信息
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns>保存的奖品兑换ID</returns>
        [OperationContract(Name = "SavePrizeExchangeInfo")]
        Response<Guid> SavePrizeExchangeInfo(Request<PrizeExchangeInfo> request);

        /// <summary>
        /// 设置兑换奖品状态
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns></returns>
        [OperationContract(Name = "SetPrizeExchangeState")]
        Response<bool> SetPrizeExchangeState(Request<SetPrizeExchangeStateInfo> request);
        #endregion

        #region 积分功能接口
        /// <summary>
        /// 获取积分功能列表
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetScoreFunctionList")]
        ManyResponse<ScoreFunctionInfo> GetScoreFunctionList(Request<GetScoreFunctionListCriteria> request);

        /// <summary>
        /// 保存积分功能信息
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns>保存的积分功能ID</returns>
        [OperationContract(Name = "SaveScoreFunctionInfo")]
        Response<Guid> SaveScoreFunctionInfo(Request<ScoreFunctionInfo> request);

        /// <summary>
        /// 设置积分功能状态
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns></returns>
        [OperationContract(Name = "SetScoreFunctionState")]
        Response<bool> SetScoreFunctionState(Request<SetStateInfo> request);
        #endregion

        #region 积分级别接口
        /// <summary>
        /// 获取积分级别列表
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetScoreLevelList")]
        ManyResponse<ScoreLevelInfo> GetScoreLevelList(Request<GetScoreLevelListCriteria> request);

        /// <summary>
        /// 保存积分级别信息
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns>保存的积分级别ID</returns>
        [OperationContract(Name = "SaveScoreLeveInfo")]
        Response<Guid> SaveScoreLeveInfo(Request<ScoreLevelInfo> request);

        /// <summary>
        /// 设置积分级别状态
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns></returns>
        [OperationContract(Name = "SetScoreLeveState")]
        Response<bool> SetScoreLeveState(Request<SetStateInfo> request);
        #endregion

        #region 用户积分接口
        /// <summary>
        /// 获取用户积分列表
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetUserScorelList")]
        ManyResponse<UserScoreInfo> GetUserScorelList(Request<GetUserScoreListCriteria> request);

        /// <summary>
        /// 保存用户积分信息
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns>保存的用户积分ID</returns>
        [OperationContract(Name = "SaveUserScoreInfo")]
        Response<Guid> SaveUserScoreInfo(Request<UserScoreInfo> request);

        /// <summary>
        /// 设置用户积分状态
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns></returns>
        [OperationContract(Name = "SetUserScoreState")]
        Response<bool> SetUserScoreState(Request<SetStateInfo> request);

        /// <summary>
        /// 获取用户积分统计列表
        /// </summary>
        /// <param name="request">请求体</param>
        /// <returns></returns>
        [OperationContract(Name = "GetUserScoreTotal")]
        Response<GetUserScoreTotalBody> GetUserScoreTotal(Request<GetUserScoreTotalListCriteria> request);
        #endregion
    }
}
