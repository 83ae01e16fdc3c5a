/*
 * Response message listing started workflow instances; its nested body pairs the instance list
 * with a separately reported total count.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Workflow;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 列出已启动的流程返回消息
    /// </summary>
    [DataContract]
    public class GetStartedDocumenttWorkflowInstanceListResponse : ResponseBase
    {
        /// <summary>
        /// Body type nested in the response and marked as a data contract itself, so its members
        /// serialize.
        /// </summary>
        [DataContract]
        public class GetStartedDocumenttWorkflowInstanceListBody
        {
            /// <summary>
            /// 流程实例列表
            /// </summary>
            [DataMember]
            public List<WorkflowInstanceInfo> Result { get; set; }

            /// <summary>
            /// 获取数据总数
            /// </summary>
            [DataMember]
            public int TotalCount { get; set; }
        }

        [DataMember]
        public GetStartedDocumenttWorkflowInstanceListBody Body { get; set; }
    }
}
