/*
 * Returns user details by putting a UserInfo from the core permission namespace, not a service
 * data transfer object, directly into the Body data member. That type's serialized form is
 * therefore the shape of this response.
 */
using System.ServiceModel;
using System.ServiceModel.Web;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Core.Enum;
using BRARORIA.KM.Core.Permission;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取用户详细信息的响应消息协定
    /// </summary>
     [DataContract]public class GetUserInfoResponse:ResponseBase 
    {
        private BRARORIA.KM.Core.Permission.UserInfo _resultBody;
        /// <summary>
        /// 获取或设置用户详细信息的响应消息主体
        /// </summary>
        [DataMember]
        public BRARORIA.KM.Core.Permission.UserInfo Body
        {
            get { return _resultBody; }
            set { _resultBody = value; }
        }
  }
}
