/*
 * Collects property directives from a template syntax tree so they can be merged into a target,
 * dropping any whose name is already a known member or matches an exclusion list. The static
 * Accept builds a visitor, lets the tree walk it over every node, and returns the list that
 * Visit(DirectiveNode) filled.
 */
using System;
using System.Collections.Generic;
using System.Text.RegularExpressions;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Parser.Visitors;
using CodeSmith.Engine.Processors;

namespace CodeSmith.Engine.CodeGen
{
	public class MergePropertiesVisitor : TemplateAstVisitorBase
	{
		/// <summary>
		/// Built on the first exclusion check, and left null when ExcludedProperties yields no
		/// usable names.
		/// </summary>
		private Regex _excludePropertiesRegex;
		private bool _excludedPropertiesRegexInitialized;

		public MergePropertiesVisitor(ISet<string> existingMemberNames, string excludedProperties)
		{
			ExistingMemberNames = existingMemberNames;	
			ExcludedProperties = excludedProperties;
			MergedProperties = new List<PropertyInfo>();
		}

		public string ExcludedProperties { get; set; }
		public List<PropertyInfo> MergedProperties { get; private set; }
		public ISet<string> ExistingMemberNames { get; private set; }

		public override void Visit(DirectiveNode node)
		{
			// Case and surrounding spaces are ignored, so " Property " counts; every other
			// directive is skipped.
			if(node.Value.Trim().ToLower() != "property")
				return;

			var info = PropertyInfo.FromDirective(node);

			// ExistingMemberNames is not updated here, so two directives with the same name both
			// end up in the list.
			if(!ExistingMemberNames.Contains(info.Name) && !PropertyIsExcluded(info.Name))
				MergedProperties.Add(info);
		}

		public override void Visit(MethodBlockNode node)
		{
			if (!node.HasChildren)
				return;
		}

		private bool PropertyIsExcluded(string name)
		{
			// The pattern is cached after the first call, so changing ExcludedProperties later has
			// no effect on this visitor.
			if (!_excludedPropertiesRegexInitialized)
			{
				if (!string.IsNullOrEmpty(ExcludedProperties))
				{
					var propertyNames = ExcludedProperties.Split(',');
					var pattern = string.Empty;

					for (var i = 0; i < propertyNames.Length; i++)
					{
						if (propertyNames[i].Trim().Length > 0)
							pattern = pattern + "(" + Regex.Escape(propertyNames[i].Trim()).Replace("\\*", ".*?") + ")|";
					}

					if (pattern.Length > 0)
					{
						// Drops the trailing "|".
						pattern = pattern.Substring(0, pattern.Length - 1);
						_excludePropertiesRegex = new Regex(pattern, RegexOptions.IgnoreCase);
					}
				}

				_excludedPropertiesRegexInitialized = true;
			}

			if (_excludePropertiesRegex != null && _excludePropertiesRegex.IsMatch(name))
				return true;

			return false;
		}

		public static List<PropertyInfo> Accept(ISet<string> existingMemberNames, string excludedProperties, ITemplateAstNode node)
		{
			var visitor = new MergePropertiesVisitor(existingMemberNames, excludedProperties);
			node.Accept(visitor);

			return visitor.MergedProperties;
		}
	}
}
