// Stand-in for the editor framework's LL(1) grammar classes (namespace
// ActiproSoftware.Text.Parsing.LLParser.Implementation). A grammar is written as EBNF terms:
// a + b (sequence), a | b (choice, taken by the look-ahead token), ZeroOrMore, OneOrMore, Optional,
// term["label"] (names the term's value), term > builder (a production: the builder makes the value
// from the labelled values inside), OnError (recovery when the term fails once entered) and
// OnComplete (a callback after a production). Values are tokens, AST nodes or lists of them.
using System;
using System.Collections.Generic;
using System.Linq;
using ActiproSoftware.Text.Lexing;

namespace ActiproSoftware.Text.Parsing.LLParser.Implementation
{
	/// <summary>
	/// Terms are matched by recursive descent on one look-ahead token without backtracking, using
	/// FIRST token ids and nullability that each term computes once and caches. A choice takes the
	/// first option that can start at the current token, else the first nullable one. A Production
	/// pushes a label dictionary for LabeledTerm to fill, pops it even on failure, builds its value
	/// over the consumed tokens' span (empty at the next token when none were consumed), sets
	/// RootNode if it is the root, then runs OnComplete. A ParseFailure inside a GuardedTerm
	/// becomes a null value only when its handler returns Continue.
	/// </summary>
	public class Grammar
	{
		public Grammar(string key)
		{
			Key = key;
		}

		public string Key { get; }
		public NonTerminal Root { get; set; }

		/// <summary>Builds a new node of type T spanning the production's tokens.</summary>
		public static AstBuilder<T> Ast<T>() where T : IAstNode, new() => new AstBuilder<T>();

		/// <summary>The value of the labelled term.</summary>
		public static AstBuilder AstFrom(string label) => new LabelBuilder(label, false);

		/// <summary>The labelled term's value as a list (a repetition's items).</summary>
		public static AstBuilder AstChildrenFrom(string label) => new LabelBuilder(label, true);
	}

	public abstract class EbnfTerm
	{
		private HashSet<int> _first;
		private int _nullable;

		public EbnfTerm this[string label] => SetLabel(label);

		public EbnfTerm SetLabel(string label) => new LabeledTerm(this, label);
		public EbnfTerm OnError(Func<IParserState, IParserErrorResult> handler) => new GuardedTerm(this, handler);
		public EbnfTerm ZeroOrMore() => new RepeatTerm(this, 0);
		public EbnfTerm OneOrMore() => new RepeatTerm(this, 1);
		public EbnfTerm Optional() => new OptionalTerm(this);

		public static EbnfTerm operator +(EbnfTerm first, EbnfTerm second) => new SequenceTerm(first, second);
		public static EbnfTerm operator |(EbnfTerm first, EbnfTerm second) => new ChoiceTerm(first, second);
		public static Production operator >(EbnfTerm term, AstBuilder builder) => new Production(term, builder);
		public static Production operator <(EbnfTerm term, AstBuilder builder) => throw new NotSupportedException("A production's builder follows '>'.");

		internal abstract void AddFirst(ISet<int> first, ISet<NonTerminal> visiting);
		internal abstract bool IsNullable(ISet<NonTerminal> visiting);

		/// <summary>Matches the term; called only when it can start here or may be empty.</summary>
		internal abstract object Match(ParserState state);

		/// <summary>How the term is named in an "expected" error.</summary>
		internal abstract string Expected { get; }

		internal bool Nullable
		{
			get
			{
				if (_nullable == 0)
					_nullable = IsNullable(new HashSet<NonTerminal>()) ? 2 : 1;
				return _nullable == 2;
			}
		}

		internal bool CanStart(ParserState state)
		{
			if (_first == null)
			{
				var first = new HashSet<int>();
				AddFirst(first, new HashSet<NonTerminal>());
				_first = first;
			}
			return state.Token != null && _first.Contains(state.Token.Id);
		}

		/// <summary>Matches a term that must be here.</summary>
		internal static object MatchRequired(EbnfTerm term, ParserState state)
		{
			if (!term.CanStart(state) && !term.Nullable)
				throw state.Fail(term.Expected + " expected.");
			return term.Match(state);
		}
	}

