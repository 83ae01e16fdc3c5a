/*
 * Carries a state change as three data members: the id of the state record, whether it is now
 * valid, and the id of the user who set it.
 */
using System;
using System.Runtime.Serialization;
using System.ServiceModel;
using System.ServiceModel.Web;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 设置收藏、关注状态的对象
    /// </summary>
    [DataContract]public class SetStateInfo
    {
        private Guid _id;
        /// <summary>
        /// A plain bool, so an unset value arrives as false, and the message has no way to say
        /// "leave unchanged".
        /// </summary>
        private bool _isvalid;
        private Guid _setByID;

        /// <summary>
        /// 获取或设置收藏、关注状态的唯一标识
        /// </summary>
        [DataMember]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// 获取或设置是否有效
        /// </summary>
        [DataMember]
        public bool IsValid
        {
            get { return _isvalid; }
            set { _isvalid = value; }
        }

        /// <summary>
        /// 获取或设置设置者
        /// </summary>
        [DataMember]
        public Guid SetByID
        {
            get { return _setByID; }
            set { _setByID = value; }
        }
    }
}
