/*
 * Carries what is needed to start a workflow on a document version: the workflow definition, the
 * start work item, a caption, the document version and title, a draft flag, a priority, the ID of
 * the user starting it, and a free-form property bag. Everything sits in a nested body inside the
 * RequestBase envelope.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 启动文档工作流请求
    /// </summary>
    [DataContract]
    public class StartDocumentWorkflowRequest : RequestBase
    {
        /// <summary>
        /// 获取或设置请求消息体
        /// </summary>
        [DataMember]
        public StartDocumentWorkflowBody Body
        {
            get;
            set;
        }

        /// <summary>
        /// 启动文档工作流请求消息体
        /// </summary>
        [DataContract]
        public class StartDocumentWorkflowBody
        {
            /// <summary>
            /// Runs only when code builds the body itself. Deserialization through
            /// DataContractSerializer skips constructors.
            /// </summary>
            public StartDocumentWorkflowBody()
            {
                // Starts empty so that callers can add entries without a null check. A
                // deserialized body gets the dictionary only from the payload.
                this.ExtendProperties = new Dictionary<string, object>();
            }

            /// <summary>
            /// 获取或设置文档工作流定义标识
            /// </summary>
            [DataMember]
            public Guid WorkflowDefinitionID
            {
                // This Guid and StartWorkitemID point at separate things: the workflow definition
                // to run, and the work item within it to start from.
                get;
                set;
            }

            /// <summary>
            /// 获取或设置文档工作流实例标题
            /// </summary>
            [DataMember]
            public string WorkflowInstanceCaption
            {
                get;
                set;
            }

            /// <summary>
            /// 获取或设置启动的工作项标识
            /// </summary>
            [DataMember]
            public Guid StartWorkitemID
            {
                get;
                set;
            }

            /// <summary>
            /// 获取或设置文档版本标识
            /// </summary>
            [DataMember]
            public Guid DocumentVersionID
            {
                // Points at a specific document version rather than a document, so the workflow is
                // bound to that version.
                get;
                set;
            }

            /// <summary>
            /// 获取或设置文档标题
            /// </summary>
            [DataMember]
            public string DocumentTitle
            {
                get;
                set;
            }

            /// <summary>
            /// 获取或设置一个值，指示是否为草案文档
            /// </summary>
            [DataMember]
            public bool IsDraft
            {
                // A plain bool, so an omitted flag reads as false.
                get;
                set;
            }

            /// <summary>
            /// 获取或设置工作流定义实例优先级
            /// </summary>
            [DataMember]
            public Priority Priority
            {
                // An enum, so it is never null. An unset value comes through as the enum value 0.
                get;
                set;
            }

            /// <summary>
            /// 获取或设置启动人标识
            /// </summary>
            [DataMember]
            public Guid StartByID
            {
                get;
                set;
            }

            /// <summary>
            /// 获取或设置扩展属性列表
            /// </summary>
            [DataMember]
            public Dictionary<string, object> ExtendProperties
            {
                // Values are typed as object, so each entry's runtime type is decided by the
                // sender and must be one the serializer can handle.
                get;
                set;
            }

        }
    }
}
