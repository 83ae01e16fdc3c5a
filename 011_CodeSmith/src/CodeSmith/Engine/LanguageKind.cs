/*
 * Classifies a language as C#, Visual Basic, JavaScript or other.
 */
namespace CodeSmith.Engine
{
    public enum LanguageKind
    {
        CSharp,
        VisualBasic,
        JavaScript,
        Other
    }
}
