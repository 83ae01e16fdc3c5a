/*
 * A SOAP client proxy for a license activation web service. The constructor picks the endpoint
 * URL, preferring an app setting over a built-in default. Activate sends the license XML, keys and
 * profile hash in one blocking call and returns the service's string reply. BeginActivate and
 * EndActivate split the same call into an asynchronous start and finish.
 */
namespace Elrora.Licensing.ExternalActivationServer {
    using System.Diagnostics;
    using System.Xml.Serialization;
    using System;
    using System.Web.Services.Protocols;
    using System.ComponentModel;

    /// <remarks/>
    [System.Diagnostics.DebuggerStepThroughAttribute()]
    [System.ComponentModel.DesignerCategoryAttribute("code")]
    [System.Web.Services.WebServiceBindingAttribute(Name="ELRORA|Licensing Activation ServerSoap", Namespace="http://www.elrora.com/licensing/activation")]
    public class ElroraLicensingActivationServer : System.Web.Services.Protocols.SoapHttpClientProtocol {
        
        /// <summary>
        /// Culture header bound by name through the SoapHeader attribute on Activate. Set it before
        /// calling to send it; because the direction is InOut, the header returned in the response
        /// is written back into this field.
        /// </summary>
        public LicenseCultureSoapHeader LicenseCultureSoapHeaderValue;
        
        /// <remarks/>
        public ElroraLicensingActivationServer() {
			string value = System.Configuration.ConfigurationSettings.AppSettings["CodeSmith.Licensing.ActivationServerSOAPUrl"];
			
			// The setting only has to exist: any value found, even an empty string, becomes the
			// Url and skips the default.
			if (value != null)
			{
				this.Url = value + "";
				return;
			}
			
			// Used only when the app setting key is absent.
			this.Url = "http://licensing.codesmithtools.com/licensing/licenseserver.asmx";
        }
        
        /// <remarks/>
        [System.Web.Services.Protocols.SoapDocumentMethodAttribute("http://www.elrora.com/licensing/activation/Activate", RequestNamespace="http://www.elrora.com/licensing/activation", ResponseNamespace="http://www.elrora.com/licensing/activation", Use=System.Web.Services.Description.SoapBindingUse.Literal, ParameterStyle=System.Web.Services.Protocols.SoapParameterStyle.Wrapped)]
        [System.Web.Services.Protocols.SoapHeaderAttribute("LicenseCultureSoapHeaderValue", Direction=System.Web.Services.Protocols.SoapHeaderDirection.InOut)]
        public string Activate(string licenseXml, string keys, string profileHash) {
            // Argument order must match the service's parameter order. With the wrapped parameter
            // style, results[0] holds the operation's single return value.
            object[] results = this.Invoke("Activate", new object[] {
                        licenseXml,
                        keys,
                        profileHash});
            return ((string)(results[0]));
        }
        
        /// <remarks/>
        public System.IAsyncResult BeginActivate(string licenseXml, string keys, string profileHash, System.AsyncCallback callback, object asyncState) {
            return this.BeginInvoke("Activate", new object[] {
                        licenseXml,
                        keys,
                        profileHash}, callback, asyncState);
        }
        
        /// <remarks/>
        public string EndActivate(System.IAsyncResult asyncResult) {
            // Pass the IAsyncResult returned by BeginActivate; the result is read the same way as
            // in Activate.
            object[] results = this.EndInvoke(asyncResult);
            return ((string)(results[0]));
        }
    }

    /// <remarks/>
    [System.Xml.Serialization.XmlRootAttribute(Namespace="http://www.elrora.com/licensing/activation", IsNullable=false)]
    [System.Xml.Serialization.XmlTypeAttribute(Namespace="http://www.elrora.com/licensing/activation")]
    public class LicenseCultureSoapHeader : System.Web.Services.Protocols.SoapHeader {
        
        public String CultureName;
    }
}
