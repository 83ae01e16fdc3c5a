/*
 * Five machine categories valued 0 to 4, with Any as the zero default.
 */
namespace ZaltaVex.Licensing.v5
{
	internal enum MachineType
	{
		Any = 0,
		Desktop = 1,
		Laptop = 2,
		Physical = 3,
		Virtual = 4,
	}
}
