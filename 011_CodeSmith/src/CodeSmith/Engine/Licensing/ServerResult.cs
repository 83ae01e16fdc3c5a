/*
 * Carries the outcome of one server request: success, any exception, a license copy and whether to
 * retry. The first four values are fixed by the constructor, while ConnectionError is derived
 * there and can be changed later.
 */
using System;
using System.Net;
using System.Net.Sockets;
using System.Runtime.CompilerServices;
using System.Security.Cryptography;
using System.Security.Permissions;
using System.Security;
using System.Security.Principal;
using System.Xml.Serialization;
using CodeSmith.Engine;

namespace ZaltaVex.Licensing.v5
{
	[Serializable]
	sealed class ServerResult
	{
		private bool _success;
		private Exception _exception;
		private SecureLicense _copyLicense;
		private bool _retry;

		public ServerResult(bool success, Exception exception, SecureLicense copyLicense, bool retry)
		{
			_success = success;
			_exception = exception;
			_copyLicense = copyLicense;
			_retry = retry;

			// Only a WebException that is the direct inner exception counts. A WebException passed
			// as the exception itself, or nested deeper, leaves this false.
			ConnectionError = (exception != null && exception.InnerException is WebException);
		}

		public bool Success { get { return _success; } }
		public Exception Exception { get { return _exception; } }
		public SecureLicense CopyLicense { get { return _copyLicense; } }
		public bool Retry { get { return _retry; } }
		public bool ConnectionError { get; set; }
	}
}
