using System;
using System.ComponentModel;
using System.Globalization;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Shows an XML property in a property grid: its members can be expanded, and text typed in
	/// (inline XML or the path of an XML file) is loaded as the property's type.
	/// </summary>
	public class XmlPropertyDirectiveTypeConverter : ExpandableObjectConverter
	{
		public override bool CanConvertFrom(ITypeDescriptorContext context, Type sourceType)
		{
			return sourceType == typeof(string) || base.CanConvertFrom(context, sourceType);
		}

		public override object ConvertFrom(ITypeDescriptorContext context, CultureInfo culture, object value)
		{
			if (!(value is string) || context == null || context.Instance == null || context.PropertyDescriptor == null)
				return base.ConvertFrom(context, culture, value);

			var serializerContext = new PropertySerializerContext
			{
				Instance = context.Instance as CodeTemplate,
				PropertyInfo = context.Instance.GetType().GetProperty(context.PropertyDescriptor.Name)
			};

			return new XmlPropertySerializer().LoadProperty(serializerContext, value);
		}
	}
}
