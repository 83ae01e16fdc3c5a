// Stand-in for the syntax-editor framework's IBinaryAssemblyMetadata (the framework can't be had
// here): the members that the Cecil reader (001) calls.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection {
	using System;

	/// <summary>
	/// Where a binary assembly was read from, and its file's date and size.
	/// </summary>
	public interface IBinaryAssemblyMetadata {

		/// <summary>Gets the last write time of the file; <c>null</c> if unknown.</summary>
		DateTime? LastModifiedDateTime { get; }

		/// <summary>Gets the path of the file.</summary>
		string Location { get; }

		/// <summary>Gets the size of the file in bytes; <c>null</c> if unknown.</summary>
		long? Size { get; }
	}
}
