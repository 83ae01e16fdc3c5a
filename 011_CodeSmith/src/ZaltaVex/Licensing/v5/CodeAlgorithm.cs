/*
 * NotSet is 0, and SerialNumber starts at 5, so the following members take 6 through 9.
 */
namespace ZaltaVex.Licensing.v5
{
	internal enum CodeAlgorithm
	{
		NotSet,
		SerialNumber = 5,
		ActivationCode,
		Simple,
		Basic,
		Advanced,
	}
}
