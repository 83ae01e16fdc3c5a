/*
 * A PropertyGrid that lets Tab and Shift+Tab move from one property to the next, even across
 * category boundaries. It does this by walking a flattened list of grid items that is built lazily
 * and thrown away whenever SelectedObject is assigned. A context menu exports and imports a
 * CodeTemplate's property values as XML, either through the clipboard or a file. The same menu
 * also resets the selected property and toggles the description pane. After a successful import,
 * the grid shows the loaded template and raises SelectedObjectChanged, so the owner can pick up
 * the new object.
 */
using System;
using System.Collections;
using System.ComponentModel;
using System.IO;
using System.Windows.Forms;

using CodeSmith.Engine;

namespace CodeSmith.Gui
{
	public class EnhancedPropertyGridControl : PropertyGrid
	{
		/// <summary>
		/// When true, the popup handler shows the clipboard and XML import/export items for
		/// CodeTemplate objects.
		/// </summary>
		private bool _propertySetXMLSupportEnabled = true;
		
		public delegate void SelectedObjectChangedEventHandler(object sender, EventArgs e);
		/// <summary>
		/// This event is raised only by the clipboard and file import handlers. Assigning
		/// SelectedObject directly does not raise it.
		/// </summary>
		public event SelectedObjectChangedEventHandler SelectedObjectChanged;

		public EnhancedPropertyGridControl()
		{
			InitializeComponent();
		}

		/// <summary>
		/// When onlyControl is true, Tab on the last property wraps to the first one instead of
		/// letting focus leave the grid.
		/// </summary>
		public EnhancedPropertyGridControl(bool onlyControl) {
			InitializeComponent();
			_onlyControl = onlyControl;
		}

		public bool PropertySetXMLSupportEnabled
		{
			get { return _propertySetXMLSupportEnabled; }
			set { _propertySetXMLSupportEnabled = value; }
		}
		
		private bool _onlyControl = false;

		public bool OnlyControl
		{
			get { return _onlyControl; }
			set { _onlyControl = value; }
		}

		[DesignerSerializationVisibility(DesignerSerializationVisibility.Hidden),Browsable(false)]
		public new object SelectedObject
		{
			get { return base.SelectedObject; }
			set 
			{ 
				// Dropping the cache makes the flattened item list rebuild for the new object.
				// Assigning null first clears the grid, so passing in the same instance again
				// still repopulates it; the import and reset handlers rely on this.
				_gridItemsList = null;
				base.SelectedObject = null;
				base.SelectedObject = value;
			}
		}

		#region ProcessKeyPreview

		protected override bool ProcessKeyPreview(ref Message m)
		{
			// The low 16 bits of WParam hold the virtual-key code. Only a WM_KEYDOWN (0x100) for
			// Tab is intercepted.
			Keys keyData =  (Keys)((int) m.WParam & 0xffff);
			
			if(m.Msg == 0x100 &&
			   keyData == Keys.Tab)
			{
				// Shift+Tab on the first property returns to base handling, so focus can leave the
				// grid. Tab with any other modifier, such as Ctrl, always goes to base handling.
				if((ModifierKeys & Keys.Shift) == Keys.Shift)
				{
					if (this.MoveToPreviousProperty())
						return true;
					else
						return base.ProcessKeyPreview(ref m);
				}
				else if(ModifierKeys == Keys.None)
				{
					if (this.MoveToNextProperty())
						return true;
					else
					{
						// On the last property, plain Tab wraps to the first item only in
						// OnlyControl mode. Otherwise focus is allowed to move on.
						if (this.OnlyControl)
						{
							this.MoveToFirstProperty();
							return true;
						}
						else
							return base.ProcessKeyPreview(ref m);
					}
				}
				else
					return base.ProcessKeyPreview(ref m);
			}
			else
				return base.ProcessKeyPreview(ref m);
		}

		#endregion

		#region PropertyGrid Always Tab Complement

		/// <summary>
		/// This cache is null until first read. It is reset whenever SelectedObject is set, so a
		/// list built while nothing was selected stays empty until then.
		/// </summary>
		private ArrayList _gridItemsList = null;

		private ArrayList GridItemsList
		{
			get 
			{ 
				if (_gridItemsList == null)
					this.GetGridItems();
				
				return _gridItemsList;
			}
		}

		public void MoveToFirstProperty()
		{
			if (this.GridItemsList.Count > 0)
			{
				((GridItem)this.GridItemsList[0]).Select();
				SendKeys.Send("{TAB}");
			}
		}

