/*
 * Three placements for HTML content, with Top as the zero default value.
 */
namespace ZaltaVex.Licensing.v5
{
	internal enum HtmlLocation
	{
		Top,
		Bottom,
		Inline,
	}
}
