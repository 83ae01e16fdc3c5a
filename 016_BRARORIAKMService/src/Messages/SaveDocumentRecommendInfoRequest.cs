/*
 * Wraps one DocumentRecommendInfo as the Body data member of a save request, so every
 * recommendation field, including the recipient id array, travels inside this message. Body is
 * null unless set.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 保存文档推荐信息请求的消息协定
    /// </summary>
    [DataContract]public class SaveDocumentRecommendInfoRequest:RequestBase 
    {
        private DocumentRecommendInfo _documentRecommendInfo;

        /// <summary>
        /// 获取或设置保存文档推荐信息的消息主体
        /// </summary>
        [DataMember]
        public DocumentRecommendInfo Body
        {
            get { return _documentRecommendInfo; }
            set { _documentRecommendInfo = value; }
        }

    }
}
