using System.CodeDom;
using System.IO;

using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Parser.Visitors;
using CodeSmith.Engine.Processors;
using CodeSmith.Engine.Utility;

namespace CodeSmith.Engine.CodeGen
{
	internal class GenerateCompileUnitVisitor : TemplateAstVisitorBase
	{
		public GenerateCompileUnitVisitor(CodeGenContext context)
		{
			Context = context;
		}

		public CodeGenContext Context
		{
			get;
			set;
		}

		public TemplateParseResult Result
		{
			get { return Context.Result; }
		}

		public override void Visit(DirectiveNode node)
		{
			var processor = DirectiveProcessorFactory.GetDirectiveProcessor(node.Value);

			if (processor != null)
			{
				processor.GenerateCode(node, Context);
			}
		}

		public override void Visit(CodeBlockNode node)
		{
			if (Context.LinePragmas)
			{
				Context.RenderMethod.AddCode(node.Value, node.FilePath, node.StartPosition.DisplayLine);
			}
			else
			{
				Context.RenderMethod.AddCode(node.Value);
			}
		}

		public override void Visit(IncludeNode node)
		{
			// Includes inside a method block are pasted in as class members by
			// Visit(MethodBlockNode), so they are skipped here.
			if (node.Parent is MethodBlockNode)
			{
				return;
			}

			string fullPath = Context.Host.GetFullPath(node.GetTemplateNode().DirectoryName, node.Value);

			// Missing files, unregistered paths and sub-templates without a parsed template are
			// all skipped silently; a missing include file is reported as an error during the
			// parse-result pass instead.
			if (string.IsNullOrWhiteSpace(fullPath) || !File.Exists(fullPath))
			{
				return;
			}

			if (!Context.RootResult.SubTemplates.ContainsKey(fullPath))
			{
				return;
			}

			TemplateParseResult subTemplateResult = Context.RootResult.SubTemplates[fullPath];

			if (subTemplateResult == null || subTemplateResult.CompilationUnit == null || subTemplateResult.CompilationUnit.Template == null)
			{
				return;
			}

			// The sub-template is visited with this same context, so its output goes into the same
			// render method and type declaration, inline at the include's position.
			GenerateCompileUnitVisitor.Accept(Context, subTemplateResult.CompilationUnit);
		}

		public override void Visit(MethodBlockNode node)
		{
			if (node.HasChildren == false)
			{
				return;
			}

			foreach (var childNode in node.Children)
			{
				if (childNode is MethodBlockContentNode)
				{
					var codeSnippet = new CodeSnippetTypeMember(childNode.Value);

					if (Context.LinePragmas)
					{
						codeSnippet.LinePragma = new CodeLinePragma(childNode.FilePath, childNode.StartPosition.DisplayLine);
					}

					Context.TypeDeclaration.Members.Add(codeSnippet);
				}
				else if (childNode is IncludeNode)
				{
					string fullPath = Context.Host.GetFullPath(node.GetTemplateNode().DirectoryName, ((IncludeNode)childNode).Value);
					if (!string.IsNullOrWhiteSpace(fullPath) && File.Exists(fullPath))
					{
						string content = Context.Host.GetFileContent(fullPath);
						var codeSnippet = new CodeSnippetTypeMember(content);

						if (Context.LinePragmas)
						{
							codeSnippet.LinePragma = new CodeLinePragma(fullPath, 1);
						}

						Context.TypeDeclaration.Members.Add(codeSnippet);
					}
				}
			}
		}

		public override void Visit(ExpressionNode node)
		{
			if (Context.LinePragmas)
			{
				Context.RenderMethod.AddExressionWrite(node.Value, node.FilePath, node.StartPosition.DisplayLine);
			}
			else
			{
				Context.RenderMethod.AddExressionWrite(node.Value);
			}
		}

		public override void Visit(ContentNode node)
		{
			if (Context.LinePragmas)
			{
				Context.RenderMethod.AddWriteStatements(node.Value, node.FilePath, node.StartPosition.DisplayLine);
			}
			else
			{
				Context.RenderMethod.AddWriteStatements(node.Value);
			}
		}

		public override void Visit(WhitespaceNode node)
		{
			if (Context.LinePragmas)
			{
				Context.RenderMethod.AddWriteStatements(node.Value, node.FilePath, node.StartPosition.DisplayLine);
			}
			else
			{
				Context.RenderMethod.AddWriteStatements(node.Value);
			}
		}

		public override void Visit(LineTerminatorNode node)
		{
			if (Context.LinePragmas)
			{
				Context.RenderMethod.AddWriteLineTerminator(node.FilePath, node.StartPosition.DisplayLine);
			}
			else
			{
				Context.RenderMethod.AddWriteLineTerminator();
			}
		}

		public static void Accept(CodeGenContext context, ITemplateAstNode node)
		{
			var visitor = new GenerateCompileUnitVisitor(context);
			node.Accept(visitor);
		}
	}
}
