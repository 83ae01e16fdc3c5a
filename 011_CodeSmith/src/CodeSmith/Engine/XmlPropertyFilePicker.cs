using System;
using System.ComponentModel;
using System.Drawing.Design;
using System.Windows.Forms;

namespace CodeSmith.Engine
{
	/// <summary>
	/// Modal editor of an XML property: the user picks an XML file, which is loaded as the
	/// property's type and kept as the property's source file.
	/// </summary>
	public class XmlPropertyFilePicker : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			using (var openFileDialog = new OpenFileDialog { CheckFileExists = true, DefaultExt = ".xml", Multiselect = false, Title = "Select an XML file:", Filter = "XML Files (*.xml)|*.xml|All Files (*.*)|*.*" })
			{
				if (openFileDialog.ShowDialog() != DialogResult.OK)
					return value;

				var serializerContext = new PropertySerializerContext
				{
					Instance = context.Instance as CodeTemplate,
					PropertyInfo = context.Instance.GetType().GetProperty(context.PropertyDescriptor.Name),
					WorkingDirectory = string.Empty
				};

				return new XmlPropertySerializer().ParseDefaultValue(serializerContext, openFileDialog.FileName);
			}
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			return UITypeEditorEditStyle.Modal;
		}
	}
}
