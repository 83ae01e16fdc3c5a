/*
 * Names the states a template may be in while it is processed.
 */
namespace CodeSmith.Engine
{
    public enum TemplateState
    {
        Default,
        SavingProperties,
        RestoringProperties,
        Validating,
        Rendering,
        Initializing
    }
}
