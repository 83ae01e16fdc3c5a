/*
 * Three save modes, Normal (0, the default), Signing and SignatureCheck.
 */
namespace ZaltaVex.Licensing.v5
{
	internal enum LicenseSaveType
	{
		Normal,
		Signing,
		SignatureCheck,
	}
}
