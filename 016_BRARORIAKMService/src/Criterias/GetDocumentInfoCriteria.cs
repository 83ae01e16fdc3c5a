/*
 * Defines the data-contract criteria for fetching a single document: which document (ID), which
 * named version, and who is viewing it. Everything else comes from CriteriaBase.
 */
using System;
using System.Runtime.Serialization;

namespace BRARORIA.KM.Service.Criterias
{
    /// <summary>
    /// 获取文档信息查询条件
    /// </summary>
    [DataContract]
    public class GetDocumentInfoCriteria : CriteriaBase
    {
        /// <summary>
        /// 获取或设置文档标识
        /// </summary>
        [DataMember]
        public Guid ID
        {
            get;
            set;

        }

        /// <summary>
        /// 获取或设置版本名称
        /// </summary>
        [DataMember]
        public string Version
        {
            // A string, so it arrives as null when the caller leaves it out of the payload.
            get;
            set;
        }

        /// <summary>
        /// 获取或设置访问人标识，用于视图计数
        /// </summary>
        [DataMember]
        public Guid ViewByID
        {
            // Guid is a non-nullable value type, so this member always carries some Guid once
            // deserialized.
            get;
            set;

        }
       
    }
}
