/*
 * Walks a .NET syntax tree and collects the class, field, property and method declarations it
 * finds. The Accept extension picks a typed Visit overload by testing the node's type in a fixed
 * order, passes in a fresh CancelEventArgs, and then recurses into the node's IAstNode children
 * unless the visitor set Cancel. DotNetAstVisitorBase supplies empty defaults, so a subclass
 * overrides only the node kinds it needs. DotNetTypesAndMembersVisitor uses Cancel to prune
 * ignored classes and properties and to stay out of method bodies.
 */
namespace CodeSmith.Engine.Parser.Visitors
{
	using System;
	using System.Collections.Generic;
	using System.ComponentModel;
	using System.Linq;

	using ActiproSoftware.Text.Languages.DotNet.Ast;
	using ActiproSoftware.Text.Languages.DotNet.Ast.Implementation;
	using ActiproSoftware.Text.Parsing;

	public abstract class DotNetAstVisitorBase : IDotNetAstVisitor
	{
		public virtual void Visit(IAstNode node, CancelEventArgs visitChildren)
		{
			
		}

		public virtual void Visit(ClassDeclaration node, CancelEventArgs visitChildren)
		{
			
		}

		public virtual void Visit(NamespaceDeclaration node, CancelEventArgs visitChildren)
		{
			
		}

		public virtual void Visit(FieldDeclaration node, CancelEventArgs visitChildren)
		{

		}

		public virtual void Visit(MethodDeclaration node, CancelEventArgs visitChildren)
		{

		}

		public virtual void Visit(ParameterDeclaration node, CancelEventArgs visitChildren)
		{

		}

		public virtual void Visit(LocalVariableDeclaration node, CancelEventArgs visitChildren)
		{

		}

		public virtual void Visit(PropertyDeclaration node, CancelEventArgs visitChildren)
		{

		}

		public virtual void Visit(EnumerationDeclaration node, CancelEventArgs visitChildren)
		{

		}

		public virtual void Visit(StructureDeclaration node, CancelEventArgs visitChildren)
		{

		}
	}

	public static class AstVisitorExtensions
	{
		public static void Accept(this IAstNode node, IDotNetAstVisitor visitor)
		{
			// A new CancelEventArgs is made for each node. Cancelling therefore prunes only that
			// node's own subtree, and its siblings are still visited.
			var args = new CancelEventArgs();

			// The first matching type test wins. A node of none of the listed types goes to the
			// general IAstNode overload.
			if (node is ClassDeclaration)
			{
				visitor.Visit(node as ClassDeclaration, args);
			}
			else if (node is NamespaceDeclaration)
			{
				visitor.Visit(node as NamespaceDeclaration, args);
			}
			else if (node is FieldDeclaration)
			{
				visitor.Visit(node as FieldDeclaration, args);
			}
			else if (node is MethodDeclaration)
			{
				visitor.Visit(node as MethodDeclaration, args);
			}
			else if (node is ParameterDeclaration)
			{
				visitor.Visit(node as ParameterDeclaration, args);
			}
			else if (node is LocalVariableDeclaration)
			{
				visitor.Visit(node as LocalVariableDeclaration, args);
			}
			else if (node is PropertyDeclaration)
			{
				visitor.Visit(node as PropertyDeclaration, args);
			}
			else if (node is EnumerationDeclaration)
			{
				visitor.Visit(node as EnumerationDeclaration, args);
			}
			else if (node is StructureDeclaration)
			{
				visitor.Visit(node as StructureDeclaration, args);
			}
			else
			{
				visitor.Visit(node, args);
			}

			if (!args.Cancel)
			{
				foreach (var child in node.Children)
				{
					// Children that are not IAstNode are skipped. The recursion goes as deep as
					// the tree does.
					if (child is IAstNode)
						Accept(child, visitor);
				}
			}
		}
	}

	public class DotNetTypesAndMembersVisitor : DotNetAstVisitorBase
	{
		public DotNetTypesAndMembersVisitor()
		{
			Classes = new List<ClassDeclaration>();
			Fields = new List<FieldDeclaration>();
			Properties = new List<PropertyDeclaration>();
			Methods = new List<MethodDeclaration>();
		}

		public List<ClassDeclaration> Classes { get; set; }

		public List<FieldDeclaration> Fields { get; set; }

		public List<PropertyDeclaration> Properties { get; set; }

		public List<MethodDeclaration> Methods { get; set; }

		/// <summary>
		/// IgnoredNames has no default value, yet the class and property visits call Contains on
		/// it, so it must be assigned before visiting, as the static Accept does.
		/// </summary>
		public List<string> IgnoredNames { get; set; }

		public override void Visit(ClassDeclaration node, CancelEventArgs visitChildren)
		{
			// A nameless class, the RuntimeCodeTemplateInfo class, or a class with an ignored name
			// is not recorded. Its members are never visited either, so its fields, properties and
			// methods are missing from the lists too.
			if (node.Name == null
			    || node.Name.Text == "RuntimeCodeTemplateInfo"
			    || IgnoredNames.Contains(node.Name.Text))
			{
				visitChildren.Cancel = true;
				return;
			}

			Classes.Add(node);
		}

		public override void Visit(FieldDeclaration node, CancelEventArgs visitChildren)
		{
			// Fields are recorded without any name check. They are kept out only when an enclosing
			// class was pruned.
			Fields.Add(node);
		}

		public override void Visit(PropertyDeclaration node, CancelEventArgs visitChildren)
		{
			// This is the same filter as for classes, with CodeTemplateInfo in place of
			// RuntimeCodeTemplateInfo. Cancelling also skips everything below the property.
			if (node.Name == null
			    || node.Name.Text == "CodeTemplateInfo"
			    || IgnoredNames.Contains(node.Name.Text))
			{
				visitChildren.Cancel = true;
				return;
			}

			Properties.Add(node);
		}

		public override void Visit(MethodDeclaration node, CancelEventArgs visitChildren)
		{
			Methods.Add(node);

			// Method bodies are never walked, so declarations inside them, such as local
			// variables, are not visited.
			visitChildren.Cancel = true;
		}

		public static DotNetTypesAndMembersVisitor Accept(IAstNode node, IEnumerable<string> ignoredNames)
		{
			var visitor = new DotNetTypesAndMembersVisitor();
			// The names are copied into a new list, so a null ignoredNames argument throws. The
			// visitor is returned with its lists filled.
			visitor.IgnoredNames = new List<string>(ignoredNames);
			node.Accept(visitor);
			return visitor;
		}
	}
}
