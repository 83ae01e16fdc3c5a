/*
 * Severity of a template error: warning, error or plain message.
 */
namespace CodeSmith.Engine
{
    public enum TemplateErrorLevel
    {
        Warning,
        Error,
        Message
    }
}
