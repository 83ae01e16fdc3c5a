/*
 * A Windows Forms window that compiles one code template, lets the user edit the resulting
 * instance's properties in a property grid, and renders output to one of three destinations chosen
 * by the constructor: a caller-supplied TextWriter, a file in an output directory, or the
 * on-screen Output Debug tab. Loading the form runs RefreshTemplate, which compiles through
 * CodeTemplateCompiler, puts the generated source into the debug text box and, only when there are
 * no errors, creates an instance for the grid and enables Generate. Each generation or recompile
 * replaces the instance, so property values are carried across through the savedProperties
 * hashtable: StoreTemplateProperties before the replacement, LoadTemplateProperties after it. The
 * right-hand output pane stays hidden until OutputClick toggles the expanded flag, and errors
 * expand it automatically. Double-clicking a "(line,position)" message in the Output tab moves the
 * selection to that spot in the generated source.
 */
using System; 
using System.IO;  
using System.Text;
using System.Drawing;
using System.Collections; 
using System.Windows.Forms;   
using System.Runtime.InteropServices;
using System.Text.RegularExpressions;
using CodeSmith;
using CodeSmith.Engine;

namespace CodeSmith.Gui
{
	/// <summary>
	/// Summary description for CodeTemplateGenerator.
	/// </summary>
	public class CodeTemplateGenerator : System.Windows.Forms.Form
	{
		[DllImport("user32.dll")]
		static extern IntPtr GetSystemMenu(IntPtr hWnd, bool bRevert);

		[DllImport("user32.dll")]
		static extern bool AppendMenu(IntPtr hMenu, int uFlags, int uIDNewItem, string lpNewItem);

		/// <summary>
		/// Property values captured from the current instance so they survive its replacement; null
		/// until the first store, and kept unchanged when a store runs with no instance.
		/// </summary>
		private System.Collections.Hashtable savedProperties;
		/// <summary>
		/// Target directory for file output, set only by the directory constructor; a trailing
		/// backslash is appended on first generate.
		/// </summary>
		private string l_strOutputPath;
		/// <summary>
		/// Full path of the rendered file, set only after RenderToFile returns, so it stays null
		/// for writer and preview output.
		/// </summary>
		private string l_strOutputFileName;
		/// <summary>
		/// Whether the output pane is shown. OutputClick flips it, so callers that only want to
		/// reveal the pane check it first and call OutputClick only when it is false.
		/// </summary>
		private bool expanded = false;
		/// <summary>
		/// Gates the refresh prompt in the template change handler.
		/// </summary>
		private bool l_boolEnableFileWatcher = true;
		
		private ICodeTemplateInfo codeTemplateInfo = null;
		private CodeTemplateCompiler compiler = null;
		/// <summary>
		/// When non-null, Generate renders into this writer and closes with OK; this branch wins
		/// over an output directory.
		/// </summary>
		private System.IO.TextWriter writer = null;
		/// <summary>
		/// Current template instance, also reassigned by the grid's SelectedObjectChanged handler,
		/// which sets it to null when the grid's object is not a CodeTemplate.
		/// </summary>
		private CodeTemplate codeTemplate = null;

		/// <summary>
		/// Each match is one line plus its \n or \r\n, with the text in LINE; a last line with no
		/// newline is not matched. For "ab\r\ncd\n" the matches are index 0 length 4 ("ab") and
		/// index 4 length 3 ("cd").
		/// </summary>
		private Regex regLineBreak = new Regex(@"(?<LINE>[^\r\n]*)\r?\n", RegexOptions.Compiled);
		private Regex regErrorMessages = new Regex(@"\((?<LINE>\d+),(?<POSITION>\d+)\)", RegexOptions.Compiled);
		
		private System.Windows.Forms.ToolTip tooltip;
		private System.Windows.Forms.Button outputButton;
		private System.Windows.Forms.Button cancelButton;
		private System.Windows.Forms.Button generateButton;
		private System.Windows.Forms.Panel panel;
		private System.Windows.Forms.Splitter splitter;
		private System.Windows.Forms.Panel panel1;
		private System.Windows.Forms.TabControl tabControl;
		private System.Windows.Forms.TabPage tabOutput;
		private System.Windows.Forms.TextBox outputTextBox;
		private System.Windows.Forms.TabPage tabTemplate;
		private System.Windows.Forms.ToolBar toolbar;
		private System.Windows.Forms.ToolBarButton toolbarOpenTemplate;
		private System.Windows.Forms.ToolBarButton toolbarCopyOutput;
		private System.Windows.Forms.Label label2;
		private System.Windows.Forms.Label label1;
		private System.Windows.Forms.ImageList imageList1;
		private System.Windows.Forms.ToolBarButton toolbarCopyProperties;
		private System.Windows.Forms.TabPage tabPage1;
		private System.Windows.Forms.ToolBarButton toolbarSaveOutput;
		private System.Windows.Forms.TextBox outputDebugTextBox;
    private System.Windows.Forms.TextBox debugTextBox;
		private CodeSmith.Gui.EnhancedPropertyGridControl propertyGrid;
		private System.Windows.Forms.Panel panel3;
		private System.Windows.Forms.ToolBarButton toolbarOpenProperties;
		private System.Windows.Forms.ToolBarButton toolbarSaveProperties;
		private System.Windows.Forms.ToolBarButton toolbarCompileToAssembly;
		private System.Windows.Forms.ToolBarButton toolbarRefreshTemplate;
		private System.Windows.Forms.ToolBarButton toolbarSeparator1;
		private System.Windows.Forms.ToolBarButton toolbarSeparator2;
		private System.Windows.Forms.ToolBarButton toolbarSeparator3;
		private System.Windows.Forms.ToolBarButton toolbarSeparator4;
		private System.Windows.Forms.ProgressBar progressBar;
		private System.ComponentModel.IContainer components;

		/// <summary>
		/// All three constructors run the license checks before InitializeComponent, so a refused
		/// feature throws before any control exists. This one has neither writer nor directory, so
		/// Generate previews on screen.
		/// </summary>
		public CodeTemplateGenerator(ICodeTemplateInfo info)
		{
			if(!CodeSmithLicense.AllowStandardFeature)
				throw new FeatureNotAllowedException("CodeTemplates");
			
			if(!CodeSmithLicense.ValidatePublisher(this))
				throw new InvalidPublisherException();		
			
			InitializeComponent();

			this.codeTemplateInfo = info;
			this.Text = "CodeSmith - " + info.FileName;
		}

		/// <summary>
		/// With a writer set, Generate renders into it and closes the form with DialogResult.OK.
		/// </summary>
		public CodeTemplateGenerator(ICodeTemplateInfo info, TextWriter writer)
		{
			if(!CodeSmithLicense.AllowStandardFeature)
				throw new FeatureNotAllowedException("CodeTemplates");

			if(!CodeSmithLicense.ValidatePublisher(this))
				throw new InvalidPublisherException();		
			
			InitializeComponent();

			this.codeTemplateInfo = info;
			this.writer = writer;
			this.Text = "CodeSmith - " + info.FileName;
		}

