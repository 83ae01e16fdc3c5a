/*
 * Collects what a template depends on before code generation. Directives are passed to their
 * processor's PopulateParseResult step. Includes are checked for existence, added to IncludeFiles
 * and, unless they sit inside a method block, registered in SubTemplates with a null placeholder
 * to be filled in later.
 */
using System.IO;

using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Processors;

namespace CodeSmith.Engine.Parser.Visitors
{
	public class PopulateParseResultVisitor : TemplateAstVisitorBase
	{
		public PopulateParseResultVisitor(ParseTemplateContext context)
		{
			Context = context;
		}

		public ParseTemplateContext Context { get; private set; }

		public override void Visit(DirectiveNode node)
		{
			var processor = DirectiveProcessorFactory.GetDirectiveProcessor(node.Value);

			if (processor != null)
			{
				processor.PopulateParseResult(node, Context);
			}
		}

		public override void Visit(IncludeNode node)
		{
			string fullPath = Context.Host.GetFullPath(node.GetTemplateNode().DirectoryName, node.Value);

			if (string.IsNullOrWhiteSpace(fullPath) || !File.Exists(fullPath))
			{
				// A missing include is reported and then not recorded anywhere.
				Context.ReportError(node, $"The specified include can't be found \"{fullPath}\".");
				return;
			}

			Context.Result.IncludeFiles.Add(fullPath);

			if (node.Parent is MethodBlockNode)
			{
				return;
			}

			// Repeated includes of the same path share a single SubTemplates entry.
			if (!Context.Result.SubTemplates.ContainsKey(fullPath))
			{
				Context.Result.SubTemplates.Add(fullPath, null);
			}
		}

		public override void Visit(MethodBlockNode node)
		{
			if (node.HasChildren == false)
			{
				return;
			}

			foreach (var childNode in node.Children)
			{
				Visit(childNode);
			}
		}

		public static void Accept(ParseTemplateContext context, ITemplateAstNode node)
		{
			var visitor = new PopulateParseResultVisitor(context);
			node.Accept(visitor);
		}
	}
}
