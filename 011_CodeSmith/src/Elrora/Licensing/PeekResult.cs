namespace Elrora.Licensing
{
	/// <summary>
	/// Enumeration of possible results from a <see cref="License.Peek"/>
	/// </summary>
	public enum PeekResult
	{
		/// <summary>
		/// <b>Unknown</b> - The result could not be determined.
		/// </summary>
		Unknown = 0,

		/// <summary>
		/// <b>Valid</b> - The result is valid.
		/// </summary>
		Valid = 2,

		/// <summary>
		/// <b>Invalid</b> - The result is invalid.
		/// </summary>
		Invalid = 4,

		/// <summary>
		/// <b>NeedsUser</b> - The result needs user information.
		/// </summary>
		NeedsUser = 8
	}
}
