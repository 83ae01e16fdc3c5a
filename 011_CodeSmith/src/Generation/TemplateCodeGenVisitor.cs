using System;
using System.CodeDom;
using System.IO;

using CodeSmith.Engine;
using CodeSmith.Engine.CodeGen;
using CodeSmith.Engine.Parser.Ast;
using CodeSmith.Engine.Parser.Visitors;
using CodeSmith.Engine.Processors;
using CodeSmith.Engine.Utility;

namespace Generation
{
	internal class TemplateCodeGenVisitor : TemplateAstVisitorBase
	{
		#region Constructors

		public TemplateCodeGenVisitor(CodeGenContext context)
		{
			Context = context;
		}

		#endregion Constructors

		#region Properties

		public CodeGenContext Context { get; set; }
		public TemplateParseResult Result => Context.Result;

		#endregion Properties

		#region Methods

		public override void Visit(DirectiveNode node)
		{
			// When the factory returns no processor for this directive value, the directive emits
			// no code.
			IDirectiveProcessor processor = DirectiveProcessorFactory.GetDirectiveProcessor(node.Value);

			if (processor == null)
			{
				return;
			}

			processor.GenerateCode(node, Context);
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
			// method includes are addressed by the methodblock node since that can handle the state of which file is being processed
			if (node.Parent is MethodBlockNode)
			{
				return;
			}

			// The include path is resolved against the directory of the template that owns the
			// node; a blank result or a missing file makes the include emit nothing.
			string fileName = Context.Host.GetFullPath(node.GetTemplateNode().DirectoryName, node.Value);

			if (!String.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
			{
				AddInclude(node, fileName);
				return;
			}
		}

		private void AddInclude(IncludeNode node, string fileName)
		{
			// this is a pre-compiled included template so link it in the same as a MethodBlockContentNode
			if (Context.RootResult.SubTemplates.ContainsKey(fileName))
			{
				// Sub-templates are keyed by the resolved full path, so this lookup must use the
				// same path form that GetFullPath returns.
				TemplateParseResult includeResult = Context.RootResult.SubTemplates[fileName];

				if (includeResult != null && includeResult.CompilationUnit != null && includeResult.CompilationUnit.Template != null)
				{
					// A new visitor on the same context walks the included unit, so its output is
					// spliced into this render method where the include node stood.
					Accept(Context, includeResult.CompilationUnit);
				}

				return;
			}
		}

		private void AddCodeSnippet(string snippet, ITemplateAstNode node = null)
		{
			CodeSnippetTypeMember snippetTypeMember = new CodeSnippetTypeMember(snippet);

			if (Context.LinePragmas && node != null)
			{
				snippetTypeMember.LinePragma = new CodeLinePragma(node.FilePath, node.StartPosition.DisplayLine);
			}

			Context.TypeDeclaration.Members.Add(snippetTypeMember);
		}

		public override void Visit(MethodBlockNode node)
		{
			// A method block with no children adds nothing to the type.
			if (!node.HasChildren) return;

			foreach (ITemplateAstNode child in node.Children)
			{
				if (child is MethodBlockContentNode)
				{
					// Method-block text is added verbatim as a member of the generated type,
					// outside the render method.
					AddCodeSnippet(child.Value, Context.LinePragmas ? child : null);
				}
				else if (child is IncludeNode)
				{
					string fileName = Context.Host.GetFullPath(node.GetTemplateNode().DirectoryName, ((IncludeNode)child).Value);

					if (!String.IsNullOrWhiteSpace(fileName) && File.Exists(fileName))
					{
						// Unlike a top-level include, an include inside a method block inlines the
						// file's raw text as one type member instead of walking a compiled
						// sub-template.
						string content = Context.Host.GetContent(fileName, true);

						CodeSnippetTypeMember snippetTypeMember = new CodeSnippetTypeMember(content);

						if (Context.LinePragmas)
						{
							snippetTypeMember.LinePragma = new CodeLinePragma(fileName, 1);
						}

						Context.TypeDeclaration.Members.Add(snippetTypeMember);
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
				// A line terminator has no text of its own, so only its source position is passed.
				Context.RenderMethod.AddWriteLineTerminator(node.FilePath, node.StartPosition.DisplayLine);
			}
			else
			{
				Context.RenderMethod.AddWriteLineTerminator();
			}
		}

		/// <summary>
		/// Builds a visitor over the given context and lets the node dispatch to the matching Visit
		/// overload; AddInclude calls this recursively for sub-templates.
		/// </summary>
		public static void Accept(CodeGenContext codeGenContext, ITemplateAstNode itemplateAstNode)
		{
			TemplateCodeGenVisitor visitor = new TemplateCodeGenVisitor(codeGenContext);

			itemplateAstNode.Accept(visitor);
		}

		#endregion Methods
	}
}
