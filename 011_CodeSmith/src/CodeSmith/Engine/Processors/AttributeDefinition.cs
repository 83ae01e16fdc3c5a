/*
 * Describes one directive attribute: its name, its help text, the completion hint an editor offers
 * for its value, and whether the attribute is required. The constructor sets all four values, and
 * each stays settable afterwards.
 */
namespace CodeSmith.Engine.Processors
{
    public class AttributeDefinition
    {
        public AttributeDefinition(string name, string description, CompletionInfo completionInfo, bool isRequired)
        {
            Name = name;
            Description = description;
            CompletionInfo = completionInfo;
            IsRequired = isRequired;
        }

        public string Name { get; set; }
        public string Description { get; set; }
        public CompletionInfo CompletionInfo { get; set; }
        public bool IsRequired { get; set; }
    }
}
