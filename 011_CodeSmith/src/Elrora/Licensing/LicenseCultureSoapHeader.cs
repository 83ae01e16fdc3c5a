using System.Web.Services.Protocols;

namespace Elrora.Licensing
{
	/// <summary>
	/// Summary description for LicenseCultureSoapHeader.
	/// </summary>
	public class LicenseCultureSoapHeader : SoapHeader
	{
		/// <summary>
		/// Culture Name
		/// </summary>
        // ReSharper disable once InconsistentNaming
        // ReSharper disable once MemberCanBePrivate.Global
		// ReSharper disable once FieldCanBeMadeReadOnly.Global
		public string CultureName;

		/// <summary>
		/// Initializes a new instance of the <see cref="LicenseCultureSoapHeader"/> class.
		/// </summary>
		public LicenseCultureSoapHeader() {}
    }
}
