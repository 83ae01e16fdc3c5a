namespace CodeSmith.Engine
{
	/// <summary>
	/// What a property refresher is told: the template, the property, its current value and the
	/// template's folder.
	/// </summary>
	public class PropertyRefresherContext : PropertySerializerContext
	{
		public object PropertyValue { get; set; }
	}
}
