/*
 * Selects C# or VB; XsdHelper compiles schema code with the matching provider.
 */
namespace CodeSmith.Engine
{
    public enum OutputLanguage
    {
        CS,
        VB,
    }
}
