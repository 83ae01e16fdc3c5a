/*
 * Property grid editor that opens a modal file dialog for choosing an .xsd file and sets the
 * edited property to the XmlSchema parsed from it.
 */
using System;
using System.Windows.Forms;
using System.Xml.Schema;
using System.ComponentModel;
using System.Drawing.Design;

namespace CodeSmith.Engine
{
	public class XmlSchemaFilePicker : UITypeEditor
	{
		public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
		{
			var openFileDialog =
				new OpenFileDialog()
				{	// http://msdn.microsoft.com/en-us/library/system.windows.forms.filedialog_properties.aspx
					CheckFileExists = true,
					DefaultExt = ".xsd",
					Multiselect = false,
					Title = "Select an XSD file:",
					Filter = "XSD Schema Files (*.xsd)|*.xsd|All Files (*.*)|*.*",
				};

			var result = openFileDialog.ShowDialog();	// http://msdn.microsoft.com/en-us/library/system.windows.forms.dialogresult.aspx
			// On cancel, the incoming value is kept but is still written back through the property
			// descriptor.
			if (result == DialogResult.OK)
			{
				// FileName is a full path, so no working directory is needed.
				XmlSchema schema = XmlSchemaSerializer.LoadSchema(openFileDialog.FileName, string.Empty);
				value = schema;
			}
			context.PropertyDescriptor.SetValue(context.Instance, value);
			return value;
		}

		public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
		{
			// Modal makes the grid show an ellipsis button that calls EditValue.
			return UITypeEditorEditStyle.Modal;
		}
	}
}
