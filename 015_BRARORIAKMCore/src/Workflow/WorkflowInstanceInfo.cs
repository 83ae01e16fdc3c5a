/*
 * Describes one workflow instance by string ID, number, name and caption, along with its category
 * and starter, a priority, and optional start and end times. Every property is a data member with
 * a plain backing field and no checks.
 */
using System;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Core.Workflow
{
    [DataContract]
    public class WorkflowInstanceInfo
    {
        /// <summary>
        /// The instance ID is a string, while WorkflowDefinitionInfo uses a Guid, so the two cannot
        /// be compared without converting one.
        /// </summary>
        private string _ID;
        /// <summary>
        /// 流程实例ID
        /// </summary>
        [DataMember]
        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        private string _No;
        /// <summary>
        /// 流程实例编号
        /// </summary>
        [DataMember]
        public string No
        {
            get { return _No; }
            set { _No = value; }
        }

        private string _Name;
        /// <summary>
        /// 流程实例名称
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _Caption;
        /// <summary>
        /// 流程实例标题
        /// </summary>
        [DataMember]
        public string Caption
        {
            get { return _Caption; }
            set { _Caption = value; }
        }

        /// <summary>
        /// The category and the starter are stored only by name, with no ID, so this class alone
        /// cannot join them to other records by key.
        /// </summary>
        private string _CategaryName;
        /// <summary>
        /// 流程分类名称
        /// </summary>
        [DataMember]
        public string CategaryName
        {
            get { return _CategaryName; }
            set { _CategaryName = value; }
        }
        private string _StartByName;
        /// <summary>
        /// 流程启动人名称
        /// </summary>
        [DataMember]
        public string StartByName
        {
            get { return _StartByName; }
            set { _StartByName = value; }
        }

        /// <summary>
        /// Priority comes from Core.Enum; if it is never set, it holds the enum's zero value.
        /// </summary>
        private Priority _Priority;
        /// <summary>
        /// 优先级
        /// </summary>
        [DataMember]
        public Priority Priority
        {
            get { return _Priority; }
            set { _Priority = value; }
        }

        /// <summary>
        /// Nullable, so a time that was never set is null rather than DateTime.MinValue. The
        /// nullable overload of Utility.ToEFDateTime returns null for null and otherwise drops the
        /// milliseconds.
        /// </summary>
        private DateTime? _StartTime;
        /// <summary>
        /// 流程启动时间
        /// </summary>
        [DataMember]
        public DateTime? StartTime
        {
            get { return _StartTime; }
            set { _StartTime = value; }
        }

        private DateTime? _EndTime;
        /// <summary>
        /// 流程结束时间
        /// </summary>
        [DataMember]
        public DateTime? EndTime
        {
            get { return _EndTime; }
            set { _EndTime = value; }
        }

    }
}
