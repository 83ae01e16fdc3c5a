/*
 * Describes one workflow definition by its Guid ID, name and description, plus the ID of the task
 * it starts with. WorkflowDefinitionCategaryInfo keeps these in its WorkflowDefinitions list. All
 * four properties are data members with no checks.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Workflow
{
    [DataContract]
    public class WorkflowDefinitionInfo
    {
        private Guid _ID;
        /// <summary>
        /// 流程定义ID
        /// </summary>
        [DataMember]
        public Guid ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        /// <summary>
        /// Defaults to Guid.Empty, so a definition with no start task set holds that value.
        /// </summary>
        private Guid _StartWorkTaskID;
        /// <summary>
        /// 启动流程任务ID
        /// </summary>
        [DataMember]
        public Guid StartWorkTaskID
        {
            get { return _StartWorkTaskID; }
            set { _StartWorkTaskID = value; }
        }

        private string _Name;
        /// <summary>
        /// 流程定义名称
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _Desc;
        /// <summary>
        /// 流程定义说明
        /// </summary>
        [DataMember]
        public string Desc
        {
            get { return _Desc; }
            set { _Desc = value; }
        }
    }
}
