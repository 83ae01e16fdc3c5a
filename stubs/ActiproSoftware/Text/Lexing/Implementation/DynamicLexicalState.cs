// Stand-in for the editor framework's dynamic lexer definition classes (namespace
// ActiproSoftware.Text.Lexing.Implementation). A state is entered when the start pattern group of
// one of its scopes matches and left when the scope's end pattern group matches; inside it, its
// child states and pattern groups are tried. Text that no group with a token id takes becomes a
// token of the state's default id.
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Text.RegularExpressions;

namespace ActiproSoftware.Text.Lexing.Implementation
{
	public interface IDynamicLexer
	{
		DynamicLexicalStateCollection LexicalStates { get; }
	}

	public class DynamicLexicalStateCollection : KeyedCollection<string, DynamicLexicalState>
	{
		protected override string GetKeyForItem(DynamicLexicalState item) => item.Key;
	}

	public class DynamicLexicalState
	{
		public DynamicLexicalState(int id, string key)
		{
			Id = id;
			Key = key;
		}

		public int Id { get; set; }
		public string Key { get; }
		public IClassificationType DefaultClassificationType { get; set; }
		public int DefaultTokenId { get; set; }
		public string DefaultTokenKey { get; set; }
		public List<DynamicLexicalScope> LexicalScopes { get; } = new List<DynamicLexicalScope>();
		public List<DynamicLexicalPatternGroup> LexicalPatternGroups { get; } = new List<DynamicLexicalPatternGroup>();
		public List<DynamicLexicalState> ChildLexicalStates { get; } = new List<DynamicLexicalState>();
	}

	public class DynamicLexicalScope
	{
		/// <summary>
		/// When set, the end patterns of the enclosing states' scopes also close this one (and the
		/// states between).
		/// </summary>
		public bool IsAncestorEndScopeCheckEnabled { get; set; } = true;
		public DynamicLexicalPatternGroup StartLexicalPatternGroup { get; set; }
		public DynamicLexicalPatternGroup EndLexicalPatternGroup { get; set; }
	}

	public enum DynamicLexicalPatternType
	{
		/// <summary>Patterns are literal text.</summary>
		Explicit,
		/// <summary>Patterns are regular expressions (see DynamicLexer for their form).</summary>
		Regex
	}

	public class DynamicLexicalPatternGroup
	{
		public DynamicLexicalPatternGroup(DynamicLexicalPatternType type, string key, IClassificationType classificationType)
		{
			Type = type;
		}

		public DynamicLexicalPatternType Type { get; }

		/// <summary>Zero: the text matched joins the state's default token.</summary>
		public int TokenId { get; set; }

		/// <summary>Regular expressions the text after / before a match must fit.</summary>
		public string LookAheadPattern { get; set; }
		public string LookBehindPattern { get; set; }

		public List<DynamicLexicalPattern> Patterns { get; } = new List<DynamicLexicalPattern>();

		/// <summary>The patterns as compiled by DynamicLexer on first use.</summary>
		internal List<Regex> Expressions { get; set; }
	}

	public class DynamicLexicalPattern
	{
		public DynamicLexicalPattern(string pattern)
		{
			Pattern = pattern;
		}

		public string Pattern { get; }
	}
}