	public abstract class Symbol : EbnfTerm
	{
		protected Symbol(string key)
		{
			Key = key;
		}

		public string Key { get; }

		/// <summary>The name used for the symbol in "expected" errors.</summary>
		public string ErrorAlias { get; set; }
	}

	public class Terminal : Symbol
	{
		public Terminal(int id, string key) : base(key)
		{
			Id = id;
		}

		public int Id { get; }

		internal override void AddFirst(ISet<int> first, ISet<NonTerminal> visiting) => first.Add(Id);
		internal override bool IsNullable(ISet<NonTerminal> visiting) => false;
		internal override object Match(ParserState state) => state.Consume();
		internal override string Expected => "'" + (ErrorAlias ?? Key) + "'";
	}

	public class NonTerminal : Symbol
	{
		public NonTerminal(string key) : base(key) { }

		public Production Production { get; set; }

		internal override void AddFirst(ISet<int> first, ISet<NonTerminal> visiting)
		{
			if (visiting.Add(this))
				Production.AddFirst(first, visiting);
		}

		internal override bool IsNullable(ISet<NonTerminal> visiting) => visiting.Add(this) && Production.IsNullable(visiting);
		internal override object Match(ParserState state) => Production.Match(state);
		internal override string Expected => ErrorAlias != null ? "'" + ErrorAlias + "'" : Production.Expected;
	}

	public class Production : EbnfTerm
	{
		private readonly EbnfTerm _term;
		private readonly AstBuilder _builder;
		private Action<IParserState> _complete;

		internal Production(EbnfTerm term, AstBuilder builder)
		{
			_term = term;
			_builder = builder;
		}

		/// <summary>Runs after the production has built its value.</summary>
		public Production OnComplete(Action<IParserState> callback)
		{
			_complete = callback;
			return this;
		}

		internal override void AddFirst(ISet<int> first, ISet<NonTerminal> visiting) => _term.AddFirst(first, visiting);
		internal override bool IsNullable(ISet<NonTerminal> visiting) => _term.IsNullable(visiting);
		internal override string Expected => _term.Expected;

		internal override object Match(ParserState state)
		{
			var labels = new Dictionary<string, object>();
			int consumed = state.Consumed;
			IToken first = state.Token;
			state.Labels.Push(labels);
			try
			{
				MatchRequired(_term, state);
			}
			finally
			{
				state.Labels.Pop();
			}

			int start = state.Consumed > consumed ? first.StartOffset : state.Token?.StartOffset ?? state.EndOffset;
			int end = state.Consumed > consumed ? state.LastToken.EndOffset : start;
			object value = _builder.Build(labels, start, end);
			if (state.IsRoot(this))
				state.RootNode = value as IAstNode;
			_complete?.Invoke(state);
			return value;
		}
	}

	internal sealed class SequenceTerm : EbnfTerm
	{
		private readonly List<EbnfTerm> _items = new List<EbnfTerm>();

		public SequenceTerm(EbnfTerm first, EbnfTerm second)
		{
			foreach (EbnfTerm term in new[] { first, second })
			{
				if (term is SequenceTerm sequence)
					_items.AddRange(sequence._items);
				else
					_items.Add(term);
			}
		}

		internal override void AddFirst(ISet<int> first, ISet<NonTerminal> visiting)
		{
			foreach (EbnfTerm item in _items)
			{
				item.AddFirst(first, visiting);
				if (!item.Nullable)
					break;
			}
		}

		internal override bool IsNullable(ISet<NonTerminal> visiting) => _items.All(item => item.IsNullable(visiting));
		internal override string Expected => _items[0].Expected;

		internal override object Match(ParserState state)
		{
			foreach (EbnfTerm item in _items)
				MatchRequired(item, state);
			return null;
		}
	}

	internal sealed class ChoiceTerm : EbnfTerm
	{
		private readonly List<EbnfTerm> _options = new List<EbnfTerm>();

