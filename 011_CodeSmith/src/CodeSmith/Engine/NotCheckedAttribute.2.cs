namespace CodeSmith.Engine
{
    /// <summary>
    /// This attribute is used to skip the naming verification for a certain property when the template code is generated.
    /// </summary>
    [System.Serializable]
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class NotCheckedAttribute : System.Attribute
    {
    }
}
