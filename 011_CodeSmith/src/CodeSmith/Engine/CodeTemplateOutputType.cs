/*
 * Lists the output modes that ICodeTemplateInfo.OutputType reports for a template.
 */
namespace CodeSmith.Engine
{
    public enum CodeTemplateOutputType
    {
        Normal,
        Trace,
        None
    }
}