		public ChoiceTerm(EbnfTerm first, EbnfTerm second)
		{
			foreach (EbnfTerm term in new[] { first, second })
			{
				if (term is ChoiceTerm choice)
					_options.AddRange(choice._options);
				else
					_options.Add(term);
			}
		}

		internal override void AddFirst(ISet<int> first, ISet<NonTerminal> visiting)
		{
			foreach (EbnfTerm option in _options)
				option.AddFirst(first, visiting);
		}

		internal override bool IsNullable(ISet<NonTerminal> visiting) => _options.Any(option => option.IsNullable(visiting));
		internal override string Expected => string.Join(" or ", _options.Select(option => option.Expected));

		internal override object Match(ParserState state)
		{
			EbnfTerm option = _options.FirstOrDefault(o => o.CanStart(state)) ?? _options.FirstOrDefault(o => o.Nullable);
			if (option == null)
				throw state.Fail(Expected + " expected.");
			return option.Match(state);
		}
	}

	internal sealed class RepeatTerm : EbnfTerm
	{
		private readonly EbnfTerm _item;
		private readonly int _minimum;

		public RepeatTerm(EbnfTerm item, int minimum)
		{
			_item = item;
			_minimum = minimum;
		}

		internal override void AddFirst(ISet<int> first, ISet<NonTerminal> visiting) => _item.AddFirst(first, visiting);
		internal override bool IsNullable(ISet<NonTerminal> visiting) => _minimum == 0 || _item.IsNullable(visiting);
		internal override string Expected => _item.Expected;

		internal override object Match(ParserState state)
		{
			if (_minimum > 0 && !_item.CanStart(state))
				throw state.Fail(Expected + " expected.");

			var values = new List<object>();
			while (_item.CanStart(state))
			{
				IToken before = state.Token;
				object value = _item.Match(state);
				if (value != null)
					values.Add(value);
				// An item that was skipped by error recovery without moving on ends the loop.
				if (state.Token == before)
					break;
			}
			return values;
		}
	}

	internal sealed class OptionalTerm : EbnfTerm
	{
		private readonly EbnfTerm _item;

		public OptionalTerm(EbnfTerm item)
		{
			_item = item;
		}

		internal override void AddFirst(ISet<int> first, ISet<NonTerminal> visiting) => _item.AddFirst(first, visiting);
		internal override bool IsNullable(ISet<NonTerminal> visiting) => true;
		internal override string Expected => _item.Expected;
		internal override object Match(ParserState state) => _item.CanStart(state) ? _item.Match(state) : null;
	}

	internal sealed class LabeledTerm : EbnfTerm
	{
		private readonly EbnfTerm _term;
		private readonly string _label;

		public LabeledTerm(EbnfTerm term, string label)
		{
			_term = term;
			_label = label;
		}

		internal override void AddFirst(ISet<int> first, ISet<NonTerminal> visiting) => _term.AddFirst(first, visiting);
		internal override bool IsNullable(ISet<NonTerminal> visiting) => _term.IsNullable(visiting);
		internal override string Expected => _term.Expected;

		internal override object Match(ParserState state)
		{
			object value = _term.Match(state);
			if (state.Labels.Count > 0)
				state.Labels.Peek()[_label] = value;
			return value;
		}
	}

	internal sealed class GuardedTerm : EbnfTerm
	{
		private readonly EbnfTerm _term;
		private readonly Func<IParserState, IParserErrorResult> _handler;

		public GuardedTerm(EbnfTerm term, Func<IParserState, IParserErrorResult> handler)
		{
			_term = term;
			_handler = handler;
		}

		internal override void AddFirst(ISet<int> first, ISet<NonTerminal> visiting) => _term.AddFirst(first, visiting);
		internal override bool IsNullable(ISet<NonTerminal> visiting) => _term.IsNullable(visiting);
		internal override string Expected => _term.Expected;

		internal override object Match(ParserState state)
		{
			try
			{
				return _term.Match(state);
			}
			catch (ParseFailure)
			{
				if (_handler(state) != ParserErrorResults.Continue)
					throw;
				return null;
			}
		}
	}
}