		/// <summary>
		/// With a non-empty directory, Generate writes a file named by the template into it.
		/// </summary>
		public CodeTemplateGenerator(ICodeTemplateInfo info, string outputDirectory)
		{
			if(!CodeSmithLicense.AllowStandardFeature)
				throw new FeatureNotAllowedException("CodeTemplates");

			if(!CodeSmithLicense.ValidatePublisher(this))
				throw new InvalidPublisherException();		

			InitializeComponent();

			this.codeTemplateInfo = info;
			this.l_strOutputPath = outputDirectory;
			this.Text = "CodeSmith - " + info.FileName;
		}
		
		/// <summary>
		/// Null unless a file render completed.
		/// </summary>
		public  string	OutputFileName		{get {return l_strOutputFileName;}}
		
		/// <summary>
		/// Persists only the left panel width; runs from the Closing handler.
		/// </summary>
		private void SaveSettings()
		{				
			Configuration.CodeTemplatePanelWidth = this.panel.Width;
			Configuration.Save();
		}

		private void LoadSettings()
		{			
			Configuration.RegisterForm("CodeTemplateGenerator", this);
						
			// A stored width of 0 means nothing was saved, so the designer width of 280 stays. The
			// form is then set to panel width plus 8, which shows only the left panel, e.g. a
			// stored 320 gives a 328-wide form.
			this.panel.Width = Configuration.CodeTemplatePanelWidth == 0 ? this.panel.Width : Configuration.CodeTemplatePanelWidth;				
			this.Width = this.panel.Width + 8;
		}

		public Configuration Configuration {
			// Fetched through GetConfiguration on every access rather than cached in this form.
			get {return Configuration.GetConfiguration();}
		}

		/// <summary>
		/// Clean up any resources being used.
		/// </summary>
		protected override void Dispose( bool disposing )
		{
			if( disposing )
			{
				if(components != null)
				{
					components.Dispose();
				}
			}
			base.Dispose( disposing );
		}

