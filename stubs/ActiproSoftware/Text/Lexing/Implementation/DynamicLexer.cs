// Stand-in for the editor framework's DynamicLexer (namespace ActiproSoftware.Text.Lexing.Implementation):
// a lexer built from states, scopes and pattern groups (see DynamicLexicalState).
//
// At each position, in the state on top of the stack, the lexer tries in this order: the start
// groups of the child states' scopes (entering the child), the state's own pattern groups, then
// the end group of the state's scope and, while scopes allow it, those of the enclosing states
// (leaving every state up to the one that ends). A character nothing takes joins the default token.
//
// Regex patterns are .NET regular expressions in which white space outside a character class is
// not significant and {LineTerminator}, {Whitespace}, {LineTerminatorWhitespace} and {Alpha} stand
// for those character kinds. Look-ahead and look-behind patterns are always of this form.
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Text;
using System.Text.RegularExpressions;

namespace ActiproSoftware.Text.Lexing.Implementation
{
	public class DynamicLexer : IDynamicLexer, IMergableLexer
	{
		private static readonly Dictionary<string, string> Macros = new Dictionary<string, string>
		{
			{ "LineTerminator", @"(?:\r\n|[\n\r\u0085\u2028\u2029])" },
			{ "Whitespace", @"[^\S\n\r\u0085\u2028\u2029]" },
			{ "LineTerminatorWhitespace", @"\s" },
			{ "Alpha", @"\p{L}" },
		};

		private static readonly ConcurrentDictionary<string, Regex> RegexCache = new ConcurrentDictionary<string, Regex>();

		public DynamicLexer()
		{
			DefaultLexicalState = new DynamicLexicalState(0, "Default");
			LexicalStates.Add(DefaultLexicalState);
		}

		public string Key { get; set; }
		public DynamicLexicalState DefaultLexicalState { get; }
		public DynamicLexicalStateCollection LexicalStates { get; } = new DynamicLexicalStateCollection();

		public IList<IToken> GetTokens(string text)
		{
			var tokens = new List<IToken>();
			var states = new List<DynamicLexicalState> { DefaultLexicalState };
			var scopes = new List<DynamicLexicalScope> { null };
			int runStart = -1;
			int offset = 0;

			void Add(int id, int start, int end)
			{
				if (runStart >= 0)
					tokens.Add(new DynamicToken(states[states.Count - 1].DefaultTokenId, runStart, start, text.Substring(runStart, start - runStart)));
				runStart = -1;
				tokens.Add(new DynamicToken(id, start, end, text.Substring(start, end - start)));
			}

			while (offset < text.Length)
			{
				DynamicLexicalState state = states[states.Count - 1];
				int length;
				if (FindChildStart(state, text, offset, out DynamicLexicalState child, out DynamicLexicalScope scope, out length))
				{
					Add(scope.StartLexicalPatternGroup.TokenId, offset, offset + length);
					states.Add(child);
					scopes.Add(scope);
				}
				else if (FindGroup(state.LexicalPatternGroups, text, offset, out DynamicLexicalPatternGroup group, out length))
				{
					if (group.TokenId != 0)
						Add(group.TokenId, offset, offset + length);
					else if (runStart < 0)
						runStart = offset;
				}
				else if (FindEnd(scopes, text, offset, out int depth, out length))
				{
					Add(scopes[depth].EndLexicalPatternGroup.TokenId, offset, offset + length);
					states.RemoveRange(depth, states.Count - depth);
					scopes.RemoveRange(depth, scopes.Count - depth);
				}
				else
				{
					if (runStart < 0)
						runStart = offset;
					length = 1;
				}
				offset += length;
			}
			if (runStart >= 0)
				tokens.Add(new DynamicToken(states[states.Count - 1].DefaultTokenId, runStart, text.Length, text.Substring(runStart)));

			return tokens;
		}

