// Stand-in for the editor framework's ClassificationType (namespace ActiproSoftware.Text.Implementation).
namespace ActiproSoftware.Text.Implementation
{
	public class ClassificationType : IClassificationType
	{
		public ClassificationType(string key, string description)
		{
			Key = key;
			Description = description;
		}

		public string Key { get; }
		public string Description { get; }
	}
}
