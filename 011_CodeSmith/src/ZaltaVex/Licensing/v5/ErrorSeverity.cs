using System;

namespace ZaltaVex.Licensing.v5
{
	/// <summary>
	/// Error severity levels
	/// </summary>
	[Serializable()]
	internal enum ErrorSeverity
	{
		/// <summary>
		/// Derived is -1, which keeps it apart from the ordered levels 0 to 3.
		/// </summary>
		NotSet,
		Low,
		Normal,
		High,
		Derived = -1,
	}
}
