// Stand-in for the editor framework's token id and lexical state id provider bases (namespace
// ActiproSoftware.Text.Lexing.Implementation): a language lists its ids and names them.
namespace ActiproSoftware.Text.Lexing.Implementation
{
	public abstract class TokenIdProviderBase
	{
		public abstract int MinId { get; }
		public abstract int MaxId { get; }
		public abstract bool ContainsId(int id);
		public abstract string GetDescription(int id);
		public abstract string GetKey(int id);
	}

	public abstract class LexicalStateIdProviderBase
	{
		public abstract int MinId { get; }
		public abstract int MaxId { get; }
		public abstract bool ContainsId(int id);
		public abstract string GetDescription(int id);
		public abstract string GetKey(int id);
	}
}
