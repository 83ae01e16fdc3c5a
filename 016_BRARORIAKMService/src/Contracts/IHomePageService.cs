using System.ServiceModel;
using System.ServiceModel.Web;
using BRARORIA.KM.Service.Messages;

namespace BRARORIA.KM.Service.Contracts
{
    /// <summary>
    /// 首页服务契约接口
    /// </summary>
    [ServiceContract(Name = "IHomePageService")]
    public interface IHomePageService
    {
        /// <summary>
        /// 全文搜索
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "FullTextSearch")]
        FullTextSearchResponse FullTextSearch(FullTextSearchRequest request);

        /// <summary>
        /// 获取首页的导航树结构
        /// </summary>
        /// <param name="request">请求参数实体</param>
        /// <returns></returns>
        [WebInvoke(Method = "POST", ResponseFormat = WebMessageFormat.Json)]
        [OperationContract(Name = "GetNavigationTree")]
        NavigationTreeResponse GetNavigationTree(NavigationTreeRequest request);
    }
}
