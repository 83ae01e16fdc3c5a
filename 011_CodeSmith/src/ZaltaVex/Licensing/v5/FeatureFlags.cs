/*
 * Bit flags where each FeatureN occupies bit N, so features combine with bitwise OR; for example
 * Feature0 | Feature3 is 0x9.
 */
using System;

namespace ZaltaVex.Licensing.v5
{
	[Flags]
	internal enum FeatureFlags
	{
		Feature0 = 0x00000001,
		Feature1 = 0x00000002,
		Feature2 = 0x00000004,
		Feature3 = 0x00000008,
		Feature4 = 0x00000010,
		Feature5 = 0x00000020,
		Feature6 = 0x00000040,
		Feature7 = 0x00000080,
		Feature8 = 0x00000100,
		Feature9 = 0x00000200,

		Feature10 = 0x00000400,
		Feature11 = 0x00000800,
		Feature12 = 0x00001000,
		Feature13 = 0x00002000,
		Feature14 = 0x00004000,
		Feature15 = 0x00008000,
		Feature16 = 0x00010000,
		Feature17 = 0x00020000,
		Feature18 = 0x00040000,
		Feature19 = 0x00080000,

		Feature20 = 0x00100000,
		Feature21 = 0x00200000,
		Feature22 = 0x00400000,
		Feature23 = 0x00800000,
		Feature24 = 0x01000000,
		Feature25 = 0x02000000,
		Feature26 = 0x04000000,
		Feature27 = 0x08000000,
		Feature28 = 0x10000000,
		Feature29 = 0x20000000,

		Feature30 = 0x40000000,
		/// <summary>
		/// Int32.MaxValue is 0x7FFFFFFF, setting bits 0 through 30, one for each defined feature,
		/// while bit 31 stays clear.
		/// </summary>
		All = Int32.MaxValue,
		/// <summary>
		/// Zero, so HasFlag(None) is true for any value; test for None by equality.
		/// </summary>
		None = 0,
	}
}
