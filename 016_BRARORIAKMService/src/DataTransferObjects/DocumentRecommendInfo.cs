/*
 * Describes one document recommendation as it is exchanged with clients: which document, who
 * recommended it, to whom, from which IP address, when, at what level and with what remark. Every
 * property is a data member backed by a private field, so all eleven values travel in the
 * serialized message, and none is computed or checked here. The same type is the body of
 * SaveDocumentRecommendInfoRequest.
 */
using System;
using System.ServiceModel;
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Enum;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 文档推荐信息
    /// </summary>
    [DataContract]public class DocumentRecommendInfo
    {
        private Guid _id;
        private Guid _documentID;
        private string _documentName;
        /// <summary>
        /// An array, so one record can name several recipients; it is null until assigned, and
        /// nothing here keeps it in step with the single recipient name string.
        /// </summary>
        private Guid[] _recommendToID;
        private string _recommendToName;
        /// <summary>
        /// Stored in _ip but exposed as RecommendByIP, and the property name is what appears on the
        /// wire.
        /// </summary>
        private string _ip;
        private Guid _recommendByID;
        private string _recommendByName;
        /// <summary>
        /// A non-nullable DateTime, so an unset time is serialized as DateTime.MinValue rather than
        /// being absent.
        /// </summary>
        private DateTime _recommendTime;
        /// <summary>
        /// Serialized as a RecommendLevel enum value, and an unset level is the enum's zero
        /// default.
        /// </summary>
        private RecommendLevel _level;
        private string _remark;

        /// <summary>
        /// 获取或设置文档推荐信息的编号
        /// </summary>
        [DataMember]
        public Guid ID
        {
            get { return _id; }
            set { _id = value; }
        }

        /// <summary>
        /// 获取或设置文档信息的编号
        /// </summary>
        [DataMember]
        public Guid DocumentID
        {
            get { return _documentID; }
            set { _documentID = value; }
        }

        /// <summary>
        /// 获取或设置文档名
        /// </summary>
        [DataMember]
        public string DocumentName
        {
            get { return _documentName; }
            set { _documentName = value; }
        }

        /// <summary>
        /// 获取或设置推荐给的用户的标识
        /// </summary>
        [DataMember]
        public Guid[] RecommendToIDs
        {
            get { return _recommendToID; }
            set { _recommendToID = value; }
        }

        /// <summary>
        /// 获取或设置推荐给的用户的姓名
        /// </summary>
        [DataMember]
        public string RecommendToName
        {
            get { return _recommendToName; }
            set { _recommendToName = value; }
        }

        /// <summary>
        /// 获取或设置推荐该文档的用户IP
        /// </summary>
        [DataMember]
        public string RecommendByIP
        {
            get { return _ip; }
            set { _ip = value; }
        }

        /// <summary>
        /// 获取或设置推荐者的标识
        /// </summary>
        [DataMember]
        public Guid RecommendByID
        {
            get { return _recommendByID; }
            set { _recommendByID = value; }
        }

        /// <summary>
        /// 获取或设置推荐者的姓名
        /// </summary>
        [DataMember]
        public string RecommendByName
        {
            get { return _recommendByName; }
            set { _recommendByName = value; }
        }

        /// <summary>
        /// 获取或设置推荐时间
        /// </summary>
        [DataMember]
        public DateTime RecommendTime
        {
            get { return _recommendTime; }
            set { _recommendTime = value; }
        }

        /// <summary>
        /// 获取或设置推荐级别
        /// </summary>
        [DataMember]
        public RecommendLevel Level
        {
            get { return _level; }
            set { _level = value; }
        }

        /// <summary>
        /// 获取或设置备注
        /// </summary>
        [DataMember]
        public string Remark
        {
            get { return _remark; }
            set { _remark = value; }
        }
    }
}
