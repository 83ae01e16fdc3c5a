using System.IO;

namespace CodeSmith.Core.Helpers.SelfSerializerStrategy
{
	/// <summary>
	/// One format for T in both directions; Serialize hands back a Stream rather than returning
	/// nothing.
	/// </summary>
	internal interface ISerializationStrategy<T>
	{
		/// <summary>
		/// Given an object, serializes it into the given stream.
		/// </summary>
		/// <param name="s">Stream to serialize into.</param>
		/// <param name="type">Object to serialize.</param>
		Stream Serialize(Stream s, T type);

		/// <summary>
		/// Given a stream, deserializes into the object.
		/// </summary>
		/// <param name="stream">Stream to deserialize from.</param>
		/// <returns>Deserialized object.</returns>
		T Deserialize(Stream stream);
	}
}
