// Stand-in for the licensing library's validation core (SecureLicenseManager,
// SecureLicenseContext, the validation records and the async request), which is in neither copy
// of the library in this code base. It never validates a license: Validate looks at the license
// files in the search paths, records that none can be validated here, and throws
// NoLicenseException. A license server or activation request is never sent; it always comes back
// refused. No key, file, date or setting changes that.
using System;
using System.Collections;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.IO;
using System.Reflection;
using System.Text;
using System.Threading;
using System.Web;
using System.Windows.Forms;

namespace ZaltaVex.Licensing.v5
{
	internal delegate bool ShowFormPredicate(SecureLicenseContext context, Limit limit);

	internal interface IServerRequestContext
	{
		DateTime CurrentDateAndTime { get; }
	}

	internal class LicenseEventArgs : EventArgs
	{
		public LicenseEventArgs(SecureLicense license, SecureLicenseContext context, ValidationRecord record)
		{
			License = license;
			Context = context;
			Record = record;
		}

		public SecureLicense License { get; private set; }
		public SecureLicenseContext Context { get; private set; }
		public ValidationRecord Record { get; private set; }
		public bool Handled { get; set; }
	}

	internal class ValidationHelpEventArgs : EventArgs
	{
		public ValidationHelpEventArgs(SuperFormPanel panel)
		{
			Panel = panel;
		}

		public SuperFormPanel Panel { get; private set; }
	}

	/// <summary>One reason a check failed; its text is the error id's string, formatted with the arguments.</summary>
	[Serializable]
	internal sealed class ValidationRecord
	{
		private readonly ValidationRecordCollection _subRecords = new ValidationRecordCollection();

		public ValidationRecord(string errorId, Limit limit, Exception exception, ErrorSeverity severity, params object[] args)
		{
			ErrorId = errorId;
			LimitName = limit == null ? null : limit.Name;
			Exception = exception;
			Severity = severity;
			Message = SR.GetString(errorId, args);
		}

		public string ErrorId { get; private set; }
		public string LimitName { get; private set; }
		public Exception Exception { get; private set; }
		public ErrorSeverity Severity { get; private set; }
		public string Message { get; private set; }
		public ValidationRecordCollection SubRecords { get { return _subRecords; } }

		public override string ToString()
		{
			StringBuilder text = new StringBuilder(LimitName == null ? Message : LimitName + ": " + Message);
			if (Exception != null)
				text.Append(Environment.NewLine).Append("    ").Append(Exception.Message);
			foreach (ValidationRecord sub in _subRecords)
				text.Append(Environment.NewLine).Append("    ").Append(sub.ToString().Replace(Environment.NewLine, Environment.NewLine + "    "));
			return text.ToString();
		}
	}

	[Serializable]
	internal sealed class ValidationRecordCollection : List<ValidationRecord>
	{
		public ValidationRecordCollection()
		{
		}

		public ValidationRecordCollection(ValidationRecord[] records) : base(records)
		{
		}

		public ValidationRecord Add(string errorId, Limit limit, Exception exception, ErrorSeverity severity, params object[] args)
		{
			ValidationRecord record = new ValidationRecord(errorId, limit, exception, severity, args);
			Add(record);
			return record;
		}

		/// <summary>The heading and then one line per record.</summary>
		public string GetSummaryErrorMessage(string heading)
		{
			StringBuilder text = new StringBuilder(heading);
			foreach (ValidationRecord record in this)
				text.Append(Environment.NewLine).Append("  - ").Append(record.Message);
			return text.ToString();
		}

		public override string ToString()
		{
			StringBuilder text = new StringBuilder();
			foreach (ValidationRecord record in this)
				text.Append(record).Append(Environment.NewLine);
			return text.ToString();
		}
	}

	/// <summary>
	/// Runs a validation step off the caller's thread, then calls the completed handler: through
	/// the caller's synchronization context (a form's message loop) where it has one, so the
	/// handler runs after the caller has kept this request.
	/// </summary>
	internal sealed class AsyncValidationRequest
	{
		private readonly ManualResetEvent _done = new ManualResetEvent(false);
		private ValidationResult _result;

