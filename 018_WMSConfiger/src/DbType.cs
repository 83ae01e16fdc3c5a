namespace WMSConfiger
{
    /// <summary>
    /// 数据库类型
    /// </summary>
    public enum DbType
    {
        SqlServer,
        Access
    }
}
