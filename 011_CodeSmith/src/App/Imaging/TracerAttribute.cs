using System;
using System.Collections;
using System.Reflection;
using System.Security.Permissions;
using CodeSmith.Engine.Licensing;

namespace ZaltaVex.Licensing.v5 {
	/// <summary>
	/// Provides information about where and how to submit feedback about the software.
	/// </summary>
	[AttributeUsage(AttributeTargets.Assembly | AttributeTargets.Class, AllowMultiple=false, Inherited=true)]
	sealed class SupportInfoAttribute : System.Attribute {
		/// <summary>
		/// Maps an assembly's full name to its resolved SupportDetails, so the attribute lookup and
		/// metadata fallbacks run only once per assembly. Null assemblies are never cached.
		/// </summary>
		static Hashtable attributeCache = new Hashtable();

		/// <summary>
		/// Backs every property of this attribute. Named arguments in an attribute usage write
		/// straight into this object.
		/// </summary>
		internal SupportDetails supportDetails = new SupportDetails();

		/// <summary>
		/// Initializes a new instance of the <see cref="SupportInfoAttribute"/> class.
		/// </summary>
		public SupportInfoAttribute()
		{
			// Defaults are applied before any named arguments are set, so a property the attribute
			// usage leaves out keeps its default.
			supportDetails.ResetDefaults();
		}

		/// <summary>
		/// Gets or sets the email address to direct feedback to.
		/// </summary>
		/// <value>The email address to direct feedback to.</value>
		public string Email {
			get { return supportDetails.Email; }
			set { supportDetails.Email = value; }
		}

		/// <summary>
		/// Gets or sets the product website.
		/// </summary>
		/// <value>The product website.</value>
		public string Website {
			get { return supportDetails.Website; }
			set { supportDetails.Website = value; }
		}

		/// <summary>
		/// Gets or sets the name of the company that created this software/product.
		/// </summary>
		/// <value>The name of the company that created this software/product.</value>
		public string Company {
			get { return supportDetails.Company; }
			set { supportDetails.Company = value; }
		}

		/// <summary>
		/// Gets or sets the phone number for support.
		/// </summary>
		/// <value>The phone number for support.</value>
		public string Phone {
			get { return supportDetails.Phone; }
			set { supportDetails.Phone = value; }
		}

		/// <summary>
		/// Gets or sets the name of the product these support options are associated with. This should be the root namespace.
		/// </summary>
		/// <value>The name of the product. Defaults to the assembly's name.</value>
		public string Product {
			get { return supportDetails.Product; }
			set { supportDetails.Product = value; }
		}

