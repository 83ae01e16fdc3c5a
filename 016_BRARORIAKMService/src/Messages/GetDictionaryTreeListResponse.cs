/*
 * Returns a data-dictionary tree listing. The response wraps a nested body that pairs the list of
 * nodes with a separate count, and both travel inside the ResponseBase envelope.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;
namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取数据字典树形列表响应
    /// </summary>
    [DataContract]
    public class GetDictionaryTreeListResponse : ResponseBase
    {
        /// <summary>
        /// 获取或设置结果数据
        /// </summary>
        [DataMember]
        public GetDictionaryTreeListBody Body
        {
            // Null until set. A receiver should check it before reading Result or TotalCount.
            get;
            set;
        }

        /// <summary>
        /// 获取数据字典树形列表响应体
        /// </summary>
        [DataContract]
        public class GetDictionaryTreeListBody
        {
            /// <summary>
            /// 获取或设置查询结果
            /// </summary>
            [DataMember]
            public List<DictionaryTreeInfo> Result
            {
                get;
                set;
            }

            /// <summary>
            /// 获取或设置查询结果数量
            /// </summary>
            [DataMember]
            public int TotalCount
            {
                // Set on its own. Nothing here ties it to Result.Count, so the two values can
                // differ.
                get;
                set;
            }
        }
    }
}
