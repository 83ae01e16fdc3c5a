#region

using System;

#endregion

namespace BRARORIA.KM.Service.DataTransferObjects
{
    /// <summary>
    /// Has no DataContract attribute, so the serializer writes every public read/write property;
    /// adding a public property here changes the wire format.
    /// </summary>
    public class DocmentPageInfo
    {
        /// <summary>
        /// 编号
        /// </summary>
        public Guid ID { get; set; }

        /// <summary>
        /// 标题
        /// </summary>
        public string Title { get; set; }

        /// <summary>
        /// 序号
        /// </summary>
        public int Num { get; set; }
    }
}