		/// <summary>
		/// Gets or sets the version of the product these support options are associated with.
		/// </summary>
		/// <value>The product version of the product. Defaults to the file version of the assembly.</value>
		public string ProductVersion {
			get { return supportDetails.ProductVersion; }
			set { supportDetails.ProductVersion = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to show the final error report when a severe software exception occurs.
		/// </summary>
		/// <value>
		/// <c>true</c> if the final error report should be displayed when a severe software exception occurs; otherwise, <c>false</c>.
		/// </value>
		public bool ShowFinalErrorReport {
			get { return supportDetails.ShowFinalErrorReport; }
			set { supportDetails.ShowFinalErrorReport = value; }
		}

		/// <summary>
		/// Gets or sets the URL to post crash data to.
		/// </summary>
		/// <value>The URL to post crash data to.</value>
		public string FailureReportUrl {
			get { return supportDetails.FailureReportUrl; }
			set { supportDetails.FailureReportUrl = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to use form effects (such as darkening the background form when a modal error report is shown).
		/// </summary>
		/// <value><c>true</c> if the tracer should use form effects; otherwise, <c>false</c>.</value>
		public bool UseFormEffects {
			get { return supportDetails.UseFormEffects; }
			set { supportDetails.UseFormEffects = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the default failure report should include exception details. This does not include custom report data.
		/// </summary>
		/// <value>
		/// <c>true</c> if the default failure report should include exception details; otherwise, <c>false</c> to suppress details.
		/// </value>
		public bool IncludeDetails {
			get { return supportDetails.IncludeDetails; }
			set { supportDetails.IncludeDetails = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to include information about loaded assemblies in the default failure report. This does not include custom report data.
		/// </summary>
		/// <value>
		/// <c>true</c> if loaded assembly information should be included the default failure report; otherwise, <c>false</c> to suppress assembly data.
		/// </value>
		public bool IncludeAssemblies {
			get { return supportDetails.IncludeAssemblies; }
			set { supportDetails.IncludeAssemblies = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether to include basic system information (such as OS version and current user) in the default failure report. This does not include custom report data.
		/// </summary>
		/// <value>
		/// <c>true</c> if basic system information should be included the default failure report; otherwise, <c>false</c> to suppress system info.
		/// </value>
		public bool IncludeSystemInfo {
			get { return supportDetails.IncludeSystemInfo; }
			set { supportDetails.IncludeSystemInfo = value; }
		}

		/// <summary>
		/// Gets or sets a value indicating whether the internal Tracer time check should be bypassed.
		/// </summary>
		/// <value>
		/// <c>true</c> if the Tracer time check should be skipped; otherwise, <c>false</c>.
		/// </value>
		public bool DontCheckClock {
			get { return supportDetails.DontCheckClock; }
			set { supportDetails.DontCheckClock = value; }
		}

		/// <summary>
		/// Gets the settings for an application or class based on the specified assembly.
		/// </summary>
		/// <param name="assembly">The assembly.</param>
		/// <returns>The support info specified by the assembly/class attributes.</returns>
		private static SupportDetails GetSupportInfo(Assembly assembly) {
			SupportDetails settings;

			// A cache hit returns the same shared instance every time. A caller that changes it
			// changes it for every later caller.
			if (assembly != null) {
				object cached = attributeCache[assembly.FullName];

				if (cached != null)
					return (SupportDetails)cached;
			}

			settings = new SupportDetails();

			// A null assembly gets a fresh, uncached SupportDetails that holds only the field
			// initial values. ResetDefaults is not applied to it.
			if (assembly == null)
				return settings;

			try {
				// Only the assembly-level attribute is read here, with inherit set to false.
				SupportInfoAttribute attribute  = System.Attribute.GetCustomAttribute(assembly, typeof(SupportInfoAttribute), false) as SupportInfoAttribute;

				// When the attribute is present, its own details object is used and cached, not a
				// copy of it.
				if (attribute != null)
					settings = attribute.supportDetails;
				else
					settings.ResetDefaults();

				// Company falls back first to AssemblyCompanyAttribute, then to the localized
				// manufacturer string. An empty company attribute counts as absent.
				if (settings.Company == null) {
					AssemblyCompanyAttribute companyAttribute = System.Attribute.GetCustomAttribute(assembly, typeof(AssemblyCompanyAttribute), false) as AssemblyCompanyAttribute;
					if (companyAttribute != null && companyAttribute.Company != null && companyAttribute.Company.Length > 0)
						settings.Company = companyAttribute.Company;
					else
						settings.Company = SR.GetString("M_TheManufacturer");
				}
			} catch {
				// If reading the attributes fails, partial results are discarded and defaults
				// restored, and Company becomes the manufacturer string.
				settings.ResetDefaults();
				settings.Company = SR.GetString("M_TheManufacturer");
			}

			// Product falls back in order to AssemblyProductAttribute, then
			// AssemblyTitleAttribute, then the assembly's simple name. Empty strings are skipped
			// at each step. A failure keeps whatever value was reached so far.
			if (settings.Product == null) {
				try {
					AssemblyProductAttribute productAttribute = System.Attribute.GetCustomAttribute(assembly, typeof(AssemblyProductAttribute), true) as AssemblyProductAttribute;
					if (productAttribute != null)
						settings.Product = productAttribute.Product;

					if (settings.Product == null || settings.Product.Length == 0) {
						AssemblyTitleAttribute titleAttribute = System.Attribute.GetCustomAttribute(assembly, typeof(AssemblyTitleAttribute), true) as AssemblyTitleAttribute;
						if (titleAttribute != null)
							settings.Product = titleAttribute.Title;

						if (settings.Product == null || settings.Product.Length == 0) {
							settings.Product = assembly.GetName().Name;
						}
					}
				} catch {}
			}

			// Exceptions from this lookup are not caught in this method. ForType turns them into a
			// default SupportDetails.
			if (settings.ProductVersion == null) {
				settings.ProductVersion = AssemblyHelper.GetFileVersion(assembly).ToString();
			}

			// Empty contact fields become null, so callers need only a null check and
			// FillMissingFrom treats them as unset.
			if (settings.Phone != null && settings.Phone.Length == 0)
				settings.Phone = null;

			if (settings.Website != null && settings.Website.Length == 0)
				settings.Website = null;

			if (settings.Email != null && settings.Email.Length == 0)
				settings.Email = null;

			// The result is cached only after all fallbacks and normalization have been applied.
			attributeCache[assembly.FullName] = settings;

			return settings;
		}

		/// <summary>
		/// Gets the settings for the specified class/type.
		/// </summary>
		/// <param name="type">The type/class.</param>
		/// <returns>The support info specified by the class/assembly attributes.</returns>
		public static SupportDetails ForType(Type type) {
			try {
				// Any exception yields a new, uncached default instance instead of propagating.
				return GetSupportInfo(type == null ? null : type.Assembly);
			} catch {
				return new SupportDetails();
			}
		}
	}

	/// <summary>
	/// Provides information about where and how to submit feedback about the software.
	/// </summary>
	sealed class SupportDetails : ICloneable {
		/// <summary>
		/// Field initializers set every flag to true except dontCheckClock. ResetDefaults differs
		/// in that it ties form effects to Terminal Services.
		/// </summary>
		string company, website, phone, emailAddress, failureReportUrl, product, productVersion;
		bool showFinalErrorReport = true, useFormEffects = true, showDetails = true, showAssemblies = true, includeSystemInfo = true, dontCheckClock;

		/// <summary>
		/// Sets this instance to the default settings.
		/// </summary>
		public void ResetDefaults() {
			// Resets contact, product and report-content fields. FailureReportUrl and
			// DontCheckClock are left untouched.
			company			= null;
			emailAddress	= null;
			phone			= null;
			website			= null;

			showFinalErrorReport	= true;
			// Form effects default to off when running under Terminal Services.
			useFormEffects			= !Toolbox.IsTerminalServices;

			showDetails			= true;
			showAssemblies		= true;
			includeSystemInfo	= true;

			product			 = null;
			productVersion   = null;
		}

		/// <summary>
		/// The name of the company that created this software/product.
		/// </summary>
		public string Company {
			get { return company; }
			set { company = value; }
		}

		/// <summary>
		/// The product website.
		/// </summary>
		public string Website {
			get { return website; }
			set { website = value; }
		}

		/// <summary>
		/// The phone number for support.
		/// </summary>
		public string Phone {
			get { return phone; }
			set { phone = value; }
		}

		/// <summary>
		/// The email address to direct feedback to.
		/// </summary>
		public string Email {
			get { return emailAddress; }
			set { emailAddress = value; }
		}

		/// <summary>
		/// Whether the final error report should be displayed when a severe software
		/// exception occurs.
		/// </summary>
		public bool ShowFinalErrorReport {
			get { return showFinalErrorReport; }
			set { showFinalErrorReport = value; }
		}

		/// <summary>
		/// The failure report url to post crash data to.
		/// </summary>
		public string FailureReportUrl {
			get { return failureReportUrl; }
			set { failureReportUrl = value; }
		}

		/// <summary>
		/// The stored value takes effect only when Toolbox.CheckScriptingKey() returns true. The
		/// setter alone cannot turn effects on.
		/// </summary>
		public bool UseFormEffects {
			get { return Toolbox.CheckScriptingKey() && useFormEffects; }
			set { useFormEffects = value; }
		}

		/// <summary>
		/// Returns the name of the product these support options are supplied for.
		/// </summary>
		public string Product {
			get { return product; }
			set { product = value; }
		}

		/// <summary>
		/// Returns the version of the product these support options are supplied for.
		/// </summary>
		public string ProductVersion {
			get { return productVersion; }
			set { productVersion = value; }
		}

		/// <summary>
		/// Whether the default failure report should include exception details.
		/// This does not include custom report data.
		/// </summary>
		public bool IncludeDetails {
			get { return showDetails; }
			set { showDetails = value; }
		}

		/// <summary>
		/// Whether to include information about loaded assemblies in the default failure report.
		/// This does not include custom report data.
		/// </summary>
		public bool IncludeAssemblies {
			get { return showAssemblies; }
			set { showAssemblies = value; }
		}

		/// <summary>
		/// Whether to include basic system information (such as OS version and current user) in the default failure report.
		/// This does not include custom report data.
		/// </summary>
		public bool IncludeSystemInfo {
			get { return includeSystemInfo; }
			set { includeSystemInfo = value; }
		}

		/// <summary>
		/// Whether the internal Tracer time check should be bypassed.
		/// </summary>
		public bool DontCheckClock {
			get { return dontCheckClock; }
			set { dontCheckClock = value; }
		}

		/// <summary>
		/// Creates a new object that is a copy of the current instance.
		/// </summary>
		/// <returns>A new object that is a copy of this instance.</returns>
		public SupportDetails Clone() {
			// This is a shallow copy. All fields are strings and bools, so the copy shares nothing
			// mutable with the original.
			return this.MemberwiseClone() as SupportDetails;
		}

		object ICloneable.Clone() {
			return Clone();
		}

		/// <summary>
		/// Copies only the contact and product fields that are null here. ProductVersion and the
		/// flags are not merged. supportInfo must not be null.
		/// </summary>
		public void FillMissingFrom(SupportDetails supportInfo) {
			if (this.Product == null)
				this.Product = supportInfo.Product;

			if (this.Company == null)
				this.Company = supportInfo.Company;

			if (this.Email == null)
				this.Email = supportInfo.Email;

			if (this.FailureReportUrl == null)
				this.FailureReportUrl = supportInfo.FailureReportUrl;

			if (this.Website == null)
				this.Website = supportInfo.Website;

			if (this.Phone == null)
				this.Phone = supportInfo.Phone;
		}
	}
}
