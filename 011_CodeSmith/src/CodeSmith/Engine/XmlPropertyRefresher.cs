namespace CodeSmith.Engine
{
	/// <summary>
	/// Reloads an XML property from the file it was read from (recorded by XmlPropertySerializer
	/// in the template's ContextData); a value typed in stays as it is.
	/// </summary>
	public class XmlPropertyRefresher : IPropertyRefresher
	{
		public object Refresh(PropertyRefresherContext context)
		{
			string key = string.Format("@__{0}_{1}_FileSource", context.Instance.GetType().Name, context.PropertyInfo.Name);
			string sourceFile = context.Instance.ContextData[key];
			if (string.IsNullOrEmpty(sourceFile))
				return context.PropertyValue;

			return new XmlPropertySerializer().ParseDefaultValue(context, sourceFile) ?? context.PropertyValue;
		}
	}
}
