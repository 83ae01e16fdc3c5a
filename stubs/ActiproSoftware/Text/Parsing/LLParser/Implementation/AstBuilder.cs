// Stand-in for the editor framework's AST builders of LL grammars (namespace
// ActiproSoftware.Text.Parsing.LLParser.Implementation): what a production makes of the values
// labelled inside it. A token set on a string property gives its text, a list gives the joined texts.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using ActiproSoftware.Text.Lexing.Implementation;

namespace ActiproSoftware.Text.Parsing.LLParser.Implementation
{
	/// <summary>
	/// Builders turn the labels a production recorded into its value: LabelBuilder returns one
	/// label's value, or that value's non-null items as a list, and AstBuilder&lt;T&gt; creates a T
	/// over the given offsets, then runs its property steps in the order they were added.
	/// </summary>
	public abstract class AstBuilder
	{
		internal abstract object Build(IDictionary<string, object> labels, int startOffset, int endOffset);

		internal static IEnumerable<object> Items(object value)
		{
			if (value is IList list)
				return list.Cast<object>().Where(item => item != null);
			return value == null ? Enumerable.Empty<object>() : new[] { value };
		}

		internal static object Convert(object value, Type type)
		{
			if (value == null || type.IsInstanceOfType(value) || type != typeof(string))
				return value;
			if (value is DynamicToken token)
				return token.Text;
			if (value is IAstNode node)
				return node.Value;
			return string.Concat(Items(value).Select(item => Convert(item, type)));
		}
	}

	internal sealed class LabelBuilder : AstBuilder
	{
		private readonly string _label;
		private readonly bool _children;

		public LabelBuilder(string label, bool children)
		{
			_label = label;
			_children = children;
		}

		internal override object Build(IDictionary<string, object> labels, int startOffset, int endOffset)
		{
			labels.TryGetValue(_label, out object value);
			return _children ? Items(value).ToList() : value;
		}
	}

	public sealed class AstBuilder<T> : AstBuilder where T : IAstNode, new()
	{
		private readonly List<Action<T, IDictionary<string, object>, int, int>> _steps = new List<Action<T, IDictionary<string, object>, int, int>>();

		internal AstBuilder() { }

		public AstBuilder<T> SetProperty<TValue>(Expression<Func<T, TValue>> property, AstBuilder value)
		{
			var info = (PropertyInfo)((MemberExpression)property.Body).Member;
			_steps.Add((node, labels, start, end) => info.SetValue(node, Convert(value.Build(labels, start, end), info.PropertyType)));
			return this;
		}

		public AstBuilder<T> AddToCollectionProperty<TCollection>(Expression<Func<T, TCollection>> property, AstBuilder value) where TCollection : IList
		{
			Func<T, TCollection> collection = property.Compile();
			_steps.Add((node, labels, start, end) =>
			{
				IList items = collection(node);
				foreach (object item in Items(value.Build(labels, start, end)))
					items.Add(item);
			});
			return this;
		}

		internal override object Build(IDictionary<string, object> labels, int startOffset, int endOffset)
		{
			var node = new T { StartOffset = startOffset, EndOffset = endOffset };
			foreach (var step in _steps)
				step(node, labels, startOffset, endOffset);
			return node;
		}
	}
}
