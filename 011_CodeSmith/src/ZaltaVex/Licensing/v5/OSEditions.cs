/*
 * Bit flags for OS edition traits; ThirtyTwoBit is 0x20000 and SixtyFourBit is 0x10000, so Server
 * | SixtyFourBit equals 0x10002.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
	[Flags]
	internal enum OSEditions
	{
		NotSet				= 0x00000000,
		Workstation			= 0x00000001,
		Server				= 0x00000002,
		TabletPC			= 0x00000004,
		MediaCenter			= 0x00000008,
		DomainController	= 0x00000010,
		ThirtyTwoBit		= 0x00020000,
		SixtyFourBit		= 0x00010000,
		Home				= 0x00100000,
		Professional		= 0x00200000,
	}
}
