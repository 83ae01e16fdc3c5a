/*
 * Kind of template error: parse, translated parse, compile or validation.
 */
namespace CodeSmith.Engine {
    public enum TemplateErrorType {
        Parse,
        TranslatedParse,
        Compile,
        Validation
    }
}
