/*
 * Three AdminRunRequirement levels, valued 0, 1 and 2 in declaration order.
 */
namespace ZaltaVex.Licensing.v5
{
	internal enum AdminRunRequirement
	{
		No,
		ApplicationsAndServices,
		All,
	}
}