		public AsyncValidationRequest(AsyncValidationMethod method, SecureLicenseContext context, bool reportError, object[] args, EventHandler completed)
		{
			SynchronizationContext caller = SynchronizationContext.Current;
			ThreadPool.QueueUserWorkItem(delegate
			{
				try
				{
					_result = method(context, reportError, args);
				}
				catch (Exception ex)
				{
					_result = context.ReportError("E_UnexpectedValidateError", null, ex, ErrorSeverity.High);
				}
				_done.Set();
				if (completed != null && caller != null)
					caller.Post(delegate { completed(this, EventArgs.Empty); }, null);
				else if (completed != null)
					completed(this, EventArgs.Empty);
			});
		}

		public ValidationResult GetResult()
		{
			_done.WaitOne();
			return _result;
		}
	}

	/// <summary>One validation request: what is licensed, the request's settings and what went wrong.</summary>
	internal sealed class SecureLicenseContext : IServerRequestContext
	{
		private readonly Hashtable _items = new Hashtable();
		private readonly ValidationRecordCollection _records = new ValidationRecordCollection();
		private SuperForm _form;

		internal SecureLicenseContext(Type licensedType, object instance, LicenseValidationRequestInfo requestInfo)
		{
			LicensedType = licensedType;
			Instance = instance;
			RequestInfo = requestInfo;
			StackTrace = new StackTrace(1, false);
		}

		public Type LicensedType { get; private set; }
		public object Instance { get; private set; }
		public LicenseValidationRequestInfo RequestInfo { get; private set; }
		public StackTrace StackTrace { get; private set; }
		public Hashtable Items { get { return _items; } }
		public ValidationRecordCollection ValidationRecords { get { return _records; } }
		public ValidationRecord LatestValidationRecord { get { return _records.Count == 0 ? null : _records[_records.Count - 1]; } }
		public bool HasFormBeenShown { get; set; }
		public bool ShowHelpButton { get; set; }
		public bool IsWebServiceRequest { get { return false; } }
		public DateTime CurrentDateAndTime { get { return DateTime.UtcNow; } }

		public SupportDetails SupportInfo
		{
			get { return RequestInfo.SupportInfo ?? SupportInfoAttribute.ForType(LicensedType ?? typeof(SecureLicenseContext)); }
		}

		public ValidationResult ReportError(string errorId, Limit limit, params object[] args)
		{
			return ReportError(new ValidationRecord(errorId, limit, null, ErrorSeverity.Normal, args));
		}

		public ValidationResult ReportError(string errorId, Limit limit, Exception exception, ErrorSeverity severity, params object[] args)
		{
			return ReportError(new ValidationRecord(errorId, limit, exception, severity, args));
		}

		public ValidationResult ReportError(ValidationRecord record)
		{
			_records.Add(record);
			return ValidationResult.Invalid;
		}

		/// <summary>Asks for the validation to start again with another license file; the stand-in's validation starts no second time.</summary>
		public ValidationResult RetryWith(LicenseFile licenseFile, string licenseId)
		{
			return ValidationResult.Retry;
		}

		/// <summary>A signature is checked with the product's public key, which this build doesn't hold.</summary>
		public VerifySignatureResult VerifySignature(SecureLicense license)
		{
			ReportError("E_InvalidSignature", null, license.LicenseId);
			return VerifySignatureResult.Invalid;
		}

		/// <summary>
		/// A request to the license server. None is sent: the answer is always a refusal, with the
		/// reason as a SecureLicenseException.
		/// </summary>
		public ServerResult CallServer(string command, string address, Limit limit, SecureLicense license, LicenseValuesDictionary values, bool retry)
		{
			return new ServerResult(false, new SecureLicenseException("E_ServerRefused", command, address ?? SR.GetString("M_NoServer")), null, false);
		}

		public HttpContext GetHttpContext()
		{
			return HttpContext.Current;
		}

		public System.Web.UI.Control FindWebControl()
		{
			return HttpContext.Current == null ? null : HttpContext.Current.Handler as System.Web.UI.Page;
		}

		public bool RenderHtml(string html, string id, System.Web.UI.Control control, HtmlLocation location, bool replace)
		{
			return false;
		}

		/// <summary>No license file is ever read, so no license was checked.</summary>
		internal void PopulateCheckedLicenses(NoLicenseException exception)
		{
		}

		/// <summary>A serial number the user has copied, to offer on a registration page.</summary>
		public string GetPotentialSerialFromClipboard()
		{
			string text = Clipboard.ContainsText() ? Clipboard.GetText().Trim() : null;
			return string.IsNullOrEmpty(text) || text.Length > 100 || text.IndexOfAny(new[] { '\r', '\n', ' ' }) != -1 ? null : text;
		}

