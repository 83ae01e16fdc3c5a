/*
 * Describes one node of a navigation tree for the wire. It can be sent flat, with ParentID linking
 * each node to its parent, or nested, since Childs holds more nodes of this same type to any
 * depth. Most members use short lowercase serialized names (id, pId, name, type, extendproperty,
 * isParent), and clients read those names.
 */
using System;
using System.Collections.Generic;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 导航树节点信息
    /// </summary>
    [DataContract]
    public class NavigationTreeNodeInfo
    {
        /// <summary>
        /// 获取或设置主键
        /// </summary>
        [DataMember(Name = "id")]
        public Guid ID
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置父主键
        /// </summary>
        [DataMember(Name = "pId")]
        public Nullable<Guid> ParentID
        {
            // Serialized as "pId". Nullable<Guid> is the same as Guid?, and null is what lets a
            // node sit at the top level.
            get;
            set;
        }

        /// <summary>
        /// 获取或设置名称
        /// </summary>
        [DataMember(Name = "name")]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置描述
        /// </summary>
        [DataMember]
        public string Desc
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置类型
        /// </summary>
        [DataMember(Name = "type")]
        public NavigationNodeType Type
        {
            // Serialized as "type". An enum, so it is never null on the wire.
            get;
            set;
        }

        /// <summary>
        /// 获取或设置延伸属性
        /// </summary>
        [DataMember(Name = "extendproperty")]
        public string ExtendProperty
        {
            // Serialized as "extendproperty". It is an opaque string here, and any structure
            // inside it belongs to the code that writes and reads it.
            get;
            set;
        }

        /// <summary>
        /// 获取或设置是否包含子项
        /// </summary>
        [DataMember(Name = "isParent")]
        public bool HasChild
        {
            // Serialized as "isParent". It is set on its own, so it can be true while Childs is
            // null, for example when children are loaded later.
            get;
            set;
        }

        /// <summary>
        /// 获取或设置子项
        /// </summary>
        [DataMember]
        public ICollection<NavigationTreeNodeInfo> Childs
        {
            // A recursive collection. Each child can hold its own Childs, so the depth is limited
            // only by the data.
            get;
            set;
        }

    }
}
