/*
 * A serializable data contract for a folder record: an ID, an optional ParentID, Name, Desc, an
 * IsValid flag, a Hierarchy string, and the adding user's ID, name and time. Each field sits
 * behind a plain DataMember property, so the type only holds values and enforces no rules between
 * them.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 收藏文件夹信息
    /// </summary>
    [DataContract]
    public class FavoritesFolderInfo
    {
        /// <summary>
        /// Leaves every field at its default: Guid.Empty IDs, a null ParentID and null strings,
        /// IsValid false and AddTime set to DateTime.MinValue.
        /// </summary>
        public FavoritesFolderInfo()
        { }

        Guid _id;
        /// <summary>
        /// Nullable, so the contract can carry "no parent" as null instead of as a Guid value.
        /// </summary>
        Guid? _parentID;
        string _name;
        string _desc;
        bool _isValid;
        /// <summary>
        /// Kept and sent as a plain string; nothing in this class builds or checks its contents.
        /// </summary>
        string _hierarchy;
        Guid _addUserID;
        string _addUserName;
        DateTime _addTime;

        [DataMember]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        [DataMember]
        public Guid? ParentID
        {
            get { return _parentID; }
            set { _parentID = value; }
        }

        [DataMember]
        public string Name
        {
            get { return _name; }
            set { _name = value; }
        }

        [DataMember]
        public string Desc
        {
            get { return _desc; }
            set { _desc = value; }
        }

        [DataMember]
        public bool IsValid
        {
            get { return _isValid; }
            set { _isValid = value; }
        }

        [DataMember]
        public string Hierarchy
        {
            get { return _hierarchy; }
            set { _hierarchy = value; }
        }

        [DataMember]
        public Guid AddUserID
        {
            get { return _addUserID; }
            set { _addUserID = value; }
        }

        [DataMember]
        public string AddUserName
        {
            get { return _addUserName; }
            set { _addUserName = value; }
        }

        [DataMember]
        public DateTime AddTime
        {
            get { return _addTime; }
            set { _addTime = value; }
        }
    }
}
