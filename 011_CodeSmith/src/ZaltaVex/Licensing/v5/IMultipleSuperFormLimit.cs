/*
 * Extends ISuperFormLimit with a read-only CustomForms property of type LicenseValuesDictionary.
 */
namespace ZaltaVex.Licensing.v5
{
	internal interface IMultipleSuperFormLimit : ISuperFormLimit
	{
		LicenseValuesDictionary CustomForms { get; }
	}
}