		/// <summary>
		/// Climbs from the selected item to the root, meaning the first ancestor whose type is
		/// named PropertyGridView or that has no parent. It then flattens one level: children of
		/// category entries are added, and other top-level items are added as they are. For
		/// example, categories A{x,y} and B{z} give [x,y,z], so Tab from y lands on z.
		/// </summary>
		private void GetGridItems()
		{
			_gridItemsList = new ArrayList();
				
			if (this.SelectedGridItem == null)
				return;
				
			GridItem parentGridItem = this.SelectedGridItem.Parent;
				
			while (parentGridItem.Parent != null && parentGridItem.GetType().Name != "PropertyGridView")
			{
				parentGridItem = parentGridItem.Parent;
			}

			for(int i=0; i< parentGridItem.GridItems.Count; i++)
			{
				if (parentGridItem.GridItems[i].GetType().Name == "CategoryGridEntry")
				{
					for(int ii=0; ii <  parentGridItem.GridItems[i].GridItems.Count; ii++)
					{
						_gridItemsList.Add(parentGridItem.GridItems[i].GridItems[ii]);
					}
				}
				else
				{
					_gridItemsList.Add(parentGridItem.GridItems[i]);
				}
			}
		}

		private int GetCurrentIndex(GridItem item)
		{
			// Returns -1 for items not in the list, such as a category row or an expanded
			// sub-property. With -1, both move methods return false.
			return this.GridItemsList.IndexOf(item);
		}

		public bool MoveToNextProperty()
		{
			int currentIndex = GetCurrentIndex(this.SelectedGridItem);

			// With three items, index 1 selects index 2 and returns true. Index 2, the last,
			// returns false.
			if(currentIndex >= 0 && currentIndex < this.GridItemsList.Count-1)
			{
				((GridItem)this.GridItemsList[currentIndex+1]).Select();
				SendKeys.Send("{TAB}");
				return true;
			}
			return false;
		}

		public bool MoveToPreviousProperty()
		{
			int currentIndex = GetCurrentIndex(this.SelectedGridItem);

			// Index 0 returns false, so Shift+Tab falls back to base handling. Unlike the forward
			// move, no Tab keystroke is sent after selecting.
			if(currentIndex > 0 && currentIndex <= this.GridItemsList.Count - 1)
			{
				((GridItem)this.GridItemsList[currentIndex-1]).Select();
				return true;
			}
			return false;
		}

		#endregion

		#region ContextMenu

		private ContextMenu cmnuPropertiesSet;
		private MenuItem mnuXMLImportProperties;
		private MenuItem mnuXMLExportProperties;
		private MenuItem mnuPSClipboardImportProperties;
		private MenuItem mnuPSClipboardExportProperties;
		private MenuItem mnuResetCurrentProperty;
		private MenuItem mnuPropertyGridSep1;
		private System.Windows.Forms.MenuItem mnuPropertyGridSep2;
		private System.Windows.Forms.MenuItem mnuPropertyGridSep3;
		private System.Windows.Forms.MenuItem mnuShowHelp;

		private void cmnuProperty_Popup(object sender, System.EventArgs e)
		{
			if (this.PropertySetXMLSupportEnabled && this.SelectedObject is CodeTemplate)
			{
				mnuPropertyGridSep1.Visible = true;
				mnuXMLImportProperties.Visible = true;
				mnuXMLExportProperties.Visible = true;
				mnuPropertyGridSep2.Visible = true;
				mnuPSClipboardExportProperties.Visible = true;
				mnuPSClipboardImportProperties.Visible = true;
			}
			else
			{
				mnuPropertyGridSep1.Visible = false;
				mnuXMLImportProperties.Visible = false;
				mnuXMLExportProperties.Visible = false;
				mnuPropertyGridSep2.Visible = false;
				mnuPSClipboardExportProperties.Visible = false;
				mnuPSClipboardImportProperties.Visible = false;
			}

			if (this.SelectedGridItem != null && this.SelectedGridItem.GridItemType == GridItemType.Property)
			{
				// Reset writes null into the property, so it stays disabled for value types and
				// read-only properties.
				if (this.SelectedGridItem.PropertyDescriptor.PropertyType.IsValueType || this.SelectedGridItem.PropertyDescriptor.IsReadOnly)
					this.mnuResetCurrentProperty.Enabled = false;
				else
					this.mnuResetCurrentProperty.Enabled = true;
			}
			else
				this.mnuResetCurrentProperty.Enabled = false;
			
		}

		private void mnuPSExport_Click(object sender, System.EventArgs e)
		{
			CodeTemplate codeTemplate = this.SelectedObject as CodeTemplate;

			if (codeTemplate != null)
			{
				string propertiesXml = codeTemplate.SavePropertiesToXml();
				Clipboard.SetDataObject(propertiesXml);
			}
		}

