/*
 * Two ways to fill an edge, with Stretch as the zero default value.
 */
namespace ZaltaVex.Licensing.v5
{
	internal enum EdgeScaling
	{
		Stretch,
		Tile,
	}
}
