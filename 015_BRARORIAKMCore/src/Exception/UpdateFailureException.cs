/*
 * Exception raised when an update to stored data fails, with an optional inner exception for the
 * cause. The protected constructor and the GetObjectData override let instances be serialized and
 * rebuilt, for example across process boundaries. The attributes on GetObjectData demand
 * serialization-formatter permission from callers.
 */
using System;
using System.Runtime.Serialization;
using System.Security.Permissions;

namespace BRARORIA.KM.Core.Exception
{
    /// <summary>
    /// 更新数据失败异常
    /// </summary>
    [Serializable]
    public class UpdateFailureException : System.Exception
    {
        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">提示信息</param>
        public UpdateFailureException(string message)
            : base(message)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="message">提示信息</param>
        /// <param name="innerException">异常对象</param>
        public UpdateFailureException(string message, System.Exception innerException)
            : base(message, innerException)
        {
        }

        /// <summary>
        /// 构造函数
        /// </summary>
        /// <param name="info">序列化重要信息</param>
        /// <param name="context">系统流</param>
        protected UpdateFailureException(SerializationInfo info, StreamingContext context)
            : base(info, context)
        {
        }

        /// <summary>
        /// 获取系统异常信息
        /// </summary>
        /// <param name="info">序列化重要信息</param>
        /// <param name="context">系统流</param>
        [SecurityPermission(SecurityAction.Demand, SerializationFormatter = true)]
        [SecurityPermission(SecurityAction.LinkDemand, SerializationFormatter = true)]
        public override void GetObjectData(SerializationInfo info, StreamingContext context)
        {
            // The class adds no fields, so the base class writes all of the state. A new field
            // would have to be written here and read back in the protected constructor.
            base.GetObjectData(info, context);
        }
    }
}
