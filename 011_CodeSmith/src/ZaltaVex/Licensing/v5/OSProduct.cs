namespace ZaltaVex.Licensing.v5
{
	/// <summary>
	/// Operating system product
	/// </summary>
	internal enum OSProduct
	{
		/// <summary>
		/// Not set
		/// </summary>
		NotSet				= 0x00000000,
		/// <summary>
		/// Windows 32-bit on Windows
		/// </summary>
		Windows32s			= 0x00000030,
		/// <summary>
		/// Windows 95, 98, ME
		/// </summary>
		Windows9x			= 0x00000040,
		/// <summary>
		/// Windows NT
		/// </summary>
		WindowsNT			= 0x00000041,
		/// <summary>
		/// Windows 2000
		/// </summary>
		Windows2000			= 0x00000050,
		/// <summary>
		/// Windows XP
		/// </summary>
		WindowsXP			= 0x00000051,
		/// <summary>
		/// Windows 2003
		/// </summary>
		Windows2003			= 0x00000052,
		/// <summary>
		/// Windows Vista
		/// </summary>
		WindowsVista		= 0x00000060,
		/// <summary>
		/// Windows 2008
		/// </summary>
		Windows2008			= 0x00000061,
		/// <summary>
		/// Windows 7
		/// </summary>
		Windows7			= 0x00000070,
		/// <summary>
		/// WindowsCE is 0x10, which is below the desktop products in value even though it is
		/// declared after them.
		/// </summary>
		WindowsCE			= 0x00000010,
		/// <summary>
		/// Unknown OS
		/// </summary>
		Unknown				= 0x00001000,
	}
}
