namespace BRARORIA.KM.Core.Enum
{
    /// <summary>
    /// 文档检索类型
    /// </summary>
    [System.Runtime.Serialization.DataContract]
    public enum DocumentSearchType
    {
        /// <summary>
        /// 文档类别
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Categary,

        /// <summary>
        /// 最新文档
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        Newest,

        /// <summary>
        /// 最热文档
        /// </summary>
        [System.Runtime.Serialization.EnumMember]
        MostPopular
    }
}
