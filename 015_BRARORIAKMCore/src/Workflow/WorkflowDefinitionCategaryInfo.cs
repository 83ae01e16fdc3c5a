/*
 * Groups workflow definitions under a category that has an ID, name and description. Each new
 * instance starts with an empty definition list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Core.Workflow
{
    [DataContract]
    public class WorkflowDefinitionCategaryInfo
    {
        /// <summary>
        /// Only normal object construction runs this. Data contract deserialization skips
        /// constructors, so a deserialized category has the list only if the data supplies it.
        /// </summary>
        public WorkflowDefinitionCategaryInfo() 
        {
            WorkflowDefinitions = new List<WorkflowDefinitionInfo>();
        }

        /// <summary>
        /// The category ID is a string, unlike the Guid ID of WorkflowDefinitionInfo.
        /// </summary>
        private string _ID;
        /// <summary>
        /// 分类ID
        /// </summary>
        [DataMember]
        public string ID
        {
            get { return _ID; }
            set { _ID = value; }
        }

        private string _Name;
        /// <summary>
        /// 分类名称
        /// </summary>
        [DataMember]
        public string Name
        {
            get { return _Name; }
            set { _Name = value; }
        }

        private string _Desc;
        /// <summary>
        /// 分类说明
        /// </summary>
        [DataMember]
        public string Desc
        {
            get { return _Desc; }
            set { _Desc = value; }
        }

        private List<WorkflowDefinitionInfo> _WorkflowDefinitions;
        /// <summary>
        /// 流程定义集合
        /// </summary>
        [DataMember]
        public List<WorkflowDefinitionInfo> WorkflowDefinitions
        {
            get { return _WorkflowDefinitions; }
            set { _WorkflowDefinitions = value; }
        }
    }
}
