/*
 * Three gradient shapes, with Linear as the zero default value.
 */
namespace ZaltaVex.Licensing.v5
{
	internal enum GradientStyle
	{
		Linear,
		Reflected,
		Radial,
	}
}