		private void mnuPSImport_Click(object sender, System.EventArgs e)
		{
			CodeTemplate codeTemplate = this.SelectedObject as CodeTemplate;

			if (codeTemplate != null)
			{
				IDataObject iData = Clipboard.GetDataObject();
				// If the clipboard holds no text, propertiesXml is null. Any exception from
				// restoring is swallowed, so a failed paste shows nothing and raises no event.
				string propertiesXml = iData.GetData(typeof(string)) as string;
				
				try
				{
					codeTemplate.RestorePropertiesFromXml(propertiesXml,codeTemplate.CodeTemplateInfo.DirectoryName);
					// Reassigning the same instance refreshes the grid so the restored values
					// appear.
					this.SelectedObject = codeTemplate;
					this.OnSelectedObjectChanged(EventArgs.Empty);
				}
				catch 
				{
				}
				
			}
		}

		private void mnuXMLExport_Click(object sender, System.EventArgs e)
		{
			CodeTemplate codeTemplate = this.SelectedObject as CodeTemplate;

			if (codeTemplate != null)
			{
				SaveFileDialog saveFileDialog = new SaveFileDialog();
				saveFileDialog.AddExtension = true;
				// With AddExtension set, a name typed without an extension gets ".cst.xml"
				// appended.
				saveFileDialog.DefaultExt = ".cst.xml";
				saveFileDialog.Filter = "Property Set File (*.cst.xml)|*.cst.xml|All XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
			
				DialogResult result = saveFileDialog.ShowDialog(this);
			
				if(result == DialogResult.OK) 
				{
					// A false result, from a declined read-only prompt or a bad path, cancels the
					// save.
					if (!this.ValidateFileName(saveFileDialog.FileName))
						return;
						
					codeTemplate.SavePropertiesToXmlFile(saveFileDialog.FileName);
				}
			}
		}
		
		/// <summary>
		/// Returns true when the file does not exist, is not read-only, or the user agrees to clear
		/// the flag. Any exception, such as an invalid path or denied access, shows an error and
		/// returns false.
		/// </summary>
		private bool ValidateFileName(string fileName)
		{
			try 
			{	
				if(File.Exists(fileName))
				{
					FileInfo info = new FileInfo(fileName);
			
					if((info.Attributes & FileAttributes.ReadOnly) == FileAttributes.ReadOnly)
					{
						DialogResult result = MessageBox.Show(this, string.Format("This file \"{0}\" is marked as read only.\n\nWould you like to continue saving the file and remove the read only flag?", info.Name), "Warning", MessageBoxButtons.YesNo,MessageBoxIcon.Question,MessageBoxDefaultButton.Button2);
						if (result == DialogResult.Yes)
							info.Attributes = info.Attributes ^ FileAttributes.ReadOnly;
						else
							return false;
					}
				}
			}
			catch 
			{
				MessageBox.Show(this,"The file path supplied is invalid, or you do not have permission to save to this path.", "Warning", MessageBoxButtons.OK,MessageBoxIcon.Error);
				return false;
			}

			return true;
		}

		private void mnuXMLImport_Click(object sender, System.EventArgs e)
		{
			CodeTemplate codeTemplate = this.SelectedObject as CodeTemplate;

			if (codeTemplate != null)
			{
				OpenFileDialog openFileDialog = new OpenFileDialog();
				openFileDialog.CheckFileExists = true;
				openFileDialog.Filter = "Property Set File (*.cst.xml)|*.cst.xml|All XML Files (*.xml)|*.xml|All Files (*.*)|*.*";
			
				DialogResult result = openFileDialog.ShowDialog(this);
				if(result == DialogResult.OK) 
				{
					try
					{
						// The file is loaded into a fresh instance of the same runtime type, which
						// needs a parameterless constructor. If loading fails, the original object
						// stays in the grid untouched.
						codeTemplate = (CodeTemplate)Activator.CreateInstance(codeTemplate.GetType());
						codeTemplate.RestorePropertiesFromXmlFile(openFileDialog.FileName);
						
						this.SelectedObject = codeTemplate;
						this.OnSelectedObjectChanged(EventArgs.Empty);
					}
					catch(Exception exc)
					{
						ErrorDialog.Show(this,string.Format("Unable to get properties information from property xml: {0}",openFileDialog.FileName),exc.ToString());
					}
				}
			}
		}

		protected virtual void OnSelectedObjectChanged(EventArgs e)
		{
			if(this.SelectedObjectChanged != null)
				this.SelectedObjectChanged(this, e);
		}

		private void mnuResetCurrentProperty_Click(object sender, System.EventArgs e)
		{
			if (this.SelectedGridItem != null && this.SelectedGridItem.GridItemType == GridItemType.Property)
			{
				try
				{
					// The object is kept in a local because setting SelectedObject to null below
					// would lose the reference.
					object selectedObject = this.SelectedObject;
					this.SelectedGridItem.PropertyDescriptor.SetValue(this.SelectedObject, null);
					this.SelectedObject = null;
					// Cycling through null and back redraws the grid with the value after the
					// reset. Any exception from SetValue is swallowed.
					this.SelectedObject = selectedObject;
				}
				catch { }
			}
		}

