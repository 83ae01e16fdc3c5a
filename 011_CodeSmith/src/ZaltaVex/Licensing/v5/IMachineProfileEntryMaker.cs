/*
 * Contract returning hardware hash strings for a given MachineProfileEntryType.
 */
namespace ZaltaVex.Licensing.v5
{
	internal interface IMachineProfileEntryMaker
	{
		string[] GetHardwareHash(MachineProfileEntryType type);
	}
}
