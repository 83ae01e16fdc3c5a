// Stand-in for the editor framework's text buffer reader (namespace ActiproSoftware.Text): a cursor
// that moves forwards and backwards over a text, with a stack of saved positions.
namespace ActiproSoftware.Text
{
	public interface ITextBufferReader
	{
		int Offset { get; set; }
		bool IsAtStart { get; }
		bool IsAtEnd { get; }

		/// <summary>Returns the character at the offset and moves past it.</summary>
		char Read();

		/// <summary>Moves back one character and returns it.</summary>
		char ReadReverse();

		/// <summary>Reads forwards until the given character has been read, or to the end.</summary>
		void ReadThrough(char c);

		/// <summary>Reads backwards until the given character has been read, or to the start.</summary>
		void ReadReverseThrough(char c);

		void Push();
		void Pop();
		string GetSubstring(int offset, int length);
	}
}
