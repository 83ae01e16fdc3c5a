namespace CodeSmith.Engine
{
    /// <summary>
    /// This attribute is used to skip the naming verification for a certain property when the template code is generated and to have a initial empty string value instead of null.
    /// If set to true the code will skip the verification of a certain property and it will also assign the empty string value ""
    /// to that property if no value has been specified by the user.
    /// Used for backwards compatibility.
    /// </summary>
    [System.Serializable]
    [System.AttributeUsage(System.AttributeTargets.Property)]
    public sealed class OptionalAttribute : System.Attribute
    {
    }
}
