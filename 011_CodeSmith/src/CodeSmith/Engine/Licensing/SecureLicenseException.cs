using System;
using System.Collections.Specialized;
using System.Diagnostics;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Runtime.Serialization;
using System.Security;
using System.Security.Permissions;
using System.Text;
using App.Imaging;

using System.Globalization;

namespace ZaltaVex.Licensing.v5 {
	/// <summary>
	/// An exception that Client Libraries use when licensing errors occur that they need to notify the application of.
	/// </summary>
	[Serializable]
	class SecureLicenseException : Exception, ISerializable
	{
		/// <summary>
		/// Default localizer for error ids. It is also used when a derived type's assembly has no
		/// matching resources.
		/// </summary>
		private static readonly ResourceLocalizer strings = new ResourceLocalizer("ZaltaVex.Licensing.v5");

		private string _detailedMessage;
		private string _message;
		private readonly object[] _arguments;
		private readonly string _errorId;
		private readonly ErrorSeverity _severity = ErrorSeverity.Normal;
		private readonly NameValueCollection _additionalInfo = new NameValueCollection();
		private readonly ValidationRecordCollection _validationRecords = new ValidationRecordCollection();

		/// <summary>
		/// Initializes a new instance of the <see cref="SecureLicenseException"/> class.
		/// </summary>
		public SecureLicenseException () { }

		/// <overloads>Initializes a new instance of the <see cref="SecureLicenseException"/> class.</overloads>
		/// <param name="errorId">The error id or message.</param>
		/// <param name="innerException">An exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
		/// <param name="severity">How severe is this exception?</param>
		/// <param name="args">Any arguments needed to format the error message.</param>
		public SecureLicenseException (string errorId, Exception innerException, ErrorSeverity severity, params object[] args) : base (null, innerException)
		{
			// Message starts out equal to the error id. Initialize localizes it only while the two
			// still match.
			_message = errorId;

			_errorId = errorId;
			_arguments = args;
			_severity = severity;

			// GetObjectData and ToString run this again.
			Initialize ();
		}

		/// <param name="errorId">The error id or message.</param>
		/// <param name="innerException">An exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
		/// <param name="args">Any arguments needed to format the error message.</param>
		public SecureLicenseException (string errorId, Exception innerException, params object[] args) : this (errorId, innerException, ErrorSeverity.Normal, args) { }

		/// <param name="errorId">The error id or message.</param>
		/// <param name="innerException">An exception that is the cause of the current exception, or a null reference if no inner exception is specified.</param>
		public SecureLicenseException (string errorId, Exception innerException) : this (errorId, innerException, ErrorSeverity.Normal, new object[0]) { }

		/// <param name="errorId">The error id or message.</param>
		/// <param name="args">Any arguments needed to format the error message.</param>
		public SecureLicenseException (string errorId, params object[] args) : this (errorId, null, ErrorSeverity.Normal, args) { }

		/// <param name="errorId">The error id or message.</param>
		public SecureLicenseException (string errorId) : this (errorId, null, ErrorSeverity.Normal, new object[0]) { }

		/// <summary>
		/// Initializes a new instance of the <see cref="SecureLicenseException"/> class.
		/// </summary>
		/// <param name="info">The info.</param>
		/// <param name="context">The context.</param>
		protected SecureLicenseException (SerializationInfo info, StreamingContext context) : base (info, context)
		{
			if (info == null)
				return;

			// Arguments, additional info and validation records are not serialized. A deserialized
			// instance keeps only message, id, detail and severity, and its collections come back
			// empty.
			_message = info.GetString ("message");
			_errorId = info.GetString ("errorId");
			_detailedMessage = info.GetString ("detailedMessage");
			_severity = (ErrorSeverity)info.GetValue ("severity", typeof(ErrorSeverity));
		}

		/// <summary>
		/// When overridden in a derived class, sets the <see cref="T:System.Runtime.Serialization.SerializationInfo"/> with information about the exception.
		/// </summary>
		/// <param name="info">The <see cref="T:System.Runtime.Serialization.SerializationInfo"/> that holds the serialized object data about the exception being thrown.</param>
		/// <param name="context">The <see cref="T:System.Runtime.Serialization.StreamingContext"/> that contains contextual information about the source or destination.</param>
		[SecurityCritical]
		[SecurityPermission(SecurityAction.LinkDemand, Flags = SecurityPermissionFlag.SerializationFormatter)]
		public override void GetObjectData(SerializationInfo info, StreamingContext context)
		{
			if (info == null)
				return;

			// Localizes the messages before they are written out.
			Initialize();

			base.GetObjectData (info, context);

			info.AddValue ("message", _message);
			info.AddValue ("errorId", _errorId);
			info.AddValue ("detailedMessage", _detailedMessage);
			info.AddValue ("severity", _severity);
		}

