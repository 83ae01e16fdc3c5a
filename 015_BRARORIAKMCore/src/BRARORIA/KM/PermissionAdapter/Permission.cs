namespace BRARORIA.KM.PermissionAdapter
{
    /// <summary>
    /// 权限定义
    /// </summary>
    public abstract class Permission
    {
        /// <summary>
        /// 权限标识
        /// </summary>
        public virtual string PermissionFlag { get; protected set; }
    }
}
