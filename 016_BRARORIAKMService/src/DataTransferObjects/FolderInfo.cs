/*
 * Describes one folder of a cabinet as a tree node for clients. It holds the folder's id, the
 * cabinet it lives in, an optional parent id, its name, type, description, validity, hierarchy
 * code, path, creator and creation time. It also holds a collection of child nodes that are
 * themselves FolderInfo objects. Five data members use explicit lowercase wire names (id, pId,
 * name, isParent, type), so for those the serialized shape differs from the property names, while
 * the rest keep their property names. The Type property carries no DataMember attribute and is
 * left out of the serialized message.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel;
using System.IO;
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 文件夹详细信息
    /// </summary>
    [DataContract]public class FolderInfo
    {
        private Guid _id;
        private Guid _cabinetId;
        /// <summary>
        /// Nullable so the parent can be absent, and it is serialized under the name pId.
        /// </summary>
        private Guid? _pid;
        private string _name;
        /// <summary>
        /// Set independently of _childs: nothing in this class derives the isParent flag from
        /// whether the child collection holds any entries.
        /// </summary>
        private bool _isParent;
        private FolderType _type;
        private string _desc;
        private bool _isValid;
        private string _hierarchy;
        private string _path;
        private Guid _addUser;
        private string _addUserName;
        private DateTime _addTime;
        /// <summary>
        /// Backs Type, the only property without DataMember, so after deserialization it stays at 0
        /// even if the sender set it.
        /// </summary>
        private short _typeId;
        /// <summary>
        /// Recursive: each child is a FolderInfo with its own Childs, so a whole subtree nests in
        /// one message. The collection is null until assigned. Because the contract does not
        /// preserve object references, a folder that appears inside its own subtree cannot be
        /// serialized.
        /// </summary>
        private ICollection<FolderInfo> _childs;

        /// <summary>
        /// 默认构造函数
        /// </summary>
        public FolderInfo() { }

        /// <summary>
        /// 获取或设置文件夹的唯一标识
        /// </summary>
        [DataMember(Name="id")]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// 获取或设置文件夹所在的文件柜的唯一标识
        /// </summary>
        [DataMember]
        public Guid CabinetID
        {
            get { return _cabinetId; }
            set { _cabinetId = value; }
        }

        /// <summary>
        /// 获取或设置父文件夹的唯一标识
        /// </summary>
        [DataMember(Name="pId")]
        public Guid? ParentID
        {
            get { return _pid; }
            set { _pid = value; }
        }

        /// <summary>
        /// 获取或设置文件夹名
        /// </summary>
        [DataMember(Name="name")]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        /// <summary>
        /// 获取或设置当前文件夹是否包含有子文件夹
        /// </summary>
        [DataMember(Name="isParent")]
        public bool IncludeChild
        {
            get { return _isParent; }
            set { _isParent = value; }
        }

        /// <summary>
        /// 获取或设置文件夹的类型
        /// </summary>
        [DataMember(Name="type")]
        public FolderType FolderType
        {
            get { return _type; }
            set { _type = value; }
        }

        /// <summary>
        /// 获取或设置文件夹的说明
        /// </summary>
        [DataMember]
        public string Desc
        {
            get { return _desc; }
            set { _desc = value; }
        }

        /// <summary>
        /// 是否有效
        /// </summary>
        [DataMember]
        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        /// <summary>
        /// 层级代码
        /// </summary>
        [DataMember]
        public string Hierarchy
        {
            get { return _hierarchy; }
            set { _hierarchy = value; }
        }

        /// <summary>
        /// 路径
        /// </summary>
        [DataMember]
        public string Path
        {
            get { return _path; }
            set { _path = value; }
        }

        /// <summary>
        /// 获取或设置创建者
        /// </summary>
        [DataMember]
        public Guid AddUser {
            get { return _addUser; }
            set { _addUser = value; }
        }

        /// <summary>
        /// 获取或设置创建者姓名
        /// </summary>
        [DataMember]
        public string AddUserName {
            get { return _addUserName; }
            set { _addUserName = value; }
        }

        /// <summary>
        /// 获取或设置创建时间
        /// </summary>
        [DataMember]
        public DateTime AddTime
        {
            get { return _addTime; }
            set { _addTime = value; }
        }


        /// <summary>
        /// 编号类型的唯一标识
        /// </summary>
        public short Type
        {
            get { return _typeId; }
            set { _typeId = value; }
        }

        /// <summary>
        /// 子节点
        /// </summary>
        [DataMember]
        public ICollection<FolderInfo> Childs
        {
            get { return _childs; }
            set { _childs = value; }
        }
    }
}
