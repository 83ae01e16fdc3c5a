/*
 * Contract to reset an object given a SecureLicenseContext and an integer value.
 */
namespace ZaltaVex.Licensing.v5
{
	internal interface IResettable
	{
		void Reset(SecureLicenseContext context, int value);
	}
}