		private void mnuShowHelp_Click(object sender, System.EventArgs e)
		{
			this.mnuShowHelp.Checked = !this.mnuShowHelp.Checked;
			// The Descriptions item starts checked, so the first click hides the help pane.
			this.HelpVisible = this.mnuShowHelp.Checked;
		}

		#endregion

		#region Component Designer generated code
		
		private void InitializeComponent()
		{
			this.cmnuPropertiesSet = new ContextMenu();
			this.mnuXMLExportProperties = new MenuItem();
			this.mnuXMLImportProperties = new MenuItem();
			this.mnuPSClipboardExportProperties = new MenuItem();
			this.mnuPSClipboardImportProperties = new MenuItem();
			this.mnuPropertyGridSep1 = new MenuItem();
			this.mnuResetCurrentProperty = new MenuItem();
			this.mnuPropertyGridSep2 = new MenuItem();
			this.mnuPropertyGridSep3 = new MenuItem();
			this.mnuShowHelp = new MenuItem();
			this.SuspendLayout();
			// 
			// cmnuPropertiesSet
			// 
			this.cmnuPropertiesSet.MenuItems.AddRange(new MenuItem[] {
																		 this.mnuPSClipboardExportProperties,
																		 this.mnuPSClipboardImportProperties,
																		 this.mnuPropertyGridSep1,
																		 this.mnuXMLExportProperties,
																		 this.mnuXMLImportProperties,
																		 this.mnuPropertyGridSep2,
																		 this.mnuResetCurrentProperty,
																		 this.mnuPropertyGridSep3,
																		 this.mnuShowHelp});
			this.cmnuPropertiesSet.Popup += new System.EventHandler(this.cmnuProperty_Popup);
			// 
			// mnuXMLExportProperties
			// 
			this.mnuXMLExportProperties.Index = 3;
			this.mnuXMLExportProperties.Text = "Export Properties to XML";
			this.mnuXMLExportProperties.Click += new System.EventHandler(this.mnuXMLExport_Click);
			// 
			// mnuXMLImportProperties
			// 
			this.mnuXMLImportProperties.Index = 4;
			this.mnuXMLImportProperties.Text = "Import Properties from XML";
			this.mnuXMLImportProperties.Click += new System.EventHandler(this.mnuXMLImport_Click);
			// 
			// mnuPSClipboardExportProperties
			// 
			this.mnuPSClipboardExportProperties.Index = 0;
			this.mnuPSClipboardExportProperties.Text = "Export Properties to Clipboard";
			this.mnuPSClipboardExportProperties.Click += new System.EventHandler(this.mnuPSExport_Click);
			// 
			// mnuPSClipboardImportProperties
			// 
			this.mnuPSClipboardImportProperties.Index = 1;
			this.mnuPSClipboardImportProperties.Text = "Import Properties from Clipboard";
			this.mnuPSClipboardImportProperties.Click += new System.EventHandler(this.mnuPSImport_Click);
			// 
			// mnuPropertyGridSep1
			// 
			this.mnuPropertyGridSep1.Index = 2;
			this.mnuPropertyGridSep1.Text = "-";
			// 
			// mnuResetCurrentProperty
			// 
			this.mnuResetCurrentProperty.Enabled = false;
			this.mnuResetCurrentProperty.Index = 6;
			this.mnuResetCurrentProperty.Text = "Reset";
			this.mnuResetCurrentProperty.Click += new System.EventHandler(this.mnuResetCurrentProperty_Click);
			// 
			// mnuPropertyGridSep2
			// 
			this.mnuPropertyGridSep2.Index = 5;
			this.mnuPropertyGridSep2.Text = "-";
			// 
			// mnuPropertyGridSep3
			// 
			this.mnuPropertyGridSep3.Index = 7;
			this.mnuPropertyGridSep3.Text = "-";
			// 
			// mnuShowHelp
			// 
			this.mnuShowHelp.Checked = true;
			this.mnuShowHelp.Index = 8;
			this.mnuShowHelp.Text = "Descriptions";
			this.mnuShowHelp.Click += new System.EventHandler(this.mnuShowHelp_Click);
			// 
			// EnhancedPropertyGrid
			// 
			this.Name = "CodeSmithPropertyGridComponent";
			this.ContextMenu = cmnuPropertiesSet;
			this.Size = new System.Drawing.Size(264, 376);
			this.ResumeLayout(false);
		}

		#endregion

	}
}