		/// <summary>
		/// Shows a page of a limit: in the open license form, or in a new one that this call shows
		/// and waits for. A name in the limit's CustomForms replaces the library's page.
		/// </summary>
		public FormResult ShowForm(ISuperFormLimit limit, string pageId, PanelResultHandler returnCallback, bool skipPopOnSuccess)
		{
			SuperFormPanel panel;
			IMultipleSuperFormLimit custom = limit as IMultipleSuperFormLimit;
			string panelType = custom == null ? null : custom.CustomForms[pageId ?? "DEFAULT"];
			SecureLicense license = ((Limit)limit).License;
			if (panelType != null)
				panel = (SuperFormPanel)Activator.CreateInstance(AssemblyHelper.ResolveType(panelType, true), BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { limit }, null);
			else if (pageId == "EULA" && license != null && license.EulaAddress != null)
				panel = new InfoPanel(null, Toolbox.ResolveUrl(license.EulaAddress, this));
			else
				panel = limit.CreatePanel(pageId, this);
			if (panel == null)
				throw new SecureLicenseException("E_PageNotFound", pageId);

			HasFormBeenShown = true;
			if (_form != null && !_form.IsDisposed && _form.Visible)
			{
				if (_form.ActivePanel != null)
				{
					_form.ActivePanel._callBack = returnCallback;
					_form.ActivePanel._skipPopOnSuccess = skipPopOnSuccess;
				}
				_form.ShowPanel(panel, true);
				return FormResult.Incomplete;
			}

			using (SuperForm form = new SuperForm(this))
			{
				_form = form;
				form.ShowPanel(panel, false);
				form.ShowDialog();
				_form = null;
				if (returnCallback != null)
					returnCallback(form.FormResult);
				return form.FormResult;
			}
		}
	}

	/// <summary>
	/// The library's entry point. Validate never returns a license: it throws NoLicenseException
	/// with a record for each license file it found, or for finding none.
	/// </summary>
	internal sealed class SecureLicenseManager : LicenseProvider
	{
		public static readonly object AsyncLock = new object();

		[ThreadStatic]
		private static SecureLicenseContext _currentContext;

		public static event LicenseEventHandler DelayedValidationFailed;
		public static event LicenseEventHandler ErrorOccurred;
		public static event ValidationHelpEventHandler HelpRequested;

		public static SecureLicenseContext CurrentContext
		{
			get { return _currentContext; }
		}

		public static SecureLicense Validate(object instance, Type type, LicenseValidationRequestInfo requestInfo)
		{
			SecureLicenseContext context = new SecureLicenseContext(type, instance, requestInfo ?? new LicenseValidationRequestInfo());
			_currentContext = context;

			int found = 0;
			foreach (string path in context.RequestInfo.SearchPaths)
			{
				if (!Directory.Exists(path))
					continue;
				foreach (string file in Directory.GetFiles(path, "*.lic"))
				{
					found++;
					context.ReportError("E_LicenseNotValidated", null, file);
				}
			}
			if (found == 0)
				context.ReportError("E_NoLicenseFilesFound", null, string.Join(Path.PathSeparator.ToString(), context.RequestInfo.SearchPaths));

			throw new NoLicenseException(context);
		}

		/// <summary>Deactivation is confirmed by the activation server, which always refuses here.</summary>
		public static bool Deactivate(SecureLicense license, object instance, Type type, LicenseValidationRequestInfo requestInfo)
		{
			SecureLicenseContext context = new SecureLicenseContext(type, instance, requestInfo ?? new LicenseValidationRequestInfo());
			ServerResult answer = context.CallServer("DEACTIVATE", null, null, license, null, false);
			context.ReportError("E_DeactivationRefused", null, answer.Exception, ErrorSeverity.High);
			return false;
		}

		public static void OnDelayedValidationFailed(SecureLicenseContext context, LicenseEventArgs e)
		{
			if (DelayedValidationFailed != null)
				DelayedValidationFailed(context, e);
		}

		public static void OnErrorOccurred(LicenseEventArgs e)
		{
			if (ErrorOccurred != null)
				ErrorOccurred(null, e);
		}

		public static void OnHelpRequested(ValidationHelpEventArgs e)
		{
			if (HelpRequested != null)
				HelpRequested(null, e);
		}

		public override License GetLicense(LicenseContext context, Type type, object instance, bool allowExceptions)
		{
			try
			{
				Validate(instance, type, null);
			}
			catch (NoLicenseException)
			{
				if (allowExceptions)
					throw;
			}
			return null;
		}
	}
}
