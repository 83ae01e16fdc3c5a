/*
 * Hardware entry kinds: built-in types 1 to 9, custom ones from 100, plus a mask and a flag.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
	internal enum MachineProfileEntryType
	{
		NotSet = 0,
		Cpu = 1,
		Memory = 2,
		MACAddress = 3,
		SystemDrive = 4,
		CDRom = 5,
		VideoCard = 6,
		Scsi = 7,
		Ide = 8,
		Motherboard = 9,

		Custom1 = 100,
		Custom2 = 101,
		Custom3 = 102,
		Custom4 = 103,

		/// <summary>
		/// Keeps the low 28 bits, so (Cpu | PartialFlag) &amp; TypeMask yields Cpu (1), because
		/// 0x40000000 lies above the mask.
		/// </summary>
		TypeMask = 0x0fffffff,
		PartialFlag = 0x40000000,
	}
}