		/// <summary>
		/// Gets a message that describes the current exception.
		/// </summary>
		/// <returns>The error message that explains the reason for the exception, or an empty string("").</returns>
		public override string Message {
			get { return _message; }
		}

		/// <summary>
		/// Gets the id of this error.
		/// </summary>
		public string ErrorId {
			get { return _errorId; }
		}

		/// <summary>
		/// Gets the severity of the error.
		/// </summary>
		public ErrorSeverity Severity {
			get { return _severity; }
		}

		/// <summary>
		/// Gets the detailed error message for this error, if any.
		/// </summary>
		/// <value>The detailed message.</value>
		public string DetailedMessage {
			get { return _detailedMessage; }
			set { _detailedMessage = value; }
		}

		/// <summary>
		/// Contains any validation records related to this error (e.g. license).
		/// </summary>
		public ValidationRecordCollection ValidationRecords {
			get { return _validationRecords; }
		}

		private void Initialize ()
		{
			string localizedMessage = null;
			var strings = GetStringsInstance();
			// The detailed text is looked up under the id plus "Detailed", e.g.
			// "E_ReadOnlyProperty" becomes "E_ReadOnlyPropertyDetailed". A blank result or the key
			// echoed back means there is no detailed text.
			if (_detailedMessage == null) {
				string id = _errorId + "Detailed";
				localizedMessage = strings.GetString(id, true, _arguments);
				if (localizedMessage != null && localizedMessage.Length > 0 && localizedMessage != id)
					_detailedMessage = localizedMessage;
				else
					_detailedMessage = null;
			}

			// Once _message differs from the id, it counts as localized and is not looked up
			// again.
			if (_message == _errorId) {
				localizedMessage = strings.GetString(_errorId, true, _arguments);
				if (localizedMessage != null && localizedMessage.Length >= 0 && localizedMessage != _errorId) {
					_message = localizedMessage;
				} else {
					// Falls back to this library's own localizer when the derived type's resources
					// do not resolve the id.
					localizedMessage = SecureLicenseException.strings.GetString(_errorId, true, _arguments);
					if (localizedMessage != null && localizedMessage.Length >= 0) {
						_message = localizedMessage;
					}
				}
			}

			// Arguments become entries Arg0, Arg1 and so on. Null arguments are stored as null.
			if (_arguments != null) {
				for(int i = 0; i < _arguments.Length; i++) {
					_additionalInfo.Add ("Arg" + i, _arguments[i] == null ? null : _arguments[i].ToString());
				}
			}
		}

		private ResourceLocalizer GetStringsInstance()
		{
			// Exceptions from the licensing library's own assembly use the shared localizer
			// directly.
			if (GetType().Assembly == typeof(SecureLicense).Assembly) return strings;

			Type type = GetType();
			Assembly assembly = type.Assembly;
			string assemblyName = assembly.GetName().Name;

			ResourceLocalizer resourceType = GetStringsInstance(assembly, assemblyName);
			if (resourceType != null) return resourceType;
			// The second attempt drops the last dotted segment of the assembly name, e.g. "A.B.C"
			// tries "A.B".
			resourceType = GetStringsInstance(assembly, assemblyName.Substring(0,assemblyName.LastIndexOf('.')));
			return resourceType ?? strings;
		}

		private ResourceLocalizer GetStringsInstance(Assembly assembly, string resource)
		{
			string str = resource + ".resources";
			string[] resNames = assembly.GetManifestResourceNames();
			foreach (string str2 in resNames) {
				// A manifest resource name that ends with either the bare name or the name plus
				// ".resources" counts as a match.
				if (str2.EndsWith(resource) || str2.EndsWith(str))
					return new ResourceLocalizer(resource);
			}
			return null;
		}

		/// <summary>
		/// Creates and returns a string representation of the current exception.
		/// </summary>
		/// <returns>A string representation of the current exception.</returns>
		public override string ToString ()
		{
			// Refreshes the localized messages before formatting.
			Initialize();

			string ret = DescribeException(this);

			// Validation records are appended after a "----" separator line.
			if (_validationRecords.Count > 0)
				return string.Format("{0}\r\n----\r\n{1}", ret, _validationRecords);

			return ret;
		}

		/// <summary>
		/// Returns a string representation of the specified exception.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>A string representation of the exception with stack trace.</returns>
		public static string DescribeException(Exception exception)
		{
			return DescribeExceptionWithStack(exception, false);
		}

