/*
 * Lets a property grid edit an XmlSchema-valued property through a modal open-file dialog filtered
 * to .xsd files. The chosen file is loaded through XmlSchemaSerializer.LoadSchema and written back
 * to the property. GetEditStyle reports Modal, so the grid offers a button that calls EditValue.
 * The dialog is created once per editor instance and reused on later edits.
 */
namespace CodeSmith.Engine {
	using System;
	using System.ComponentModel;
	using System.Drawing.Design;
	using System.Windows.Forms;
    using System.Windows.Forms.Design;
    using System.Xml.Schema;

    public class XmlSchemaFilePicker : UITypeEditor
    {
        private IWindowsFormsEditorService editorService = null;
        private OpenFileDialog _openFileDialog = null;

        public override object EditValue(ITypeDescriptorContext context, IServiceProvider provider, object value)
        {
            if (provider != null)
            {
                editorService = (IWindowsFormsEditorService)provider.GetService(typeof(IWindowsFormsEditorService));
                // The editor service doubles as the dialog owner; when it is not a Control, no
                // dialog appears and the incoming value passes through unchanged.
                Control editControl = editorService as Control;

                if (editControl != null)
                {   
                    if (_openFileDialog == null)
                        _openFileDialog = new OpenFileDialog();
                    
                    _openFileDialog.CheckFileExists = true;
                    _openFileDialog.DefaultExt = @".xsd";
                    _openFileDialog.Multiselect = false;
                    _openFileDialog.Title = "Select an XSD file:";
                    _openFileDialog.Filter = "XSD Schema Files (*.xsd)|*.xsd|All Files (*.*)|*.*";
                    
                    DialogResult result = _openFileDialog.ShowDialog(editControl);

                    // Cancel keeps the original value. The dialog path is absolute, so LoadSchema
                    // needs no base path here.
                    if (result == DialogResult.OK)
                    {
                        XmlSchema schema = XmlSchemaSerializer.LoadSchema(_openFileDialog.FileName, string.Empty);
                        value = schema;
                    }
                }
            }

            // The value is stored through the property descriptor as well as returned, so a
            // cancelled edit writes the old value back.
            context.PropertyDescriptor.SetValue(context.Instance, value);
            return value;
        }

        private static void ShowCompileError(object sender, ValidationEventArgs e)
        {
            Console.WriteLine("Validation Error: {0}", e.Message);
        }

        public override UITypeEditorEditStyle GetEditStyle(ITypeDescriptorContext context)
        {
            return UITypeEditorEditStyle.Modal;
        }
    }
}
