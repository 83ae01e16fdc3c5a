/*
 * Syntax-tree node for a template directive that owns its attribute nodes and exposes them both as
 * its enumerated children and as a name-to-value lookup.
 */
using System;
using System.Collections.Generic;
using CodeSmith.Engine.Parser.Visitors;

namespace CodeSmith.Engine.Parser.Ast
{
	public class DirectiveNode : AstNodeBase, ICollapsibleNode
	{
		#region Fields

		#endregion

		#region Constructors

		public DirectiveNode()
		{
			Attributes = new List<AttributeNode>();
		}

		#endregion

		#region Public Properties

		public List<AttributeNode> Attributes { get; set; }

		#endregion

		#region Public Methods

		/// <summary>
		/// Null attributes and blank names are skipped, and names are trimmed and compared ignoring
		/// case.
		/// </summary>
		public Dictionary<string, string> GetAttributesAsDictionary()
		{
			var dictionary = new Dictionary<string, string>(StringComparer.OrdinalIgnoreCase);

			foreach (var attribute in Attributes)
			{
				if(attribute == null || string.IsNullOrWhiteSpace(attribute.Name))
					continue;

				string name = attribute.Name.Trim();

				// The first occurrence wins: attributes " Name"="A" then "name"="B" produce one
				// entry, "Name" → "A".
				if (!dictionary.ContainsKey(name))
					dictionary.Add(name, attribute.Value);
			}

			return dictionary;
		}

		public override void Accept(ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);
			base.Accept(visitor);
		}

		/// <summary>
		/// Children are exactly the Attributes list, in list order, so a visitor reaching children
		/// through the base Accept walks the attributes.
		/// </summary>
		public override IEnumerator<ITemplateAstNode> GetEnumerator()
		{
			foreach (var node in Attributes)
			{
				yield return node;
			}
		}

		#endregion
	}
}
