/*
 * Acts as the client-side WCF proxy for the user score contract, covering prizes, prize exchanges,
 * scoring functions, score levels and per-user scores. Every method passes its request unchanged
 * to the ClientBase channel and returns the service's reply. It has no caching and no validation
 * of its own.
 */
using System;

using System.ServiceModel;
using System.ServiceModel.Activation;
using System.ServiceModel.Channels;
using BRARORIA.KM.Service.Contracts;
using BRARORIA.KM.Service.Messages;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Criterias;
namespace BRARORIA.KM.Service.ServiceProxy
{
    /// <summary>
    /// No constructors are declared, so only the implicit parameterless one exists, and the
    /// endpoint must come from configuration.
    /// </summary>
    [AspNetCompatibilityRequirements(RequirementsMode = AspNetCompatibilityRequirementsMode.Allowed)]
    [ServiceBehavior(AddressFilterMode = AddressFilterMode.Any, Namespace = "http://www.services.example")]
    public class UserScoreServiceClient : ClientBase<IUserScoreService>, IUserScoreService
    {   
        #region 奖品管理

        /// <summary>
        /// Each group follows one pattern: a criteria-based list, a save that returns a Guid, and a
        /// state change that returns a bool.
        /// </summary>
        public ManyResponse<PrizeInfo> GetPrizeList(Request<GetPrizeListCriteria> request)
        {
            return base.Channel.GetPrizeList(request);
        }

        /// <summary>
        /// The Guid in the response comes from the service, and this proxy does not inspect it.
        /// </summary>
        public Response<Guid> SavePrizeInfo(Request<PrizeInfo> request)
        {
            return base.Channel.SavePrizeInfo(request);
        }

        /// <summary>
        /// Takes the shared SetStateInfo type that is also used by the function, level and user
        /// score state calls.
        /// </summary>
        public Response<bool> SetPrizeState(Request<SetStateInfo> request)
        {
            return base.Channel.SetPrizeState(request);
        }

        #endregion

        #region 兑换管理

        public ManyResponse<PrizeExchangeInfo> GetPrizeExchangeList(Request<GetPrizeExchangeListCriteria> request)
        {
            return base.Channel.GetPrizeExchangeList(request);
        }

        public Response<Guid> SavePrizeExchangeInfo(Request<PrizeExchangeInfo> request)
        {
            return base.Channel.SavePrizeExchangeInfo(request);
        }

        /// <summary>
        /// This is the only state call in this class with its own payload type,
        /// SetPrizeExchangeStateInfo, instead of the shared SetStateInfo.
        /// </summary>
        public Response<bool> SetPrizeExchangeState(Request<SetPrizeExchangeStateInfo> request)
        {
            return base.Channel.SetPrizeExchangeState(request);
        }

        #endregion

        #region 积分方式设置

        public ManyResponse<ScoreFunctionInfo> GetScoreFunctionList(Request<GetScoreFunctionListCriteria> request)
        {
            return base.Channel.GetScoreFunctionList(request);
        }

        public Response<Guid> SaveScoreFunctionInfo(Request<ScoreFunctionInfo> request)
        {
            return base.Channel.SaveScoreFunctionInfo(request);
        }

        public Response<bool> SetScoreFunctionState(Request<SetStateInfo> request)
        {
            return base.Channel.SetScoreFunctionState(request);
        }

        #endregion

        #region 积分等级管理

        /// <summary>
        /// Each call in the level group is a separate round trip with no local state.
        /// </summary>
        public ManyResponse<ScoreLevelInfo> GetScoreLevelList(Request<GetScoreLevelListCriteria> request)
        {
            return base.Channel.GetScoreLevelList(request);
        }

        /// <summary>
        /// The operation name is written as SaveScoreLeveInfo and must match the contract exactly.
        /// </summary>
        public Response<Guid> SaveScoreLeveInfo(Request<ScoreLevelInfo> request)
        {
            return base.Channel.SaveScoreLeveInfo(request);
        }

        public Response<bool> SetScoreLeveState(Request<SetStateInfo> request)
        {
            return base.Channel.SetScoreLeveState(request);
        }

        #endregion

        #region 用户积分管理

        /// <summary>
        /// The operation name is written as GetUserScorelList; renaming it here without renaming it
        /// in the contract would break the interface implementation.
        /// </summary>
        public ManyResponse<UserScoreInfo> GetUserScorelList(Request<GetUserScoreListCriteria> request)
        {
            return base.Channel.GetUserScorelList(request);
        }

        public Response<Guid> SaveUserScoreInfo(Request<UserScoreInfo> request)
        {
            return base.Channel.SaveUserScoreInfo(request);
        }

        public Response<bool> SetUserScoreState(Request<SetStateInfo> request)
        {
            return base.Channel.SetUserScoreState(request);
        }

        /// <summary>
        /// Unlike the other reads in this class, this returns a single GetUserScoreTotalBody in
        /// Response&lt;T&gt; rather than a ManyResponse collection.
        /// </summary>
        public Response<GetUserScoreTotalBody> GetUserScoreTotal(Request<GetUserScoreTotalListCriteria> request)
        {
            return base.Channel.GetUserScoreTotal(request);
        }

        #endregion         
	}

}
