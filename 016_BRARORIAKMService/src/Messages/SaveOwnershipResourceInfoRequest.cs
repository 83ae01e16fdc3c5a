/*
 * Carries a batch save of ownership resources. The nested body holds the list of
 * OwnershipResourceInfo items, the ID of the user saving, and a resource ID, all inside the
 * RequestBase envelope.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Service.DataTransferObjects;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.Messages
{
    /// <summary>
    /// 保存所属资源信息请求
    /// </summary>
    [DataContract]
    public class SaveOwnershipResourceInfoRequest : RequestBase
    {   
        /// <summary>
        /// 获取或设置请求消息体
        /// </summary>
        [DataMember]
        public SaveOwnershipResourceInfoBody Body
        {
            get;
            set;
        }
        /// <summary>
        /// 保存所属资源信息请求消息体
        /// </summary>
        [DataContract]
        public class SaveOwnershipResourceInfoBody
        {
            /// <summary>
            /// 初始化SaveOwnershipResourceInfoBody类的新实例
            /// </summary>
            public SaveOwnershipResourceInfoBody()
            {
                // Starts the list empty so that code building a body in process can call Add right
                // away. DataContractSerializer creates objects without running constructors, so a
                // deserialized body gets this list only from the payload and can hold null.
                this.OwnershipResources = new List<OwnershipResourceInfo>();
            }
            /// <summary>
            /// 获取或设置所属资源列表
            /// </summary>
            [DataMember]
            public List<OwnershipResourceInfo> OwnershipResources
            {
                get;
                set;
            }
            /// <summary>
            /// 获取或设置保存人标识
            /// </summary>
            [DataMember]
            public Guid SaveByID
            {
                // A Guid value type, so it always carries some value. The code that reads it
                // decides how a missing saver is handled.
                get;
                set;
            }
            ///<summary>
            ///获取或设置资源标识
            ///</summary>
            [DataMember]
            public Guid ResourceID
            {
                // A single ResourceID that sits beside the whole OwnershipResources list, so one
                // body refers to one resource alongside many items.
                get;
                set;
            }
        }
    }
}
