namespace BRARORIA.KM.Core.Common
{
    /// <summary>
    /// 全局变量常量
    /// </summary>
    public static class GlobalConstants
    {
        #region 系统变量

        /// <summary>
        /// 临时文档目录
        /// </summary>
        public const string KM_Global_TempDocumentDir = "KM_Global_TempDocumentDir";

        /// <summary>
        /// 索引目录
        /// </summary>
        public const string KM_Global_IndexDir = "KM_Global_IndexDir";

        /// <summary>
        /// 文档目录
        /// </summary>
        public const string KM_Global_DocumentDir = "KM_Global_DocumentDir";

        /// <summary>
        /// OFC预览文档目录
        /// </summary>
        public const string KM_Global_OnlineViewDocumentDir = "KM_Global_OnlineViewDocumentDir";

        #endregion 系统变量
    }
}
