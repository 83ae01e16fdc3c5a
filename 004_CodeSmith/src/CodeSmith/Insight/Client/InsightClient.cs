namespace CodeSmith.Insight.Client
{
	#region Using Directives

	using System;
	using System.CodeDom.Compiler;
	using System.Collections.Generic;
	using System.Collections.ObjectModel;
	using System.Diagnostics;
	using System.Dynamic;
	using System.Runtime.Serialization;

	#endregion

	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[Serializable]
	[DataContract(Name="CaseReport", Namespace="http://schemas.codesmithtools.com/insight/v2")]
	[DebuggerDisplay("MessageIdentifier: {MessageIdentifier}, CaseType: {CaseType}")]
	[DebuggerStepThrough()]
	public class CaseReport : global::CodeSmith.Insight.Client.ReportBase
	{
		[OptionalField()]
		private global::CodeSmith.Insight.Client.AttachmentCollection AttachmentsField;
		
		[OptionalField()]
		private global::CodeSmith.Insight.Client.CaseType CaseTypeField;
		
		[OptionalField()]
		private string ClientVersionField;
		
		[OptionalField()]
		private global::CodeSmith.Insight.Client.CustomFieldDictionary CustomFieldsField;
		
		[OptionalField()]
		private global::CodeSmith.Insight.Client.ExceptionDetail ExceptionDetailField;
		
		[OptionalField()]
		private string ReportHashField;
		
		[OptionalField()]
		private global::CodeSmith.Insight.Client.TagCollection TagsField;
		
		[OptionalField()]
		private string TitleField;
		
		internal CaseReport() : 
				base()
		{
			this.MessageIdentifier = Guid.NewGuid();
			this.Attachments = new AttachmentCollection();
			this.CustomFields = new CustomFieldDictionary(StringComparer.OrdinalIgnoreCase);
			this.Tags = new TagCollection();
			
			this.ProjectId = InsightManager.Current.Configuration.ProjectId;
			this.ClientVersionField = "1.0.0.11508";
		}
		
		internal CaseReport(Exception ex) : 
			this()
		{
			this.CaseType = CaseType.CrashReport;
			
			if (ex.GetType().FullName == "System.Web.HttpUnhandledException" && ex.InnerException != null)
				this.Title = ex.InnerException.Message;
			else
				this.Title = ex.GetBaseException().Message;
			
			this.ExceptionDetail = new ExceptionDetail(ex);
			this.CalculateHash();
		}
		
		public void AddDefaultInformation()
		{
			try
			{
				if (InsightManager.Current.Configuration.EnableAddRequestInfo)
					this.AddRequestInfo();
			}
			catch (Exception ex)
			{
				Diagnostics.InsightTraceSwitch.TraceError(ex.Message);
			}
			
			try
			{
				if (InsightManager.Current.Configuration.EnableAddUsageStats)
					this.AddUsageStats();
			}
			catch (Exception ex)
			{
				Diagnostics.InsightTraceSwitch.TraceError(ex.Message);
			}
			
			try
			{
				if (InsightManager.Current.Configuration.EnableAddMachineInfo)
					this.AddMachineInfo();
			}
			catch (Exception ex)
			{
				Diagnostics.InsightTraceSwitch.TraceError(ex.Message);
			}
			
			try
			{
				if (InsightManager.Current.Configuration.EnableAddLoadedModules)
					this.AddLoadedModules();
			}
			catch (Exception ex)
			{
				Diagnostics.InsightTraceSwitch.TraceError(ex.Message);
			}
			
			try
			{
				if (InsightManager.Current.Configuration.EnableAddScreenShot && this.CaseType == CaseType.CrashReport)
					this.AddScreenshot();
			}
			catch (Exception ex)
			{
				Diagnostics.InsightTraceSwitch.TraceError(ex.Message);
			}
			
			try
			{
				if (InsightManager.Current.Configuration.RecentHistoryLogLimit > 0)
					this.AddTraceInfo();
			}
			catch (Exception ex)
			{
				Diagnostics.InsightTraceSwitch.TraceError(ex.Message);
			}
			
			foreach (string tag in InsightManager.Current.Tags)
				this.Tags.Add(tag);
			
			this.CustomFields.Add("Platform", string.Format("{0}, ({1})", CodeSmith.Insight.Client.ExtendedInfo.MachineInfo.Create().OperatingSystemVersion, CodeSmith.Insight.Client.ExtendedInfo.MachineInfo.Create().Architecture));
			
			var assembly = CodeSmith.Core.Helpers.AssemblyHelper.GetRootAssembly();
			if (assembly != null)
				this.CustomFields.Add("Version", assembly.GetName().Version.ToString());
			
			var section = Configuration.ConfigurationReader.GetApplicationConfiguration();
			if (section == null)
				return;

			foreach (Configuration.NameValueConfigurationElement field in section.CustomFields)
			{
				if (!string.IsNullOrEmpty(field.Name))
					this.CustomFields.Add(field.Name, field.Value);
			}

			foreach (string tag in section.Tags)
			{
				if (!string.IsNullOrEmpty(tag))
					this.Tags.Add(tag);
			}
		}
		
		public void AddLoadedModules()
		{
			this.AddLoadedModules(true);
		}
		
		public void AddLoadedModules(bool ignoreSystemAssemblies)
		{
			this.AddXml("LoadedModules.xml", CodeSmith.Insight.Client.ExtendedInfo.ModuleInfo.Create(ignoreSystemAssemblies).ToXml(), "http://schemas.codesmithtools.com/insight/moduledata");
		}
		
		public void AddXml(string fileName)
		{
			var xml = System.IO.File.ReadAllText(fileName);
			this.AddXml(System.IO.Path.GetFileName(fileName), xml, string.Empty);
		}
		
		public void AddXml(string name, string xml)
		{
			this.AddXml(name, xml, string.Empty);
		}
		
		public void AddXml(string name, string xml, string @namespace)
		{
			if (string.IsNullOrEmpty(@namespace))
				@namespace = CodeSmith.Core.Helpers.XmlHelper.GetFirstNamespace(xml);
			
			var attachment = new Attachment();
			attachment.Name = name;
			attachment.ContentType = "text/xml";
			attachment.Namespace = @namespace;
			attachment.Data = System.Text.Encoding.Default.GetBytes(xml);
			
			this.Attachments.Add(attachment);
		}
		
		public void AddMachineInfo()
		{
			this.AddXml("MachineInfo.xml", CodeSmith.Insight.Client.ExtendedInfo.MachineInfo.Create().ToXml(), "http://schemas.codesmithtools.com/insight/machinedata");
		}
		
		public void AddTraceInfo()
		{
			foreach (object listener in System.Diagnostics.Trace.Listeners)
			{
				if (listener is Diagnostics.InsightTraceListener)
				{
					Diagnostics.InsightTraceListener insightListener = (Diagnostics.InsightTraceListener)listener;
					this.AddXml("TraceInfo.xml", insightListener.ToXml(), "http://schemas.codesmithtools.com/insight/tracedata");
					break;
				}
			}
		}
		
		public void AddRequestInfo()
		{
			if (!ExtendedInfo.RequestInfo.InHttpContext)
				return;
			
			this.AddXml("RequestInfo.xml", ExtendedInfo.RequestInfo.Create().ToXml(), "http://schemas.codesmithtools.com/insight/requestdata");
		}
		
		public void AddScreenshot(IntPtr handle)
		{
			if (ExtendedInfo.RequestInfo.InHttpContext)
				return;
			
			var attachment = new Attachment();
			using (var image = Core.Helpers.ImageHelper.CaptureWindow(handle))
			{
				attachment.Name = "CurrentWindow.jpg";
				attachment.ContentType = "image/jpeg";
				attachment.Data = Core.Helpers.ImageHelper.GetBytes(image);
			}
			
			this.Attachments.Add(attachment);
		}
		
		public void AddScreenshot()
		{
			this.AddScreenshot(false);
		}
		
		public void AddScreenshot(bool entireDesktop)
		{
			if (ExtendedInfo.RequestInfo.InHttpContext)
				return;
			
			var attachment = new Attachment();
			using (var image = entireDesktop ? Core.Helpers.ImageHelper.CaptureDesktop() : Core.Helpers.ImageHelper.CaptureForegroundWindow())
			{
				attachment.Name = entireDesktop ? "Desktop.jpg" : "Screenshot.jpg";
				attachment.ContentType = "image/jpeg";
				attachment.Data = Core.Helpers.ImageHelper.GetBytes(image);
			}
			
			this.Attachments.Add(attachment);
		}
		
		public void AddFile(string filePath)
		{
			if (filePath == null)
				throw new ArgumentNullException("filePath");
			
			var file = new System.IO.FileInfo(filePath);
			if (!file.Exists)
				throw new System.IO.FileNotFoundException("The file is not found.", filePath);
			
			var attachment = new Attachment();
			attachment.Name = file.Name;
			attachment.SourcePath = filePath;
			attachment.ContentType = Core.Helpers.FileHelper.GetContentType(file.Extension);
			this.Attachments.Add(attachment);
		}
		
		public void AddFile(string fileName, byte[] buffer)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (buffer.Length == 0)
				throw new ArgumentOutOfRangeException("buffer", "The buffer lenght must be greater then zero.");
			
			string extension = System.IO.Path.GetExtension(fileName);
			this.AddFile(fileName, buffer, Core.Helpers.FileHelper.GetContentType(extension));
		}
		
		public void AddFile(string fileName, byte[] buffer, string contentType)
		{
			if (fileName == null)
				throw new ArgumentNullException("fileName");
			if (buffer == null)
				throw new ArgumentNullException("buffer");
			if (buffer.Length == 0)
				throw new ArgumentOutOfRangeException("buffer", "The buffer lenght must be greater then zero.");
			
			var attachment = new Attachment();
			attachment.Name = fileName;
			attachment.Data = buffer;
			attachment.ContentType = contentType;
			
			this.Attachments.Add(attachment);
		}
		
		public void AddUsageStats()
		{
			if (ExtendedInfo.RequestInfo.InHttpContext)
				return;
			
			this.AddXml("Usage.xml", ExtendedInfo.UsageInfo.ToXml(), "http://schemas.codesmithtools.com/insight/usagedata");
		}
		
		public void AddObject(object target)
		{
			this.AddObject(target, 0, null);
		}
		
		public void AddObject(object target, int depth)
		{
			this.AddObject(target, depth, null);
		}
		
		public void AddObject(object target, params string[] exclusions)
		{
			this.AddObject(target, 0, exclusions);
		}
		
		public void AddObject(object target, IEnumerable<string> exclusions)
		{
			this.AddObject(target, 0, exclusions);
		}
		
		public void AddObject(object target, int depth, params string[] exclusions)
		{
			this.AddObject(target, depth, exclusions != null ? new System.Collections.Generic.List<string>(exclusions) : null);
		}
		
		public void AddObject(object target, int depth, IEnumerable<string> exclusions)
		{
			var output = new Core.IO.StringEncodedWriter();
			var xmlWriter = new System.Xml.XmlTextWriter(output);
			Core.Helpers.ObjectDumper.WriteXml(target, depth, exclusions, xmlWriter);
			
			this.AddXml(target.GetType().Name, output.ToString(), "http://schemas.codesmithtools.com/insight/objectdata");
		}
		
		public void CalculateHash()
		{
			if (!string.IsNullOrEmpty(this.ReportHash))
				return;
			
			if (this.ExceptionDetail == null)
				return;
			
			this.ReportHash = this.ExceptionDetail.ExceptionHash;
			
			if (string.IsNullOrEmpty(this.ExceptionDetail.ExceptionSignature))
				return;
			
			bool includeSignatureInCustomField = InsightManager.Current.Configuration.GetBoolean("IncludeExceptionSignature", false);
			
			if (includeSignatureInCustomField)
				this.CustomFields["ExceptionSignature"] = this.ExceptionDetail.ExceptionSignature;
		}
		
		public static CaseReport Load(System.Xml.XmlReader reader)
		{
			System.Runtime.Serialization.DataContractSerializer serializer = new System.Runtime.Serialization.DataContractSerializer(typeof(CaseReport));
			CaseReport report = (CaseReport)serializer.ReadObject(reader);
			return report;
		}
		
		[DataMember()]
		public AttachmentCollection Attachments
		{
			get
			{
				return this.AttachmentsField;
			}
			set
			{
				if ((object.ReferenceEquals(this.AttachmentsField, value) != true))
				{
					this.AttachmentsField = value;
					this.RaisePropertyChanged("Attachments");
				}
			}
		}
		
		[DataMember()]
		public CaseType CaseType
		{
			get
			{
				return this.CaseTypeField;
			}
			set
			{
				if ((this.CaseTypeField.Equals(value) != true))
				{
					this.CaseTypeField = value;
					this.RaisePropertyChanged("CaseType");
				}
			}
		}
		
		[DataMember()]
		public string ClientVersion
		{
			get
			{
				return this.ClientVersionField;
			}
			internal set
			{
				if ((object.ReferenceEquals(this.ClientVersionField, value) != true))
				{
					this.ClientVersionField = value;
					this.RaisePropertyChanged("ClientVersion");
				}
			}
		}
		
		[DataMember()]
		public CustomFieldDictionary CustomFields
		{
			get
			{
				return this.CustomFieldsField;
			}
			set
			{
				if ((object.ReferenceEquals(this.CustomFieldsField, value) != true))
				{
					this.CustomFieldsField = value;
					this.RaisePropertyChanged("CustomFields");
				}
			}
		}
		
		[DataMember()]
		public ExceptionDetail ExceptionDetail
		{
			get
			{
				return this.ExceptionDetailField;
			}
			set
			{
				if ((object.ReferenceEquals(this.ExceptionDetailField, value) != true))
				{
					this.ExceptionDetailField = value;
					this.RaisePropertyChanged("ExceptionDetail");
				}
			}
		}
		
		[DataMember()]
		public string ReportHash
		{
			get
			{
				return this.ReportHashField;
			}
			set
			{
				if ((object.ReferenceEquals(this.ReportHashField, value) != true))
				{
					this.ReportHashField = value;
					this.RaisePropertyChanged("ReportHash");
				}
			}
		}
		
		[DataMember()]
		public TagCollection Tags
		{
			get
			{
				return this.TagsField;
			}
			set
			{
				if ((object.ReferenceEquals(this.TagsField, value) != true))
				{
					this.TagsField = value;
					this.RaisePropertyChanged("Tags");
				}
			}
		}
		
		[DataMember()]
		public string Title
		{
			get
			{
				return this.TitleField;
			}
			set
			{
				if ((object.ReferenceEquals(this.TitleField, value) != true))
				{
					this.TitleField = value;
					this.RaisePropertyChanged("Title");
				}
			}
		}
	}

	[DebuggerStepThrough()]
	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[Serializable()]
	[DataContract(Name="DataTransfer", Namespace="http://schemas.codesmithtools.com/insight/v2")]
	public class DataTransfer : global::CodeSmith.Insight.Client.RequestBase
	{
		[OptionalField()]
		private string ChecksumField;
		
		[OptionalField()]
		private byte[] DataField;
		
		[OptionalField()]
		private long OffsetField;
		
		private string TotalChecksumField;
		
		private long TotalSizeField;
		
		private System.Guid TransferIdField;
		
		[DataMember()]
		public string Checksum
		{
			get
			{
				return this.ChecksumField;
			}
			set
			{
				if ((object.ReferenceEquals(this.ChecksumField, value) != true))
				{
					this.ChecksumField = value;
					this.RaisePropertyChanged("Checksum");
				}
			}
		}
		
		[DataMember()]
		public byte[] Data
		{
			get
			{
				return this.DataField;
			}
			set
			{
				if ((object.ReferenceEquals(this.DataField, value) != true))
				{
					this.DataField = value;
					this.RaisePropertyChanged("Data");
				}
			}
		}
		
		[DataMember()]
		public long Offset
		{
			get
			{
				return this.OffsetField;
			}
			set
			{
				if ((this.OffsetField.Equals(value) != true))
				{
					this.OffsetField = value;
					this.RaisePropertyChanged("Offset");
				}
			}
		}
		
		[DataMember(IsRequired=true)]
		public string TotalChecksum
		{
			get
			{
				return this.TotalChecksumField;
			}
			set
			{
				if ((object.ReferenceEquals(this.TotalChecksumField, value) != true))
				{
					this.TotalChecksumField = value;
					this.RaisePropertyChanged("TotalChecksum");
				}
			}
		}
		
		[DataMember(IsRequired=true)]
		public long TotalSize
		{
			get
			{
				return this.TotalSizeField;
			}
			set
			{
				if ((this.TotalSizeField.Equals(value) != true))
				{
					this.TotalSizeField = value;
					this.RaisePropertyChanged("TotalSize");
				}
			}
		}
		
		[DataMember(IsRequired=true)]
		public System.Guid TransferId
		{
			get
			{
				return this.TransferIdField;
			}
			set
			{
				if ((this.TransferIdField.Equals(value) != true))
				{
					this.TransferIdField = value;
					this.RaisePropertyChanged("TransferId");
				}
			}
		}
	}

	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[Serializable()]
	[CollectionDataContract(Name="AttachmentCollection", Namespace="http://schemas.codesmithtools.com/insight/v2", ItemName="Attachment")]
	[DebuggerStepThrough()]
	public class AttachmentCollection : global::System.Collections.ObjectModel.Collection<Attachment>
	{
		public AttachmentCollection()
		{
		}
	}

	[DebuggerStepThrough()]
	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[Serializable()]
	[DataContract(Name="ConfigurationResponse", Namespace="http://schemas.codesmithtools.com/insight/v2")]
	public class ConfigurationResponse : global::CodeSmith.Insight.Client.ResponseBase
	{
		[OptionalField()]
		private global::CodeSmith.Insight.Client.ConfigurationDictionary ConfigurationField;
		
		private int CurrentVersionField;
		
		[OptionalField()]
		private bool IsNewField;
		
		[OptionalField()]
		private global::CodeSmith.Insight.Client.ConfigurationRuleCollection RulesField;
		
		[DataMember()]
		public global::CodeSmith.Insight.Client.ConfigurationDictionary Configuration
		{
			get
			{
				return this.ConfigurationField;
			}
			set
			{
				if ((object.ReferenceEquals(this.ConfigurationField, value) != true))
				{
					this.ConfigurationField = value;
					this.RaisePropertyChanged("Configuration");
				}
			}
		}
		
		[DataMember(IsRequired=true)]
		public int CurrentVersion
		{
			get
			{
				return this.CurrentVersionField;
			}
			set
			{
				if ((this.CurrentVersionField.Equals(value) != true))
				{
					this.CurrentVersionField = value;
					this.RaisePropertyChanged("CurrentVersion");
				}
			}
		}
		
		[DataMember()]
		public bool IsNew
		{
			get
			{
				return this.IsNewField;
			}
			set
			{
				if ((this.IsNewField.Equals(value) != true))
				{
					this.IsNewField = value;
					this.RaisePropertyChanged("IsNew");
				}
			}
		}
		
		[DataMember()]
		public global::CodeSmith.Insight.Client.ConfigurationRuleCollection Rules
		{
			get
			{
				return this.RulesField;
			}
			set
			{
				if ((object.ReferenceEquals(this.RulesField, value) != true))
				{
					this.RulesField = value;
					this.RaisePropertyChanged("Rules");
				}
			}
		}
	}

	[DebuggerStepThrough()]
	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[Serializable()]
	[DataContract(Name="VoteResponse", Namespace="http://schemas.codesmithtools.com/insight/v2")]
	public class VoteResponse : global::CodeSmith.Insight.Client.ResponseBase
	{
	}

	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[Serializable()]
	[DataContract(Name="ReportResponse", Namespace="http://schemas.codesmithtools.com/insight/v2")]
	[DebuggerStepThrough()]
	public class ReportResponse : global::CodeSmith.Insight.Client.ResponseBase
	{
		private System.Guid MessageIdentifierField;
		
		[OptionalField()]
		private System.Uri TrackUriField;
		
		[DataMember(IsRequired=true)]
		public System.Guid MessageIdentifier
		{
			get
			{
				return this.MessageIdentifierField;
			}
			set
			{
				if ((this.MessageIdentifierField.Equals(value) != true))
				{
					this.MessageIdentifierField = value;
					this.RaisePropertyChanged("MessageIdentifier");
				}
			}
		}
		
		[DataMember()]
		public System.Uri TrackUri
		{
			get
			{
				return this.TrackUriField;
			}
			set
			{
				if ((object.ReferenceEquals(this.TrackUriField, value) != true))
				{
					this.TrackUriField = value;
					this.RaisePropertyChanged("TrackUri");
				}
			}
		}
	}

	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[Serializable()]
	[CollectionDataContract(Name="ConfigurationRuleCollection", Namespace="http://schemas.codesmithtools.com/insight/v2", ItemName="ConfigurationRule")]
	[DebuggerStepThrough()]
	public class ConfigurationRuleCollection : global::System.Collections.ObjectModel.Collection<ConfigurationRule>
	{
		public ConfigurationRuleCollection()
		{
		}
	}

	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[Serializable()]
	[DataContract(Name="ConfigurationRule", Namespace="http://schemas.codesmithtools.com/insight/v2")]
	[DebuggerStepThrough()]
	public class ConfigurationRule : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
	{
		[NonSerialized()]
		private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		
		[OptionalField()]
		private string NameField;
		
		[OptionalField()]
		private string RuleSetField;
		
		[NonSerialized()]
		private System.ComponentModel.PropertyChangedEventHandler propertyChangedField;
		
		System.Runtime.Serialization.ExtensionDataObject System.Runtime.Serialization.IExtensibleDataObject.ExtensionData
		{
			get
			{
				return this.extensionDataField;
			}
			set
			{
				this.extensionDataField = value;
			}
		}
		
		[DataMember()]
		public string Name
		{
			get
			{
				return this.NameField;
			}
			set
			{
				if ((object.ReferenceEquals(this.NameField, value) != true))
				{
					this.NameField = value;
					this.RaisePropertyChanged("Name");
				}
			}
		}
		
		[DataMember()]
		public string RuleSet
		{
			get
			{
				return this.RuleSetField;
			}
			set
			{
				if ((object.ReferenceEquals(this.RuleSetField, value) != true))
				{
					this.RuleSetField = value;
					this.RaisePropertyChanged("RuleSet");
				}
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				System.ComponentModel.PropertyChangedEventHandler original;
				System.ComponentModel.PropertyChangedEventHandler current = this.propertyChangedField;
				do
				{
					original = current;
					System.ComponentModel.PropertyChangedEventHandler updated = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(original, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, updated, original);
				}
				while ((original != current));
			}
			remove
			{
				System.ComponentModel.PropertyChangedEventHandler original;
				System.ComponentModel.PropertyChangedEventHandler current = this.propertyChangedField;
				do
				{
					original = current;
					System.ComponentModel.PropertyChangedEventHandler updated = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(original, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, updated, original);
				}
				while ((original != current));
			}
		}
		
		protected void RaisePropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedField;
			if ((propertyChanged != null))
			{
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}

	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[Serializable()]
	[CollectionDataContract(Name="SearchResultCollection", Namespace="http://schemas.codesmithtools.com/insight/v2", ItemName="SearchResult")]
	[DebuggerStepThrough()]
	public class SearchResultCollection : global::System.Collections.ObjectModel.Collection<SearchResult>
	{
		public SearchResultCollection()
		{
		}
	}

	[DebuggerStepThrough()]
	[GeneratedCode("System.Runtime.Serialization", "3.0.0.0")]
	[Serializable()]
	[DataContract(Name="ConfigurationRequest", Namespace="http://schemas.codesmithtools.com/insight/v2")]
	public class ConfigurationRequest : object, System.Runtime.Serialization.IExtensibleDataObject, System.ComponentModel.INotifyPropertyChanged
	{
		[NonSerialized()]
		private System.Runtime.Serialization.ExtensionDataObject extensionDataField;
		
		[OptionalField()]
		private int ExistingVersionField;
		
		private int ProjectIdField;
		
		[NonSerialized()]
		private System.ComponentModel.PropertyChangedEventHandler propertyChangedField;
		
		System.Runtime.Serialization.ExtensionDataObject System.Runtime.Serialization.IExtensibleDataObject.ExtensionData
		{
			get
			{
				return this.extensionDataField;
			}
			set
			{
				this.extensionDataField = value;
			}
		}
		
		[DataMember()]
		public int ExistingVersion
		{
			get
			{
				return this.ExistingVersionField;
			}
			set
			{
				if ((this.ExistingVersionField.Equals(value) != true))
				{
					this.ExistingVersionField = value;
					this.RaisePropertyChanged("ExistingVersion");
				}
			}
		}
		
		[DataMember(IsRequired=true)]
		public int ProjectId
		{
			get
			{
				return this.ProjectIdField;
			}
			set
			{
				if ((this.ProjectIdField.Equals(value) != true))
				{
					this.ProjectIdField = value;
					this.RaisePropertyChanged("ProjectId");
				}
			}
		}
		
		public event System.ComponentModel.PropertyChangedEventHandler PropertyChanged
		{
			add
			{
				System.ComponentModel.PropertyChangedEventHandler original;
				System.ComponentModel.PropertyChangedEventHandler current = this.propertyChangedField;
				do
				{
					original = current;
					System.ComponentModel.PropertyChangedEventHandler updated = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Combine(original, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, updated, original);
				}
				while ((original != current));
			}
			remove
			{
				System.ComponentModel.PropertyChangedEventHandler original;
				System.ComponentModel.PropertyChangedEventHandler current = this.propertyChangedField;
				do
				{
					original = current;
					System.ComponentModel.PropertyChangedEventHandler updated = ((System.ComponentModel.PropertyChangedEventHandler)(System.Delegate.Remove(original, value)));
					current = System.Threading.Interlocked.CompareExchange(ref this.propertyChangedField, updated, original);
				}
				while ((original != current));
			}
		}
		
		protected void RaisePropertyChanged(string propertyName)
		{
			System.ComponentModel.PropertyChangedEventHandler propertyChanged = this.propertyChangedField;
			if ((propertyChanged != null))
			{
				propertyChanged(this, new System.ComponentModel.PropertyChangedEventArgs(propertyName));
			}
		}
	}
}
