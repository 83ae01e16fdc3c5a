/*
 * Carries one bulk change: a single new expiry time that applies to every document ID in the
 * array, along with the ID of the user making the change.
 */
using System;
using System.Runtime.Serialization;
using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 调整文档有效期信息
    /// </summary>
    [DataContract]
    public class AdjustDocumentExpiredTimeInfo
    {
        /// <summary>
        /// 获取或设置文档标识数组
        /// </summary>
        [DataMember]
        public Guid[] DocumentIDs
        {
            // The array can be null or empty, since nothing here checks its length.
            get;
            set;
        }

        /// <summary>
        /// 获取或设置新的有效期限
        /// </summary>
        [DataMember]
        public DateTime? ExpiredTime
        {
            // Nullable, so a request can send no expiry time at all. This is separate from sending
            // any particular DateTime.
            get;
            set;

        }

        /// <summary>
        /// 获取或设置操作人标识
        /// </summary>
        [DataMember]
        public Guid SetByID
        {
            get;
            set;
        }
    }
}
