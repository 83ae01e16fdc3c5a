/*
 * Root syntax-tree node that wraps a single TemplateNode.
 */
using System.Collections.Generic;
using CodeSmith.Engine.Parser.Visitors;

namespace CodeSmith.Engine.Parser.Ast
{
	public class CompilationUnitNode : AstNodeBase, ICollapsibleNode
	{
		#region Public Properties

		public TemplateNode Template { get; set; }

		#endregion

		#region Public Methods

		public override void Accept(ITemplateAstVisitor visitor)
		{
			visitor.Visit(this);
			base.Accept(visitor);
		}

		/// <summary>
		/// Enumeration yields only Template, so a traversal sees exactly one child, and that child
		/// is null when Template has not been set.
		/// </summary>
		public override IEnumerator<ITemplateAstNode> GetEnumerator()
		{
			yield return Template;
		}

		#endregion
	}
}
