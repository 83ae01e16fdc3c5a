/*
 * Exposes one remote SOAP operation, Dispatch, in synchronous form and as a Begin/End asynchronous
 * pair. Each form packs its eight arguments into an object array and hands it to the base client's
 * invoke methods, which send the call and parse the reply. The constructor sets no endpoint, so
 * the caller sets the inherited Url first.
 */
namespace CodeSmith.Engine.Licensing
{
	using System;
	using System.Web.Services;
	using System.Web.Services.Protocols;
	using System.ComponentModel;
	using System.Reflection;

	#region Proxies

	/// <remarks />
	[WebServiceBindingAttribute(Namespace="http://www.elrora.com/licensing/v3_0")]
	[EditorBrowsable(EditorBrowsableState.Never)]
	[Obfuscation(Exclude=true)]
	public sealed class LicenseServerProxy : SoapHttpClientProtocol
	{
		public LicenseServerProxy()
		{
		}

		/// <remarks />
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		[SoapDocumentMethodAttribute("http://www.elrora.com/licensing/v3_0/Dispatch", RequestNamespace="http://www.elrora.com/licensing/v3_0", ResponseNamespace="http://www.elrora.com/licensing/v3_0", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=SoapParameterStyle.Wrapped)]
		public byte[] Dispatch(string command, byte[] licenseXml, string licenseId, string limitId, string key, string clientCulture, string properties, string salt)
		{
			// The array must list the arguments in the same order as this method's parameters,
			// because the base class matches the values to the parameters by position.
			object[] results = this.Invoke("Dispatch", (new object[] {command, licenseXml, licenseId, limitId, key, clientCulture, properties, salt}));
			// A direct cast, so a reply that is not a byte array throws here, whereas EndDispatch
			// yields null.
			return ((byte[])results[0]);
		}

		/// <remarks />
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		public IAsyncResult BeginDispatch(string command, byte[] licenseXml, string licenseId, string limitId, string key, string clientCulture, string properties, string salt, AsyncCallback callback, object objectState)
		{
			// Returns at once; the caller must pass the returned handle to EndDispatch to get the
			// reply.
			IAsyncResult asyncResult = this.BeginInvoke("Dispatch", (new object[] {command, licenseXml, licenseId, limitId, key, clientCulture, properties, salt}), callback, objectState);
			return (asyncResult);
		}

		/// <remarks />
		[System.Diagnostics.DebuggerStepThroughAttribute()]
		public byte[] EndDispatch(IAsyncResult result)
		{
			object[] results = this.EndInvoke(result);
			// The as cast gives null rather than throwing when the first result is not a byte
			// array.
			return (results[0] as byte[]);
		}
	}
	#endregion
}
