// Stand-in for the KM server's IUserScoreService (not in the code): prizes, prize exchanges, score
// functions, score levels and user scores in the in-memory store.
using System;
using System.Linq;
using BRARORIA.KM.Core.Enum;
using BRARORIA.KM.Core.Permission;
using BRARORIA.KM.Service.Contracts;
using BRARORIA.KM.Service.Criterias;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Service.Messages;

namespace KMService
{
    public partial class KMService : IUserScoreService
    {
        public ManyResponse<PrizeInfo> GetPrizeList(Request<GetPrizeListCriteria> request)
        {
            var c = request.Body;
            return Many(store.Rows<PrizeInfo>().Where(p => (c.Name == null || p.Name.Contains(c.Name)) && (c.IsValid == null || p.IsValid == c.IsValid)
                && (c.EffectiveTimeFrom == DateTime.MinValue || p.EffectiveTimeTo >= c.EffectiveTimeFrom)
                && (c.EffectiveTimeTo == DateTime.MinValue || p.EffectiveTimeFrom <= c.EffectiveTimeTo)), c.PageIndex, c.PageSize);
        }

        public Response<Guid> SavePrizeInfo(Request<PrizeInfo> request)
        {
            return One(store.Save(request.Body));
        }

        public Response<bool> SetPrizeState(Request<SetStateInfo> request)
        {
            return One(store.SetState<PrizeInfo>(request.Body));
        }

        public ManyResponse<PrizeExchangeInfo> GetPrizeExchangeList(Request<GetPrizeExchangeListCriteria> request)
        {
            var c = request.Body;
            return Many(store.Rows<PrizeExchangeInfo>().Where(e => (c.UserID == null || e.UserID == c.UserID) && (c.PrizeID == null || e.PrizeID == c.PrizeID)
                && (c.State == null || e.State == c.State) && (c.ExchangeTimeFrom == null || e.ExchangeTime >= c.ExchangeTimeFrom)
                && (c.ExchangeTimeTo == null || e.ExchangeTime <= c.ExchangeTimeTo)), c.PageIndex, c.PageSize);
        }

        public Response<Guid> SavePrizeExchangeInfo(Request<PrizeExchangeInfo> request)
        {
            return One(store.Save(request.Body));
        }

        public Response<bool> SetPrizeExchangeState(Request<SetPrizeExchangeStateInfo> request)
        {
            var s = request.Body;
            var exchange = store.Find<PrizeExchangeInfo>(s.ID);
            if (exchange != null)
            {
                exchange.State = s.State;
                exchange.ConfirmByID = s.SetByID;
                exchange.ConfirmByName = UserName(s.SetByID);
                exchange.ConfirmByRemark = s.Remark;
                exchange.ConfirmTime = DateTime.Now;
            }
            return One(exchange != null);
        }

        public ManyResponse<ScoreFunctionInfo> GetScoreFunctionList(Request<GetScoreFunctionListCriteria> request)
        {
            var c = request.Body;
            return Many(store.Rows<ScoreFunctionInfo>().Where(f => (c.Name == null || f.FunctionName.Contains(c.Name)) && (c.IsValid == null || f.IsValid == c.IsValid)), c.PageIndex, c.PageSize);
        }

        public Response<Guid> SaveScoreFunctionInfo(Request<ScoreFunctionInfo> request)
        {
            return One(store.Save(request.Body));
        }

        public Response<bool> SetScoreFunctionState(Request<SetStateInfo> request)
        {
            return One(store.SetState<ScoreFunctionInfo>(request.Body));
        }

        public ManyResponse<ScoreLevelInfo> GetScoreLevelList(Request<GetScoreLevelListCriteria> request)
        {
            var c = request.Body;
            return Many(store.Rows<ScoreLevelInfo>().Where(l => c.Name == null || l.Name.Contains(c.Name)).OrderBy(l => l.Level), c.PageIndex, c.PageSize);
        }

        public Response<Guid> SaveScoreLeveInfo(Request<ScoreLevelInfo> request)
        {
            return One(store.Save(request.Body));
        }

        public Response<bool> SetScoreLeveState(Request<SetStateInfo> request)
        {
            return One(store.SetState<ScoreLevelInfo>(request.Body));
        }

        public ManyResponse<UserScoreInfo> GetUserScorelList(Request<GetUserScoreListCriteria> request)
        {
            var c = request.Body;
            return Many(store.Rows<UserScoreInfo>().Where(s => s.UserID == c.UserID).OrderByDescending(s => s.ScoreTime), c.PageIndex, c.PageSize);
        }

        public Response<Guid> SaveUserScoreInfo(Request<UserScoreInfo> request)
        {
            return One(store.Save(request.Body));
        }

        public Response<bool> SetUserScoreState(Request<SetStateInfo> request)
        {
            return One(store.SetState<UserScoreInfo>(request.Body));
        }

        /// <summary>Sums each user's valid scores, gained and consumed, and finds the level of the balance.</summary>
        public Response<GetUserScoreTotalBody> GetUserScoreTotal(Request<GetUserScoreTotalListCriteria> request)
        {
            var c = request.Body;
            var totals = store.Rows<UserScoreInfo>().Where(s => s.IsValid && (c.UserID == null || s.UserID == c.UserID)).GroupBy(s => s.UserID).Select(g =>
            {
                var total = new UserScoreTotalInfo { UserID = g.Key, UserName = g.First().UserName, UserCode = store.Find<UserInfo>(g.Key)?.Code };
                total.PositiveScore = g.Where(s => s.ScoreType == ScoreType.Gain).Sum(s => s.Score);
                total.NegativeScore = g.Where(s => s.ScoreType == ScoreType.Consume).Sum(s => s.Score);
                int balance = total.PositiveScore - total.NegativeScore;
                var level = store.Rows<ScoreLevelInfo>().FirstOrDefault(l => l.ScoreFrom <= balance && balance <= l.ScoreTo);
                total.Level = level?.Level ?? 0;
                total.LevelName = level?.Name;
                return total;
            }).Where(t => c.Level == null || t.Level == c.Level).ToList();
            return One(new GetUserScoreTotalBody { Result = KMStore.Page(totals, c.PageIndex, c.PageSize), TotalCount = totals.Count });
        }
    }
}
