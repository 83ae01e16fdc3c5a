/*
 * Generic request envelope: any body type TBody can travel under RequestBase without writing a
 * separate request class for it.
 */
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 请求
    /// </summary>
    [DataContract]
    public class Request<TBody> : RequestBase
    {
        /// <summary>
        /// 获取或设置请求数据
        /// </summary>
        [DataMember]
        public TBody Body
        {
            get;
            set;
        }
    }
}