		#region Windows Form Designer generated code
		/// <summary>
		/// Required method for Designer support - do not modify
		/// the contents of this method with the code editor.
		/// </summary>
		private void InitializeComponent()
		{
			this.components = new System.ComponentModel.Container();
			System.Resources.ResourceManager resources = new System.Resources.ResourceManager(typeof(CodeTemplateGenerator));
			this.tooltip = new System.Windows.Forms.ToolTip(this.components);
			this.outputButton = new System.Windows.Forms.Button();
			this.progressBar = new System.Windows.Forms.ProgressBar();
			this.panel = new System.Windows.Forms.Panel();
			this.propertyGrid = new CodeSmith.Gui.EnhancedPropertyGridControl();
			this.cancelButton = new System.Windows.Forms.Button();
			this.generateButton = new System.Windows.Forms.Button();
			this.splitter = new System.Windows.Forms.Splitter();
			this.panel1 = new System.Windows.Forms.Panel();
			this.tabControl = new System.Windows.Forms.TabControl();
			this.tabOutput = new System.Windows.Forms.TabPage();
			this.outputTextBox = new System.Windows.Forms.TextBox();
			this.tabPage1 = new System.Windows.Forms.TabPage();
			this.outputDebugTextBox = new System.Windows.Forms.TextBox();
			this.tabTemplate = new System.Windows.Forms.TabPage();
      this.panel3 = new System.Windows.Forms.Panel();
			this.label2 = new System.Windows.Forms.Label();
			this.label1 = new System.Windows.Forms.Label();
			this.debugTextBox = new System.Windows.Forms.TextBox();      
			this.toolbar = new System.Windows.Forms.ToolBar();
			this.toolbarSeparator1 = new System.Windows.Forms.ToolBarButton();
			this.toolbarOpenTemplate = new System.Windows.Forms.ToolBarButton();
			this.toolbarSeparator2 = new System.Windows.Forms.ToolBarButton();
			this.toolbarRefreshTemplate = new System.Windows.Forms.ToolBarButton();
			this.toolbarCompileToAssembly = new System.Windows.Forms.ToolBarButton();
			this.toolbarSeparator3 = new System.Windows.Forms.ToolBarButton();
			this.toolbarCopyOutput = new System.Windows.Forms.ToolBarButton();
			this.toolbarSaveOutput = new System.Windows.Forms.ToolBarButton();
			this.toolbarSeparator4 = new System.Windows.Forms.ToolBarButton();
			this.toolbarCopyProperties = new System.Windows.Forms.ToolBarButton();
			this.toolbarSaveProperties = new System.Windows.Forms.ToolBarButton();
			this.toolbarOpenProperties = new System.Windows.Forms.ToolBarButton();
			this.imageList1 = new System.Windows.Forms.ImageList(this.components);
			this.panel.SuspendLayout();
			this.panel1.SuspendLayout();
			this.tabControl.SuspendLayout();
			this.tabOutput.SuspendLayout();
			this.tabPage1.SuspendLayout();
			this.tabTemplate.SuspendLayout();
			this.panel3.SuspendLayout();
			this.SuspendLayout();
			// 
			// outputButton
			// 
			this.outputButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.outputButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.outputButton.Location = new System.Drawing.Point(83, 472);
			this.outputButton.Name = "outputButton";
			this.outputButton.Size = new System.Drawing.Size(32, 23);
			this.outputButton.TabIndex = 3;
			this.outputButton.Text = ">>";
			this.tooltip.SetToolTip(this.outputButton, "Show template output");
			this.outputButton.Click += new System.EventHandler(this.OutputClick);
			// 
			// progressBar
			// 
			this.progressBar.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.progressBar.Location = new System.Drawing.Point(6, 472);
			this.progressBar.Name = "progressBar";
			this.progressBar.Size = new System.Drawing.Size(71, 23);
			this.progressBar.TabIndex = 5;
			this.tooltip.SetToolTip(this.progressBar, "Code generation progress");
			this.progressBar.Visible = false;
			// 
			// panel
			// 
			this.panel.Controls.Add(this.progressBar);
			this.panel.Controls.Add(this.propertyGrid);
			this.panel.Controls.Add(this.outputButton);
			this.panel.Controls.Add(this.cancelButton);
			this.panel.Controls.Add(this.generateButton);
			this.panel.Dock = System.Windows.Forms.DockStyle.Left;
			this.panel.Location = new System.Drawing.Point(0, 0);
			this.panel.Name = "panel";
			this.panel.Size = new System.Drawing.Size(280, 502);
			this.panel.TabIndex = 8;
			// 
			// propertyGrid
			// 
			this.propertyGrid.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.propertyGrid.CommandsVisibleIfAvailable = true;
			this.propertyGrid.LargeButtons = false;
			this.propertyGrid.LineColor = System.Drawing.SystemColors.ScrollBar;
			this.propertyGrid.Location = new System.Drawing.Point(0, 0);
			this.propertyGrid.Name = "propertyGrid";
			this.propertyGrid.OnlyControl = false;
			this.propertyGrid.PropertySetXMLSupportEnabled = true;
			this.propertyGrid.Size = new System.Drawing.Size(280, 464);
			this.propertyGrid.TabIndex = 4;
			this.propertyGrid.Text = "customPropertyGrid1";
			this.propertyGrid.ViewBackColor = System.Drawing.SystemColors.Window;
			this.propertyGrid.ViewForeColor = System.Drawing.SystemColors.WindowText;
			this.propertyGrid.SelectedObjectChanged += new CodeSmith.Gui.EnhancedPropertyGridControl.SelectedObjectChangedEventHandler(this.customPropertyGrid1_SelectedObjectChanged);
			// 
			// cancelButton
			// 
			this.cancelButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.cancelButton.DialogResult = System.Windows.Forms.DialogResult.Cancel;
			this.cancelButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.cancelButton.Location = new System.Drawing.Point(200, 472);
			this.cancelButton.Name = "cancelButton";
			this.cancelButton.TabIndex = 2;
			this.cancelButton.Text = "Cancel";
			this.cancelButton.Click += new System.EventHandler(this.CancelClick);
			// 
			// generateButton
			// 
			this.generateButton.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Right)));
			this.generateButton.Enabled = false;
			this.generateButton.FlatStyle = System.Windows.Forms.FlatStyle.System;
			this.generateButton.Location = new System.Drawing.Point(120, 472);
			this.generateButton.Name = "generateButton";
			this.generateButton.TabIndex = 1;
			this.generateButton.Text = "Generate";
			this.generateButton.Click += new System.EventHandler(this.GenerateButton_Click);
			// 
			// splitter
			// 
			this.splitter.Location = new System.Drawing.Point(280, 0);
			this.splitter.MinExtra = 100;
			this.splitter.MinSize = 100;
			this.splitter.Name = "splitter";
			this.splitter.Size = new System.Drawing.Size(3, 502);
			this.splitter.TabIndex = 9;
			this.splitter.TabStop = false;
			this.splitter.Visible = false;
			this.splitter.SplitterMoved += new System.Windows.Forms.SplitterEventHandler(this.splitter_SplitterMoved);
			// 
			// panel1
			// 
			this.panel1.Controls.Add(this.tabControl);
			this.panel1.Controls.Add(this.toolbar);
			this.panel1.Dock = System.Windows.Forms.DockStyle.Fill;
			this.panel1.Location = new System.Drawing.Point(280, 0);
			this.panel1.Name = "panel1";
			this.panel1.Size = new System.Drawing.Size(440, 502);
			this.panel1.TabIndex = 10;
			this.panel1.Visible = false;
			// 
			// tabControl
			// 
			this.tabControl.Appearance = System.Windows.Forms.TabAppearance.FlatButtons;
			this.tabControl.Controls.Add(this.tabOutput);
			this.tabControl.Controls.Add(this.tabPage1);
			this.tabControl.Controls.Add(this.tabTemplate);
			this.tabControl.Dock = System.Windows.Forms.DockStyle.Fill;
			this.tabControl.Location = new System.Drawing.Point(0, 26);
			this.tabControl.Name = "tabControl";
			this.tabControl.SelectedIndex = 0;
			this.tabControl.Size = new System.Drawing.Size(440, 476);
			this.tabControl.TabIndex = 4;
			// 
			// tabOutput
			// 
			this.tabOutput.Controls.Add(this.outputTextBox);
			this.tabOutput.Location = new System.Drawing.Point(4, 25);
			this.tabOutput.Name = "tabOutput";
			this.tabOutput.Size = new System.Drawing.Size(432, 447);
			this.tabOutput.TabIndex = 0;
			this.tabOutput.Text = "Output";
			// 
			// outputTextBox
			// 
			this.outputTextBox.BackColor = System.Drawing.SystemColors.Window;
			this.outputTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.outputTextBox.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.outputTextBox.Location = new System.Drawing.Point(0, 0);
			this.outputTextBox.Multiline = true;
			this.outputTextBox.Name = "outputTextBox";
			this.outputTextBox.ReadOnly = true;
			this.outputTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.outputTextBox.Size = new System.Drawing.Size(432, 447);
			this.outputTextBox.TabIndex = 5;
			this.outputTextBox.Text = "";
			this.outputTextBox.WordWrap = false;
			this.outputTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.outputTextBox_KeyDown);
			this.outputTextBox.DoubleClick += new System.EventHandler(this.outputTextBox_DoubleClick);
			// 
			// tabPage1
			// 
			this.tabPage1.Controls.Add(this.outputDebugTextBox);
			this.tabPage1.Location = new System.Drawing.Point(4, 25);
			this.tabPage1.Name = "tabPage1";
			this.tabPage1.Size = new System.Drawing.Size(432, 447);
			this.tabPage1.TabIndex = 2;
			this.tabPage1.Text = "Output Debug";
			// 
			// outputDebugTextBox
			// 
			this.outputDebugTextBox.BackColor = System.Drawing.SystemColors.Window;
			this.outputDebugTextBox.Dock = System.Windows.Forms.DockStyle.Fill;
			this.outputDebugTextBox.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.outputDebugTextBox.Location = new System.Drawing.Point(0, 0);
			this.outputDebugTextBox.Multiline = true;
			this.outputDebugTextBox.Name = "outputDebugTextBox";
			this.outputDebugTextBox.ReadOnly = true;
			this.outputDebugTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.outputDebugTextBox.Size = new System.Drawing.Size(432, 447);
			this.outputDebugTextBox.TabIndex = 6;
			this.outputDebugTextBox.Text = "";
			this.outputDebugTextBox.WordWrap = false;
			this.outputDebugTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.outputDebugTextBox_KeyDown);
			// 
			// tabTemplate
			// 
			this.tabTemplate.Controls.Add(this.panel3);
			this.tabTemplate.Controls.Add(this.debugTextBox);
			this.tabTemplate.Location = new System.Drawing.Point(4, 25);
			this.tabTemplate.Name = "tabTemplate";
			this.tabTemplate.Size = new System.Drawing.Size(432, 447);
			this.tabTemplate.TabIndex = 1;
			this.tabTemplate.Text = "Template Debug";
			this.tabTemplate.Visible = false;
			// 
			// panel3
			// 
			this.panel3.Anchor = ((System.Windows.Forms.AnchorStyles)(((System.Windows.Forms.AnchorStyles.Bottom | System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.panel3.Controls.Add(this.label2);
			this.panel3.Controls.Add(this.label1);
			this.panel3.Location = new System.Drawing.Point(0, 430);
			this.panel3.Name = "panel3";
			this.panel3.Size = new System.Drawing.Size(432, 16);
			this.panel3.TabIndex = 8;
			// 
			// label2
			// 
			this.label2.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label2.Location = new System.Drawing.Point(368, 1);
			this.label2.Name = "label2";
			this.label2.Size = new System.Drawing.Size(64, 16);
			this.label2.TabIndex = 1;
			this.label2.Text = "Character";
			// 
			// label1
			// 
			this.label1.Anchor = ((System.Windows.Forms.AnchorStyles)((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Right)));
			this.label1.Location = new System.Drawing.Point(298, 1);
			this.label1.Name = "label1";
			this.label1.Size = new System.Drawing.Size(64, 16);
			this.label1.TabIndex = 0;
			this.label1.Text = "Line";
			// 
			// debugTextBox
			// 
			this.debugTextBox.Anchor = ((System.Windows.Forms.AnchorStyles)((((System.Windows.Forms.AnchorStyles.Top | System.Windows.Forms.AnchorStyles.Bottom) 
				| System.Windows.Forms.AnchorStyles.Left) 
				| System.Windows.Forms.AnchorStyles.Right)));
			this.debugTextBox.BackColor = System.Drawing.SystemColors.Window;
			this.debugTextBox.Font = new System.Drawing.Font("Courier New", 9.75F, System.Drawing.FontStyle.Regular, System.Drawing.GraphicsUnit.Point, ((System.Byte)(0)));
			this.debugTextBox.Location = new System.Drawing.Point(0, 0);
			this.debugTextBox.Multiline = true;
			this.debugTextBox.Name = "debugTextBox";
			this.debugTextBox.ReadOnly = true;
			this.debugTextBox.ScrollBars = System.Windows.Forms.ScrollBars.Both;
			this.debugTextBox.Size = new System.Drawing.Size(432, 429);
			this.debugTextBox.TabIndex = 7;
			this.debugTextBox.Text = "";
			this.debugTextBox.WordWrap = false;
			this.debugTextBox.KeyDown += new System.Windows.Forms.KeyEventHandler(this.debugTextBox_KeyDown);
			this.debugTextBox.MouseDown += new System.Windows.Forms.MouseEventHandler(this.debugTextBox_MouseDown);
			this.debugTextBox.KeyUp += new System.Windows.Forms.KeyEventHandler(this.debugTextBox_KeyUp);
			// 
			// toolbar
			// 
			this.toolbar.Appearance = System.Windows.Forms.ToolBarAppearance.Flat;
			this.toolbar.Buttons.AddRange(new System.Windows.Forms.ToolBarButton[] {
																																							 this.toolbarSeparator1,
																																							 this.toolbarOpenTemplate,
																																							 this.toolbarSeparator2,
																																							 this.toolbarRefreshTemplate,
																																							 this.toolbarCompileToAssembly,
																																							 this.toolbarSeparator3,
																																							 this.toolbarCopyOutput,
																																							 this.toolbarSaveOutput,
																																							 this.toolbarSeparator4,
																																							 this.toolbarCopyProperties,
																																							 this.toolbarSaveProperties,
																																							 this.toolbarOpenProperties});
			this.toolbar.Divider = false;
			this.toolbar.DropDownArrows = true;
			this.toolbar.ImageList = this.imageList1;
			this.toolbar.Location = new System.Drawing.Point(0, 0);
			this.toolbar.Name = "toolbar";
			this.toolbar.ShowToolTips = true;
			this.toolbar.Size = new System.Drawing.Size(440, 26);
			this.toolbar.TabIndex = 8;
			this.toolbar.ButtonClick += new System.Windows.Forms.ToolBarButtonClickEventHandler(this.ToolbarClick);
			// 
			// toolbarSeparator1
			// 
			this.toolbarSeparator1.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolbarOpenTemplate
			// 
			this.toolbarOpenTemplate.ImageIndex = 0;
			this.toolbarOpenTemplate.Tag = "OpenTemplate";
			this.toolbarOpenTemplate.ToolTipText = "Open Template..";
			// 
			// toolbarSeparator2
			// 
			this.toolbarSeparator2.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolbarRefreshTemplate
			// 
			this.toolbarRefreshTemplate.ImageIndex = 1;
			this.toolbarRefreshTemplate.Tag = "RefreshTemplate";
			this.toolbarRefreshTemplate.ToolTipText = "Refresh Template";
			// 
			// toolbarCompileToAssembly
			// 
			this.toolbarCompileToAssembly.ImageIndex = 3;
			this.toolbarCompileToAssembly.Tag = "CompileToAssembly";
			this.toolbarCompileToAssembly.ToolTipText = "Compile Template to Assembly..";
			this.toolbarCompileToAssembly.Visible = false;
			// 
			// toolbarSeparator3
			// 
			this.toolbarSeparator3.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolbarCopyOutput
			// 
			this.toolbarCopyOutput.ImageIndex = 2;
			this.toolbarCopyOutput.Tag = "CopyOutput";
			this.toolbarCopyOutput.ToolTipText = "Copy Output To Clipboard";
			// 
			// toolbarSaveOutput
			// 
			this.toolbarSaveOutput.ImageIndex = 4;
			this.toolbarSaveOutput.Tag = "SaveOutput";
			this.toolbarSaveOutput.ToolTipText = "Save Output..";
			// 
			// toolbarSeparator4
			// 
			this.toolbarSeparator4.Style = System.Windows.Forms.ToolBarButtonStyle.Separator;
			// 
			// toolbarCopyProperties
			// 
			this.toolbarCopyProperties.ImageIndex = 2;
			this.toolbarCopyProperties.Tag = "CopyProperties";
			this.toolbarCopyProperties.ToolTipText = "Copy Properties To Clipboard";
			// 
			// toolbarSaveProperties
			// 
			this.toolbarSaveProperties.ImageIndex = 4;
			this.toolbarSaveProperties.Tag = "SaveProperties";
			this.toolbarSaveProperties.ToolTipText = "Save Properties to Xml File..";
			// 
			// toolbarOpenProperties
			// 
			this.toolbarOpenProperties.ImageIndex = 0;
			this.toolbarOpenProperties.Tag = "OpenProperties";
			this.toolbarOpenProperties.ToolTipText = "Open Properties from Xml File..";
			// 
			// imageList1
			// 
			this.imageList1.ImageSize = new System.Drawing.Size(16, 16);
			this.imageList1.ImageStream = ((System.Windows.Forms.ImageListStreamer)(resources.GetObject("imageList1.ImageStream")));
			this.imageList1.TransparentColor = System.Drawing.Color.Transparent;
			// 
			// CodeTemplateGenerator
			// 
			this.AcceptButton = this.generateButton;
			this.AutoScaleBaseSize = new System.Drawing.Size(5, 13);
			this.CancelButton = this.cancelButton;
			this.ClientSize = new System.Drawing.Size(720, 502);
			this.Controls.Add(this.splitter);
			this.Controls.Add(this.panel1);
			this.Controls.Add(this.panel);
			this.Icon = ((System.Drawing.Icon)(resources.GetObject("$this.Icon")));
			this.KeyPreview = true;
			this.MinimumSize = new System.Drawing.Size(100, 200);
			this.Name = "CodeTemplateGenerator";
			this.StartPosition = System.Windows.Forms.FormStartPosition.CenterScreen;
			this.Text = "CodeSmith Template Generator";
			this.KeyDown += new System.Windows.Forms.KeyEventHandler(this.CodeTemplateGenerator_KeyDown);
			this.Resize += new System.EventHandler(this.CodeTemplateGenerator_Resize);
			this.Closing += new System.ComponentModel.CancelEventHandler(this.CodeTemplateGenerator_Closing);
			this.Load += new System.EventHandler(this.CodeTemplateGenerator_Load);
			this.panel.ResumeLayout(false);
			this.panel1.ResumeLayout(false);
			this.tabControl.ResumeLayout(false);
			this.tabOutput.ResumeLayout(false);
			this.tabPage1.ResumeLayout(false);
			this.tabTemplate.ResumeLayout(false);
			this.panel3.ResumeLayout(false);
			this.ResumeLayout(false);

		}
		#endregion

		#region Non-Windows Form Designer code
		/// <summary>
		/// Intercepts the system-menu command with id 1000, the item appended in the Load handler;
		/// it shows About modally and returns without calling the base, so only that command skips
		/// default handling.
		/// </summary>
		protected override void WndProc(ref System.Windows.Forms.Message m) 
		{			
			if (m.Msg == 0x112)  // WM_SYSCOMMAND
			{
				// Check if the added system menu item was picked
				if (m.WParam.ToInt32() == 1000)
				{
					About ab = new About();
					ab.ShowDialog(this);
					return;
				}
			}
			
			// Pass message to default handler.
			base.WndProc(ref m);
		}
		#endregion

		#region Event Handlers
	
		/// <summary>
		/// Order matters: the menu is extended once the handle exists, the Template Debug tab is
		/// dropped, and settings are loaded before compiling so that an error-driven expand starts
		/// from the restored width.
		/// </summary>
		private void CodeTemplateGenerator_Load(object sender, System.EventArgs e)
		{									
			// Not under Mono, whose user32 lacks these calls.
			try {
			IntPtr sysMenuHandle = GetSystemMenu(this.Handle, false);
			
			// The first call appends an entry with id 0 and no text, the second the item with id
			// 1000 that WndProc looks for.
			AppendMenu(sysMenuHandle, 0x800, 0, string.Empty);
			AppendMenu(sysMenuHandle, 0x000, 1000, "Preferences...");
			} catch (TypeLoadException) { }
			
			// After removal the tab control holds Output at index 0 and Output Debug at index 1,
			// which the SelectedIndex values 0 and 1 elsewhere depend on.
			this.tabControl.TabPages.Remove(this.tabTemplate);

			this.Cursor = Cursors.WaitCursor;

			LoadSettings();
			
			RefreshTemplate();
			
			UpdateCursorPosition();
			
			this.Cursor = Cursors.Default;
		}
			
		private void RefreshTemplate()
		{												
			// Plain recompile of the current template, no debug, no assembly output.
			this.RefreshTemplate(null, null, null, false, false);
		}

		private void RefreshTemplate(bool debug)
		{												
			// Recompile with the compiler's Debug flag set as given.
			this.RefreshTemplate(null, null, null, debug, false);
		}

    /// <summary>
    /// Builds a new compiler each call, so any earlier compiler and instance are dropped. Compiler
    /// messages go to outputTextBox through TextBoxWriter. Generate is only ever enabled here, on a
    /// clean compile; on compile errors the grid is cleared and the output pane expanded, and
    /// thrown exceptions are written into the Output tab instead of propagating.
    /// </summary>
    private void RefreshTemplate(string outputFile, string assemblyNamespace, string assemblyTypeName, bool debug, bool outputAssembly)
    {      
      try
      {
        this.Cursor = Cursors.WaitCursor;
                
        // Cleared first so a failed compile does not leave the previous template's source for line
        // navigation.
        this.debugTextBox.Text = String.Empty;
                
        this.compiler = new CodeTemplateCompiler(this.codeTemplateInfo);
        this.compiler.CompilerOutputWriter = new TextBoxWriter(outputTextBox, false);
                
        this.tabControl.SelectedIndex = 0;
        
        this.compiler.Debug = debug;
        
        // Namespace and type name are overridden only when non-empty, so blank dialog fields keep
        // the compiler's own values.
        if(assemblyNamespace != null && assemblyNamespace.Length > 0)
          this.compiler.Namespace = assemblyNamespace;
                
        if(assemblyTypeName != null && assemblyTypeName.Length > 0)
          this.compiler.TypeName = assemblyTypeName;
        
        // outputFile and outputAssembly come from CompileToAssembly; an ordinary refresh passes
        // null and false.
        this.compiler.Compile(outputFile, outputAssembly);
									
        // The generated source is what ShowLineCharPosition and the cursor labels index into.
        this.debugTextBox.Text = this.compiler.GeneratedAssemblySourceCode;

        if(this.compiler.Errors.Count == 0)
        {
          this.codeTemplate = this.compiler.CreateInstance();
          this.propertyGrid.SelectedObject = this.codeTemplate;
          this.generateButton.Enabled = true;
        }
        else 
        {
          if(!expanded)
            this.OutputClick(null, EventArgs.Empty);
         						
          this.propertyGrid.SelectedObject = null;
        }
      }
      catch(FileLoadException fle)
      {			
        // FileLoadException gets a readable explanation naming the file, followed by the full
        // exception text.
        this.outputTextBox.Text = string.Format("A reference to the file '{0}' could not be loaded properly.\r\n\r\nWhen a dependency of an assembly cannot be loaded then the assembly cannot be loaded too. It is recommended that you stop using this assembly\r\n\r\nSee Microsft's Knowledge Base Article #326629 for more information.", fle.FileName);
        this.outputTextBox.Text += "\r\n\r\n" + fle.ToString();
        
        if(!expanded)
          this.OutputClick(null, EventArgs.Empty);
      }
      catch(Exception e)
      {			
        this.outputTextBox.Text = e.ToString();
        
        if(!expanded)
          this.OutputClick(null, EventArgs.Empty);
      }
      finally
      {
        this.Cursor = Cursors.Default;
      }
		}

		/// <summary>
		/// Picks the first matching destination: writer, then output directory, then on-screen
		/// preview. Each branch stores the current property values, creates a fresh instance from
		/// the same compiler, attaches progress, restores the values and renders; the store must
		/// precede CreateInstance because the old instance is replaced.
		/// </summary>
		private void GenerateButton_Click(object sender, System.EventArgs e)
		{			
			this.Cursor = Cursors.WaitCursor;
			this.progressBar.Minimum = 0;
			this.progressBar.Maximum = 100;
			this.progressBar.Value = 0;
			this.progressBar.Visible = true;
			this.outputDebugTextBox.Text = string.Empty;
			
      try
      {
        if(this.writer != null)
        {
          StoreTemplateProperties();
          this.codeTemplate = this.compiler.CreateInstance();
          this.codeTemplate.Progress.OnProgress += new ProgressEventHandler(this.OnProgress);
          LoadTemplateProperties();
          this.codeTemplate.Render(writer);
          
          this.DialogResult = DialogResult.OK;
          this.Close();
				}
				else if(this.l_strOutputPath != null && this.l_strOutputPath.Length > 0)
				{
					bool overwrite = false;

					// Makes plain concatenation form a path: "C:\out" plus "x.cs" becomes
					// "C:\out\x.cs".
					if(!this.l_strOutputPath.EndsWith(@"\"))
						this.l_strOutputPath += @"\";

					// The file name is taken from the instance being edited, before the fresh one
					// is created.
					string fileFullPath = this.l_strOutputPath + this.codeTemplate.GetFileName();

					// Declining either prompt returns early; the finally block still hides the
					// progress bar and restores the cursor.
					if (!System.IO.Directory.Exists(this.l_strOutputPath))
					{
						DialogResult choice = MessageBox.Show(this, "The target directory does not exist. \r\nWould you like to create this directory?", "CodeSmith", MessageBoxButtons.YesNo, MessageBoxIcon.Question );
			
						if(choice == DialogResult.Yes)
							System.IO.Directory.CreateDirectory(this.l_strOutputPath);
						else
							return;
					}

					// overwrite becomes true only after the user confirms; a file that does not
					// yet exist is rendered with false.
					if (System.IO.File.Exists (fileFullPath))
					{
						DialogResult choice = MessageBox.Show(this, "A file with the same name already exists in the target directory. \r\nWould you like to overwrite this file?", "CodeSmith", MessageBoxButtons.YesNo, MessageBoxIcon.Question );

						if(choice == DialogResult.Yes)
							overwrite = true;
						else
							return;
					}
			
					StoreTemplateProperties();
					this.codeTemplate = this.compiler.CreateInstance();
					this.codeTemplate.Progress.OnProgress += new ProgressEventHandler(this.OnProgress);
					LoadTemplateProperties();
					this.codeTemplate.RenderToFile(fileFullPath, overwrite);
					this.l_strOutputFileName = fileFullPath;
					this.DialogResult = DialogResult.OK;
					this.Close();
				}				
				else
				{
					StoreTemplateProperties();
					this.codeTemplate = this.compiler.CreateInstance();
					this.codeTemplate.Progress.OnProgress += new ProgressEventHandler(this.OnProgress);
					LoadTemplateProperties();
					// Preview leaves the form open, shows the pane and selects the Output Debug
					// tab.
					this.outputDebugTextBox.Text = this.codeTemplate.RenderToString();
					
					if(!expanded)
						this.OutputClick(null, EventArgs.Empty);
					
					this.tabControl.SelectedIndex = 1;
				}
			}
			catch(CodeTemplateValidationException ex)
			{
				StringBuilder errors = new StringBuilder();

				// Joins each validation message on its own line into one message box.
				for(int i=0; i < ex.ValidationErrors.Count; i++)
					errors.Append(ex.ValidationErrors[i].Message + "\r\n");

				MessageBox.Show(this, errors.ToString(), ex.ValidationErrors.Count == 1 ? "Required Properties Not Set" : "Required Properties Not Set", MessageBoxButtons.OK, MessageBoxIcon.Error); 
			}
			catch(ApplicationException cex)
			{
				// Other ApplicationExceptions get a short box; any remaining exception type falls
				// to the next clause, which writes the full trace into the Output tab.
				MessageBox.Show(this, cex.Message, "Nested Template Error", MessageBoxButtons.OK, MessageBoxIcon.Error); 
			}
			catch(Exception ex)
			{			
				if(!expanded)
					this.OutputClick(null, EventArgs.Empty);
				this.tabControl.SelectedIndex = 0;
				this.outputTextBox.Text = ex.ToString();
			}
			finally
			{	
				// Detaches from whichever instance is current at this point, which after a
				// successful CreateInstance is the newly rendered one.
				if(this.codeTemplate != null)
					this.codeTemplate.Progress.OnProgress -= new ProgressEventHandler(this.OnProgress);
								
				this.progressBar.Visible = false;
				this.Cursor = Cursors.Default;
			}
		}		 		
		
		/// <summary>
		/// Toggles the output pane. Expanding uses the stored expanded width if positive, else adds
		/// 300, so a 288-wide form becomes 588; the minimum width keeps at least 100 pixels right
		/// of the panel. Collapsing first stores the current width, then shrinks back to panel
		/// width plus 8.
		/// </summary>
		private void OutputClick(object sender, System.EventArgs e)
		{			
			this.expanded = !expanded;
						
			if(this.expanded)
			{
        this.tooltip.SetToolTip(this.outputButton, "Hide template output");
				this.outputButton.Text = "<<";
				
				panel1.Visible = true;
				splitter.Visible = true;
				
        if(this.Configuration.OutputExpandedWidth > 0)
          this.Width = this.Configuration.OutputExpandedWidth;
        else
          this.Width += 300;
					
        this.MinimumSize = new System.Drawing.Size(this.panel.Width + 100, 200);
			}
			else
			{
        this.tooltip.SetToolTip(this.outputButton, "Show template output");
				this.outputButton.Text = ">>";
				this.MinimumSize = new System.Drawing.Size(100, 200);
        this.Configuration.OutputExpandedWidth = this.Width;

				panel1.Visible = false;
				splitter.Visible = false;
				this.Width = this.panel.Width + 8;
			}
		}

		private void ToolbarClick(object sender, System.Windows.Forms.ToolBarButtonClickEventArgs e)
		{			
			// Dispatches on the Tag strings assigned to each toolbar button in
			// InitializeComponent.
			switch(e.Button.Tag.ToString())
			{
				case "OpenTemplate":
					OpenFileDialog openTemplateDialog = new OpenFileDialog();
					
					openTemplateDialog.CheckFileExists = true;
          openTemplateDialog.Filter = "CodeSmith Template (*.cst;*.cs;*.xml;*.vb)|*.cst;*.cs;*.xml;*.vb|CSharp (*.cs;*.xml)|*.cs;*.xml|XML (*.xml)|*.xml|VB (*.vb;*.xml)|*.vb;*.xml|All files (*.*)|*.*";
					
					DialogResult openTemplateResult = openTemplateDialog.ShowDialog(this);

					if(openTemplateResult == System.Windows.Forms.DialogResult.OK)
					{
						// Disabled before the refresh; it comes back on only if the new template
						// compiles without errors.
						this.generateButton.Enabled = false;
					
						// Opening another template does not store or restore properties, so the
						// grid shows the new instance as created.
						this.codeTemplateInfo = new CodeTemplateInfo(openTemplateDialog.FileName);
						this.RefreshTemplate();
            this.Text = "CodeSmith - " + codeTemplateInfo.FileName;
					}

					break;
				case "RefreshTemplate":
					// Recompiles in debug mode without carrying property values over.
					this.RefreshTemplate(true);
					break;
				case "CopyOutput":
					// Copies the last preview render, and only when there is text.
					if(this.outputDebugTextBox.Text.Length > 0)
						System.Windows.Forms.Clipboard.SetDataObject(this.outputDebugTextBox.Text);
					break;
				case "CopyProperties":
					if(this.codeTemplate != null)
					{
						string xml = this.codeTemplate.SavePropertiesToXml();
						System.Windows.Forms.Clipboard.SetDataObject(xml);
					}
					break;
				case "OpenProperties":
					if(this.codeTemplate != null)
					{
						OpenFileDialog openPropertiesDialog = new OpenFileDialog();					
						openPropertiesDialog.CheckFileExists = true;
						openPropertiesDialog.Filter = "CodeSmith Properties (*.cst.property.xml)|*.cst.property.xml|All files (*.*)|*.*";

						DialogResult savePropertiesResult = openPropertiesDialog.ShowDialog(this);

						if(savePropertiesResult == System.Windows.Forms.DialogResult.OK)
						{
							try
							{
								this.codeTemplate.RestorePropertiesFromXmlFile(openPropertiesDialog.FileName);
								// Clearing and then reassigning the selected object makes the grid
								// load the instance again and show the restored values.
								this.propertyGrid.SelectedObject = null;
								this.propertyGrid.SelectedObject = this.codeTemplate;
							}
							catch(Exception ex)
							{
								ErrorDialog.Show(this, String.Format("Failed attempting load property values from XML file '{0}'.", openPropertiesDialog.FileName), ex.ToString());
							}
						}
					}
					
					break;
				case "SaveProperties":
					if(this.codeTemplate != null)
					{
						SaveFileDialog savePropertiesDialog = new SaveFileDialog();
						savePropertiesDialog.AddExtension = true;
						// With AddExtension on, this extension is added when the user types a name
						// without one.
						savePropertiesDialog.DefaultExt = "cst.property.xml";							
						savePropertiesDialog.Filter = "CodeSmith Properties (*.cst.property.xml)|*.cst.property.xml|XML files (*.xml)|*.xml|All files (*.*)|*.*||";
					
						DialogResult savePropertiesResult = savePropertiesDialog.ShowDialog(this);

						if(savePropertiesResult == System.Windows.Forms.DialogResult.OK)
							this.codeTemplate.SavePropertiesToXmlFile(savePropertiesDialog.FileName);
					}
					break;
				case "SaveOutput":
					if(this.outputDebugTextBox.Text.Length > 0)
					{
						SaveFileDialog saveOutputDialog = new SaveFileDialog();
						// Suggests the template's own output file name.
						saveOutputDialog.FileName = this.codeTemplate.GetFileName();
						DialogResult saveOutputResult = saveOutputDialog.ShowDialog(this);

						if(saveOutputResult == DialogResult.OK)
						{
							// FileMode.Create truncates an existing file; Encoding.UTF8.GetBytes
							// writes no byte order mark.
							System.IO.FileStream stream = new FileStream(saveOutputDialog.FileName, FileMode.Create, FileAccess.Write);
							byte[] data = System.Text.Encoding.UTF8.GetBytes(this.outputDebugTextBox.Text);
							stream.Write(data, 0, data.Length);
							stream.Close();
						}
					}
					break;
				case "CompileToAssembly":
						CompileToAssemblyDialog compileToAssemblyDialog = new CompileToAssemblyDialog();
					
						DialogResult compileToAssemblyResult = compileToAssemblyDialog.ShowDialog(this);

						if(compileToAssemblyResult == System.Windows.Forms.DialogResult.OK)
						{
							// RefreshTemplate replaces the instance, so values are stored before
							// it and restored onto the new one after.
							this.StoreTemplateProperties();
							this.RefreshTemplate(compileToAssemblyDialog.AssemblyNameTextBox.Text, compileToAssemblyDialog.NamespaceTextBox.Text, compileToAssemblyDialog.TypeNameTextBox.Text, false, true);
							this.LoadTemplateProperties();
						}

					break;
				default:
					break;
			}
		}

		private void StoreTemplateProperties()
		{	
			// Does nothing without an instance, leaving any earlier saved set in place.
			if(this.codeTemplate != null)
				this.savedProperties = this.codeTemplate.SavePropertiesToHashtable();
		}

		private void LoadTemplateProperties()
		{
			// Needs both an instance and a saved set; the grid is then rebound so it shows the
			// restored values.
			if(this.codeTemplate != null && this.savedProperties != null)
			{
				this.codeTemplate.RestorePropertiesFromHashtable(this.savedProperties);
				this.propertyGrid.SelectedObject = null;
				this.propertyGrid.SelectedObject = this.codeTemplate;
			}
		}
		
		private void CodeTemplateGenerator_Closing(object sender, System.ComponentModel.CancelEventArgs e)
		{
			this.SaveSettings();
		}
		
		private void CancelClick(object sender, System.EventArgs e)
		{
			this.Close();
		}

		private void CodeTemplateGenerator_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// KeyPreview is on, so the form sees these keys before the focused control. Ctrl+G
			// calls the generate handler directly; Ctrl+T copies the preview output when there is
			// any.
			if(e.Control && e.KeyCode == Keys.G)
				this.GenerateButton_Click(this, EventArgs.Empty);
				
			if (e.Control && e.KeyCode == Keys.T && this.outputDebugTextBox.Text.Length > 0)
				System.Windows.Forms.Clipboard.SetDataObject(this.outputDebugTextBox.Text);
		}

		private void codeTemplateInfo_OnTemplateChangedNotification(object sender, System.IO.FileSystemEventArgs e)
		{
			// The hash is compared before and after Refresh, so the prompt appears only when the
			// flag is on, the change type is Changed and the hash differs.
			int beforeHashCode = this.codeTemplateInfo.GetHashCode();
			this.codeTemplateInfo.Refresh();		
			
			if (this.l_boolEnableFileWatcher && e.ChangeType == WatcherChangeTypes.Changed && beforeHashCode != this.codeTemplateInfo.GetHashCode())
			{
				DialogResult choice = MessageBox.Show(this, this.codeTemplateInfo.FileName + " was modified after the Code Generator window was opened. \r\nWould you like to refresh the code template?", "CodeSmith", MessageBoxButtons.YesNo, MessageBoxIcon.Question );
			
				if(choice == DialogResult.Yes)
				{
					// Store, refresh, load keeps the user's property values across the recompile.
					this.StoreTemplateProperties();
					this.RefreshTemplate();
					this.LoadTemplateProperties();
				}
			}
		}

		private void debugTextBox_KeyUp(object sender, System.Windows.Forms.KeyEventArgs e)
		{			
			this.UpdateCursorPosition();			
		}

		private void debugTextBox_MouseDown(object sender, System.Windows.Forms.MouseEventArgs e)
		{			
			this.UpdateCursorPosition();
		}

		private void UpdateCursorPosition()
		{
			int position = debugTextBox.SelectionStart + debugTextBox.SelectionLength;
			int line;
			int charpos;
			
			// At the very start, or with no selection, the labels fall back to their plain
			// captions.
			if(position <= 0)
			{
				label1.Text = "Line";
				label2.Text = "Character";
				return;
			}
						
			line = 0;
			charpos = 0;	

			MatchCollection lines = this.regLineBreak.Matches(debugTextBox.Text);
			if(lines.Count > 0)
			{
				for(int i=0;i<lines.Count;i++)
				{
					if(lines[i].Index <= position && lines[i].Index + lines[i].Length > position)
					{
						line = i + 1;
						charpos = position - lines[i].Index + 1;
					}
				}
			}
			else
			{
				line = 1;
				charpos = position;
			}
			
			label1.Text = "Line " + line.ToString();
			label2.Text = "Character " + charpos.ToString();
		}

		/// <summary>
		/// Finds the line containing the caret, without its line break, or the whole text when it
		/// has no newline, and jumps to the first "(line,position)" found in it; lines without one
		/// are ignored.
		/// </summary>
		private void outputTextBox_DoubleClick(object sender, System.EventArgs e)
		{
			int position = outputTextBox.SelectionStart;
			string currentLine = "";

			MatchCollection lines = this.regLineBreak.Matches(outputTextBox.Text);
			int i;
			
			if(lines.Count > 0)
			{
				for(i=0;i<lines.Count;i++)
				{
					if(lines[i].Index <= position && lines[i].Index + lines[i].Length > position)
						currentLine = lines[i].Groups["LINE"].Value;
				}
			}
			else
			{
				currentLine = this.outputTextBox.Text;
			}

			Match errorMatch = this.regErrorMessages.Match(currentLine);

			if(errorMatch.Success)
				this.ShowLineCharPosition(Convert.ToInt32(errorMatch.Groups["LINE"].Value), Convert.ToInt32(errorMatch.Groups["POSITION"].Value));
					
		}
		
		private void ShowLineCharPosition(int outputLineNumber, int	outputCharacterPosition)
		{
			int position = 1;
			
			if(outputLineNumber <=0) outputLineNumber = 1;
			if(outputCharacterPosition <= 0) outputCharacterPosition = 1;

			MatchCollection lines = this.regLineBreak.Matches(this.debugTextBox.Text);

			if(outputLineNumber <= lines.Count)
				position = lines[outputLineNumber-1].Index + outputCharacterPosition - 1;
			else
				position = this.debugTextBox.Text.Length;
			
				
			this.tabControl.SelectedIndex = 2;
			this.debugTextBox.Focus();
			this.debugTextBox.SelectionStart = position;
			this.debugTextBox.SelectionLength = 1;
			this.debugTextBox.ScrollToCaret();

			this.UpdateCursorPosition();
		}
		
		/// <summary>
		/// Counts only newline-terminated lines; the result is passed to GoToLineDialog.
		/// </summary>
		private int GetDebugLineCount()
		{
			MatchCollection lines = this.regLineBreak.Matches(this.debugTextBox.Text);
			return lines.Count;
		}

		private void outputTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Control A
			if(e.KeyCode == Keys.A && e.Control)
			{
				this.outputTextBox.SelectionStart = 0;
				this.outputTextBox.SelectionLength = this.outputTextBox.Text.Length;
			}
		}

		private void debugTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{		
			// Control A
			if(e.KeyCode == Keys.A && e.Control)
			{
				this.debugTextBox.SelectionStart = 0;
				this.debugTextBox.SelectionLength = this.debugTextBox.Text.Length;
			}
	
			// Control G
			if(e.KeyCode == Keys.G && e.Control)
			{
				int lines = this.GetDebugLineCount();
				GoToLineDialog goToLineDialog = new GoToLineDialog(lines);

				DialogResult goToLineResult = goToLineDialog.ShowDialog(this);
				
				if(goToLineResult == System.Windows.Forms.DialogResult.OK)
					this.ShowLineCharPosition(goToLineDialog.LineNumber, 0);
			}
		}

		private void outputDebugTextBox_KeyDown(object sender, System.Windows.Forms.KeyEventArgs e)
		{
			// Control A
			if(e.KeyCode == Keys.A && e.Control)
			{
				this.outputDebugTextBox.SelectionStart = 0;
				this.outputDebugTextBox.SelectionLength = this.outputDebugTextBox.Text.Length;
			}
		}

		/// <summary>
		/// Maximizing disables the pane button and forces the pane open. While collapsed in the
		/// normal state the panel tracks the form width minus 8, the inverse of the plus 8 used
		/// elsewhere; while expanded the width is recorded for the next expand.
		/// </summary>
		private void CodeTemplateGenerator_Resize(object sender, System.EventArgs e)
		{
			// Enable/Disable output button
			if(this.WindowState == FormWindowState.Normal)
				this.outputButton.Enabled = true;

			if(this.WindowState == FormWindowState.Maximized)
			{
				this.outputButton.Enabled = false;

				if(!expanded)
					this.OutputClick(this, EventArgs.Empty);
			}

			// Resize panel width to match window width
			if(!expanded)
			{
				if(this.WindowState == FormWindowState.Normal && this.panel.Width != this.Width-8)
					this.panel.Width = this.Width-8;
			}
			else
			{
        this.Configuration.OutputExpandedWidth = this.Width;
			}
		}

		private void splitter_SplitterMoved(object sender, System.Windows.Forms.SplitterEventArgs e)
		{
			// Same rule as OutputClick: keep at least 100 pixels to the right of the resized
			// panel.
			this.MinimumSize = new System.Drawing.Size(this.panel.Width + 100, 200);
		}

		private void customPropertyGrid1_SelectedObjectChanged(object sender, System.EventArgs e)
		{
			// The as cast yields null when the grid holds nothing or another type.
			this.codeTemplate = propertyGrid.SelectedObject as CodeTemplate;
		}

		private void OnProgress(object sender, ProgressEventArgs e)
		{
			// Range and value are copied straight from the template's progress event.
			this.progressBar.Minimum = e.MinimumValue;
			this.progressBar.Maximum = e.MaximumValue;
			this.progressBar.Value = e.Value;
		}
		
		#endregion // Event Handlers

	}
}
