/*
 * Describes one score level: a numbered level, its name, the score range it covers, and who added
 * it and when. It is a plain data contract with no logic of its own.
 */
using System;
using System.Runtime.Serialization;

using BRARORIA.KM.Core.Enum;
using BRARORIA.KM.Core;

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// 表示积分等级信息
    /// </summary>
    [DataContract]
    public class ScoreLevelInfo
    {
        /// <summary>
        /// 初始化ScoreLevelInfo类的新实例。
        /// </summary>
        public ScoreLevelInfo()
        {
        }


        /// <summary>
        /// 获取或设置主键
        /// </summary>
        [DataMember]
        public Guid ID
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置等级
        /// </summary>

        [DataMember]
        public int Level
        {
            // A plain int with no range checks here. Ordering and uniqueness among levels depend
            // on the data stored elsewhere.
            get;
            set;
        }

        /// <summary>
        /// 获取或设置名称
        /// </summary>
        [DataMember]
        public string Name
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置起始分数
        /// </summary>

        [DataMember]
        public int ScoreFrom
        {
            // ScoreFrom and ScoreTo together mark the range for this level. Nothing here makes
            // sure that ScoreFrom is no greater than ScoreTo.
            get;
            set;
        }

        /// <summary>
        /// 获取或设置结束分数
        /// </summary>

        [DataMember]
        public int ScoreTo
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置添加人
        /// </summary>
        [DataMember]
        public Guid AddUser
        {
            get;
            set;
        }

        /// <summary>
        /// 获取或设置添加时间
        /// </summary>
        [DataMember]
        public DateTime AddTime
        {
            get;
            set;
        }
    }
}
