namespace ZaltaVex.Licensing.v5
{
	/// <summary>
	/// Results of peeking a user's license
	/// </summary>
	internal enum PeekResult
	{
		/// <summary>
		/// Unknown result
		/// </summary>
		Unknown,
		/// <summary>
		/// No valid license is found
		/// </summary>
		Invalid	= 0x00000002,
		/// <summary>
		/// A recoverable License is found
		/// </summary>
		NeedsUser = 0x00000004,
		/// <summary>
		/// A valid License is found
		/// </summary>
		Valid = 0x00000008,
	}
}