		private static bool FindChildStart(DynamicLexicalState state, string text, int offset, out DynamicLexicalState child, out DynamicLexicalScope scope, out int length)
		{
			foreach (DynamicLexicalState candidate in state.ChildLexicalStates)
			{
				foreach (DynamicLexicalScope candidateScope in candidate.LexicalScopes)
				{
					if (candidateScope.StartLexicalPatternGroup != null && Match(candidateScope.StartLexicalPatternGroup, text, offset, out length))
					{
						child = candidate;
						scope = candidateScope;
						return true;
					}
				}
			}
			child = null;
			scope = null;
			length = 0;
			return false;
		}

		private static bool FindGroup(List<DynamicLexicalPatternGroup> groups, string text, int offset, out DynamicLexicalPatternGroup group, out int length)
		{
			foreach (DynamicLexicalPatternGroup candidate in groups)
			{
				if (Match(candidate, text, offset, out length))
				{
					group = candidate;
					return true;
				}
			}
			group = null;
			length = 0;
			return false;
		}

		private static bool FindEnd(List<DynamicLexicalScope> scopes, string text, int offset, out int depth, out int length)
		{
			for (depth = scopes.Count - 1; depth > 0; depth--)
			{
				if (scopes[depth].EndLexicalPatternGroup != null && Match(scopes[depth].EndLexicalPatternGroup, text, offset, out length))
					return true;
				if (!scopes[depth].IsAncestorEndScopeCheckEnabled)
					break;
			}
			length = 0;
			return false;
		}

		/// <summary>The first pattern of the group that matches a non-empty text at the offset.</summary>
		private static bool Match(DynamicLexicalPatternGroup group, string text, int offset, out int length)
		{
			if (group.Expressions == null)
				group.Expressions = group.Patterns.ConvertAll(pattern => RegexCache.GetOrAdd(@"\G"
					+ (group.LookBehindPattern != null ? "(?<=" + Translate(group.LookBehindPattern) + ")" : string.Empty)
					+ "(?:" + (group.Type == DynamicLexicalPatternType.Explicit ? Regex.Escape(pattern.Pattern) : Translate(pattern.Pattern)) + ")"
					+ (group.LookAheadPattern != null ? "(?=" + Translate(group.LookAheadPattern) + ")" : string.Empty),
					expression => new Regex(expression, RegexOptions.CultureInvariant)));
			foreach (Regex expression in group.Expressions)
			{
				Match match = expression.Match(text, offset);
				if (match.Success && match.Length > 0)
				{
					length = match.Length;
					return true;
				}
			}
			length = 0;
			return false;
		}

		/// <summary>Drops insignificant white space and expands the named character kinds.</summary>
		private static string Translate(string pattern)
		{
			var result = new StringBuilder();
			bool inClass = false;
			for (int i = 0; i < pattern.Length; i++)
			{
				char c = pattern[i];
				if (c == '\\' && i + 1 < pattern.Length)
				{
					result.Append(c).Append(pattern[++i]);
					// \p{Name} and \P{Name} keep their braces.
					if ((pattern[i] == 'p' || pattern[i] == 'P') && i + 1 < pattern.Length && pattern[i + 1] == '{')
					{
						int close = pattern.IndexOf('}', i);
						result.Append(pattern, i + 1, close - i);
						i = close;
					}
				}
				else if (inClass)
				{
					inClass = c != ']';
					result.Append(c);
				}
				else if (c == '[')
				{
					inClass = true;
					result.Append(c);
				}
				else if (c == '{' && pattern.IndexOf('}', i) is int close && close > i && Macros.TryGetValue(pattern.Substring(i + 1, close - i - 1), out string macro))
				{
					result.Append(macro);
					i = close;
				}
				else if (!char.IsWhiteSpace(c))
				{
					result.Append(c);
				}
			}
			return result.ToString();
		}
	}

	/// <summary>A token of a dynamic lexer, with the text it covers.</summary>
	public class DynamicToken : IToken
	{
		internal DynamicToken(int id, int startOffset, int endOffset, string text)
		{
			Id = id;
			StartOffset = startOffset;
			EndOffset = endOffset;
			Text = text;
		}

		public int Id { get; }
		public int StartOffset { get; }
		public int EndOffset { get; }
		public string Text { get; }
	}
}
