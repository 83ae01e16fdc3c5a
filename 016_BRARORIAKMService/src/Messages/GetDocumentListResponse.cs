/*
 * Returns a document listing. A nested body pairs the list of DocumentListInfo rows with a
 * separate total count inside the ResponseBase envelope.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 获取文档列表响应
    /// </summary>
   [DataContract]
    public class GetDocumentListResponse : ResponseBase
    {
       /// <summary>
       /// 获取或设置获取文档列表响应消息体
       /// </summary>
       [DataMember]
        public GetDocumentListBody Body
       {
           get;
           set;
       }

       /// <summary>
       /// 获取文档列表响应消息体
       /// </summary>
       [DataContract]
        public class GetDocumentListBody
       {
           /// <summary>
           /// 获取或设置文档列表结果数据
           /// </summary>
           [DataMember]
            public List<DocumentListInfo> Result
           {
               // Can be null or empty. An empty list with a nonzero TotalCount is still a valid
               // pairing for this type.
               get;
               set;
           }

           /// <summary>
           /// 获取或设置文档列表结果数量
           /// </summary>
            [DataMember]
            public int TotalCount
            {
                // Filled in on its own, not computed from Result, so it can report more rows than
                // Result holds.
                get;
                set;
            }
       
       }


    }
}
