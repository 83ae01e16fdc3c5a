/*
 * Three location states, with Unknown as the zero default value.
 */
namespace ZaltaVex.Licensing.v5
{
	internal enum LocationState
	{
		Unknown,
		Altered,
		Unaltered,
	}
}
