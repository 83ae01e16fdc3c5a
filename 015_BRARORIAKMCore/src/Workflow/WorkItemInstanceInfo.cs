using System;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Core.Workflow
{
    /// <summary>
    /// 工作项信息
    /// </summary>
    [DataContract]
    public class WorkItemInstanceInfo
    {
        /// <summary>
        /// 工作项ID,格式为：文档ID+工作流流程编号+工作流结点编号+主键ID
        /// </summary>
        [DataMember]
        public string ID { get; set; }

        /// <summary>
        /// 文档ID
        /// </summary>
        [DataMember]
        public Guid DocumentID { get; set; }

        /// <summary>
        /// 工作流流程编号
        /// </summary>
        [DataMember]
        public string WorkflowNo { get; set; }

        /// <summary>
        /// 工作项名称
        /// </summary>
        [DataMember]
        public string WorkItemCaption { get; set; }

        /// <summary>
        /// 工作项执行人姓名
        /// </summary>
        [DataMember]
        public string WorkItemOperator { get; set; }

        /// <summary>
        /// 工作流实例名称
        /// </summary>
        [DataMember]
        public string WorkflowInstanceCaption { get; set; }

        /// <summary>
        /// 工作流类别名称
        /// </summary>
        [DataMember]
        public string WorkflowCategaryName { get; set; }

        /// <summary>
        /// 流程发起人姓名
        /// </summary>
        [DataMember]
        public string StartByName { get; set; }

        /// <summary>
        /// 优先级
        /// </summary>
        [DataMember]
        public Priority Priority { get; set; }

        /// <summary>
        /// 流程开始时间
        /// </summary>
        [DataMember]
        public DateTime? StartTime { get; set; }

        /// <summary>
        /// 流程结束时间
        /// </summary>
        [DataMember]
        public DateTime? EndTime { get; set; }

        /// <summary>
        /// 流程完结人姓名
        /// </summary>
        [DataMember]
        public string FinishByName { get; set; }

        /// <summary>
        /// 工作流ID
        /// </summary>
        [DataMember]
        public Guid WorkflowID { get; set; }

        /// <summary>
        /// 工作流实例ID
        /// </summary>
        [DataMember]
        public Guid WorkflowInstanceID { get; set; }

        /// <summary>
        /// 工作项实例ID
        /// </summary>
        [DataMember]
        public Guid WorkitemInstanceID { get; set; }

        /// <summary>
        /// 操作员实例ID
        /// </summary>
        [DataMember]
        public Guid OperatorInstanceID { get; set; }

        /// <summary>
        /// 流程图位置
        /// </summary>
        [DataMember]
        public string FlowChartURL { get; set; }
    }
}
