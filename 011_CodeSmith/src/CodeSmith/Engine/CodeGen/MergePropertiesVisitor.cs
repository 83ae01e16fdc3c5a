/*
 * Walks a template syntax tree and collects the properties declared by its Property directives. It
 * skips any property whose name is already in a given set of member names or matches a
 * comma-separated exclusion list with '*' wildcards. The exclusion list is compiled into one
 * case-insensitive regex on first use and then reused. RegisterDirectiveProcessor uses the static
 * Accept to merge a sub-template's properties into the parent class.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CodeSmith.Core.Common;
using CodeSmith.Core.Component;
using CodeSmith.Engine.Parser;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Parser.Visitors;
using CodeSmith.Engine.Processors;

namespace CodeSmith.Engine.CodeGen
{
	public class MergePropertiesVisitor : TemplateAstVisitorBase
	{
		private string _excludedProperties;
		private List<PropertyInfo> _mergedProperties;
		/// <summary>
		/// Names already defined on the target type. Contains uses whatever comparer this set was
		/// created with.
		/// </summary>
		private ISet<string> _existingMemberNames;
		private Regex _expression;
		private bool _expressionBuilt;

		public MergePropertiesVisitor(ISet<string> existingMemberNames, string excludedProperties)
		{
			ExistingMemberNames = existingMemberNames;
			ExcludedProperties = excludedProperties;
			MergedProperties = new List<PropertyInfo>();
		}

		public string ExcludedProperties
		{
			get { return _excludedProperties; }
			set { _excludedProperties = value; }
		}

		public List<PropertyInfo> MergedProperties
		{
			get { return _mergedProperties; }
			private set { _mergedProperties = value; }
		}

		public ISet<string> ExistingMemberNames
		{
			get { return _existingMemberNames; }
			private set { _existingMemberNames = value; }
		}

		/// <summary>
		/// Only directives named "property" (trimmed, case-insensitive) count. A name that is
		/// already taken is skipped before the exclusion check, so the first definition of a member
		/// always wins.
		/// </summary>
		public override void Visit(DirectiveNode node)
		{
			if (node.Value.Trim().ToLower() != "property")
				return;

			var member = PropertyInfo.FromDirective(node);

			if (ExistingMemberNames.Contains(member.Name))
				return;

			if (IsExcludedProperty(member.Name))
				return;

			MergedProperties.Add(member);
		}

		public override void Visit(MethodBlockNode node)
		{
			// dont evaluate the code within method block
			if (node.HasChildren)
				return;
		}

		/// <summary>
		/// Builds the pattern once. For example, "Source*, Id" becomes "(Source.*?)|(Id)":
		/// Regex.Escape turns '*' into "\*", which is then replaced by ".*?". The pattern has no
		/// anchors, so IsMatch also matches inside a name: "Id" excludes "OrderIdList".
		/// </summary>
		private bool IsExcludedProperty(string name)
		{
			if (!_expressionBuilt)
			{
				string expression = string.Empty;

				if (!string.IsNullOrEmpty(ExcludedProperties))
				{
					string[] exclusions = ExcludedProperties.Split(',');
					for (int i = 0; i < exclusions.Length; i++)
					{
						// Blank entries, such as those from "A,,B" or a trailing comma, add
						// nothing to the pattern.
						if (exclusions[i].Trim().Length <= 0)
							continue;

						expression += "(" + Regex.Escape(exclusions[i].Trim()).Replace(@"\*", ".*?") + ")|";
					}

					if (expression.Length > 0)
					{
						// Drops the trailing '|' that the loop leaves after the last group.
						expression = expression.Substring(0, expression.Length - 1);
						_expression = new Regex(expression, RegexOptions.IgnoreCase);
					}
				}

				// Set even when no pattern was produced, so a blank list is not parsed again;
				// _expression stays null and no name is excluded.
				_expressionBuilt = true;
			}

            return _expression != null && _expression.IsMatch(name);
		}

		#region Static Methods

		/// <summary>
		/// Builds a visitor, runs it over the node and returns what it collected. The list is empty
		/// when nothing qualifies.
		/// </summary>
		public static List<PropertyInfo> Accept(ISet<string> existingMemberNames, string excludedProperties, ITemplateAstNode node)
		{
			var visitor = new MergePropertiesVisitor(existingMemberNames, excludedProperties);
			node.Accept(visitor);
			return visitor.MergedProperties;
		}

		#endregion
	}
}
