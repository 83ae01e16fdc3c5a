/*
 * Bit flags for where data lives, combined with OR; for example FileSystem | Shared is 0x05.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
	[Flags]
	internal enum LocationDispositions
	{
		NotSet = 0,
		FileSystem = 0x01,
		Embedded = 0x02,
		Shared = 0x04,
	}
}