		/// <summary>
		/// Returns a string representation of the specified exception.
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="needFileInfo">if set to <c>true</c> the string representation will include the source line information.</param>
		/// <returns>
		/// A string representation of the exception with stack trace.
		/// </returns>
		public static string DescribeExceptionWithStack(Exception exception, bool needFileInfo)
		{
			// Null yields an empty string, which also ends the recursion over inner exceptions.
			if (exception == null)
				return "";

			System.Text.StringBuilder text = new System.Text.StringBuilder ();
			string info, name;
			name = exception.GetType().Name;

			if (exception.Message != null && exception.Message.Length > 0)
				text.AppendFormat (System.Globalization.CultureInfo.InvariantCulture, "{0}: {1}", name, exception.Message);
			else
				text.Append (name);

			SecureLicenseException lic = exception as SecureLicenseException;
			// The detailed message goes on its own tab-indented line after the main message.
			if (lic != null && lic.DetailedMessage != null) {
				text.Append(Environment.NewLine);
				text.Append('\t');
				text.Append(lic.DetailedMessage);
			}

			// Inner exceptions are described recursively, always without file info, and closed
			// with an end marker line.
			if (exception.InnerException != null) {
				text.Append (" ---> ");
				text.Append (DescribeException (exception.InnerException));
				text.Append(Environment.NewLine);
				text.Append ("   --- EOE ---");
				text.Append(Environment.NewLine);
			}

			if (exception.StackTrace != null) {
				text.Append(Environment.NewLine);
				text.Append(GetStackTraceText(exception, needFileInfo));
			}

			info = text.ToString ();

			return info;
		}

		/// <summary>
		/// Gets a stack trace for the specified exception
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <returns>The stack trace of the exception.</returns>
		public static string GetStackTrace(Exception exception)
		{
			return GetStackTraceText(exception, false);
		}

		/// <summary>
		/// Gets a stack trace for the specified exception
		/// </summary>
		/// <param name="exception">The exception.</param>
		/// <param name="needFileInfo">if set to <c>true</c> the string representation will include the source line information.</param>
		/// <returns>
		/// The stack trace of the exception.
		/// </returns>
		public static string GetStackTraceText(Exception exception, bool needFileInfo)
		{
			if (exception == null)
				return "";

			// Without file info, the runtime's own StackTrace text is returned as is.
			if (!needFileInfo)
				return exception.StackTrace;

			// Passing true captures file and line data where symbols are available.
			System.Diagnostics.StackTrace trace = new System.Diagnostics.StackTrace(exception, true);

			// Let's try and keep trace lines consistent
			return FormatStackTrace(trace, exception.Message);
		}

		internal static string FormatStackTrace(System.Diagnostics.StackTrace stackTrace, string message)
		{
			// Each frame is prefixed "file(line,column): message", with the column reduced by one.
			const string line = "{0}({1},{2}): {3} ";

			string lineEnd = Environment.NewLine;

			System.Text.StringBuilder sb = new System.Text.StringBuilder(255);
			for (int i=0; i < stackTrace.FrameCount; i++) 
			{
				System.Diagnostics.StackFrame sf = stackTrace.GetFrame(i);
				
				sb.Append("    ");

				string filename = null;

				// File info is available only for frames with a known IL offset. A
				// SecurityException from GetFileName just drops the prefix.
				if(sf.GetILOffset() != StackFrame.OFFSET_UNKNOWN)
				{
					try 
					{
						filename = sf.GetFileName();				
					}
					catch(SecurityException){}

					if (filename != null)
						sb.AppendFormat(CultureInfo.InvariantCulture, line, filename, sf.GetFileLineNumber(), sf.GetFileColumnNumber()-1, message);
				}

				System.Reflection.MethodBase method = sf.GetMethod();
				Type t = method.DeclaringType;
				if(t != null) 
				{
					string str;

					str = t.Namespace;
					if(str != null)
					{
						sb.Append(str);
						if(sb != null)
							sb.Append(".");
					}
					sb.Append(t.Name);
					sb.Append(".");
				}
				sb.Append(method.Name);
				// Generic methods list their type arguments by short name, e.g.
				// Load<String,Int32>.
				if(method is System.Reflection.MethodInfo && ((System.Reflection.MethodInfo)method).IsGenericMethod)
				{
					Type[] gargs = ((System.Reflection.MethodInfo)method).GetGenericArguments();
					sb.Append("<");
					int j = 0;
					bool fFirstTyParam = true;
					while(j < gargs.Length)
					{
						if (!fFirstTyParam)
							sb.Append(",");
						else
							fFirstTyParam = false;

						sb.Append(gargs[j].Name);
						j++;
					}
					sb.Append(">");                            
				}

				sb.Append("(");
				System.Reflection.ParameterInfo[] pi = method.GetParameters();
				for(int j = 0; j < pi.Length; j++) 
				{
					string typeName = "<UnknownType>";
					if(pi[j].ParameterType != null)
						typeName = pi[j].ParameterType.Name;
					// Each parameter is written as its type's short name followed by its own name,
					// e.g. (String path, Int32 count).
					sb.Append((j != 0 ? ", " : "") + typeName + " " + pi[j].Name);
				}
				sb.Append(")");

				// No line break follows the last frame.
				if(i != stackTrace.FrameCount - 1) 
					sb.Append(lineEnd);
			}

			return sb.ToString();
		}
	}
}
