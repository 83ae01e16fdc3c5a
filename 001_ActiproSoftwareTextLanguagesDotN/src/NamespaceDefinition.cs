using System;
using System.Linq;
using System.Text;
using ActiproSoftware.Text.Languages.DotNet.Reflection;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation
{
	/// <summary>
	/// An implementation of <see cref="INamespaceDefinition" />.
	/// </summary>
	internal class NamespaceDefinition : INamespaceDefinition, IReflectionDefinition
	{

		/// <summary>
		/// Both caches stay null until first read; the merge and unmerge methods skip their work
		/// while they are null, since the first read scans Types in full anyway.
		/// </summary>
		private TypeMemberDefinitionCollection	extensionMethods;
		private TypeDefinitionCollection		standardModules;

		/// <summary>
		/// Initializes a new instance of the <see cref="NamespaceDefinition" /> class.
		/// </summary>
		/// <param name="fullName">The full name.</param>
		/// <param name="name">The name.</param>
		/// <param name="children">The children.</param>
		/// <param name="types">The types.</param>
		/// <exception cref="ArgumentNullException"><c>fullName</c> is <c>null</c>.<br/><c>-or-</c><br/><c>name</c> is <c>null</c>.<br/><c>-or-</c><br/><c>children</c> is <c>null</c>.<br/><c>-or-</c><br/><c>types</c> is <c>null</c>.</exception>
		public NamespaceDefinition(string fullName, string name, INamespaceDefinitionCollection children, ITypeDefinitionCollection types)
		{
			// Validate the parameters
			if (fullName == null) throw new ArgumentNullException("fullName");
			if (name == null) throw new ArgumentNullException("name");
			if (children == null) throw new ArgumentNullException("children");
			if (types == null) throw new ArgumentNullException("types");

			// Each argument was checked above, so these properties are never null after
			// construction.
			this.FullName = fullName;
			this.Name = name;
			this.Children = children;
			this.Types = types;
		}

		/// <summary>
		/// Keeps an already built extension method cache in step when a type joins the namespace.
		/// Only members that are themselves extensions and of kind Method are added, matching the
		/// filter used when the cache is first built.
		/// </summary>
		internal void MergeExtensionMethods(ITypeDefinition type)
		{
			// If the collection hasn't been created yet, there is nothing to do
			if (this.extensionMethods == null) return;

			// If the type is an extension module, merge its extension methods into the collection
			if ((type != null) && type.IsExtension)
			{
				var members = type.Members;
				if (members != null)
				{
					foreach (ITypeMemberDefinition member in members)
					{
						if ((member != null) && member.IsExtension && (member.Kind == TypeMemberDefinitionKind.Method))
							this.extensionMethods.AddInternal(member);
					}
				}
			}
		}

		/// <summary>
		/// Keeps an already built standard module cache in step when a type joins the namespace; a
		/// type that is not a standard module is ignored.
		/// </summary>
		internal void MergeStandardModule(ITypeDefinition type)
		{
			// If the collection hasn't been created yet, there is nothing to do
			if (this.standardModules == null) return;

			// If the type is a type that is colorized as a standard module, add it
			if ((type != null) && type.IsStandardModule)
				this.standardModules.AddInternal(type);
		}

		/// <summary>
		/// Reverses MergeExtensionMethods, using the same filter so the same members are removed as
		/// were added.
		/// </summary>
		internal void UnmergeExtensionMethods(ITypeDefinition type)
		{
			// If the collection hasn't been created yet, there is nothing to do
			if (this.extensionMethods == null) return;

			// If the type is an extension module, remove its extension methods from the collection
			if ((type != null) && type.IsExtension)
			{
				var members = type.Members;
				if (members != null)
				{
					foreach (ITypeMemberDefinition member in members)
					{
						if ((member != null) && member.IsExtension && (member.Kind == TypeMemberDefinitionKind.Method))
							this.extensionMethods.RemoveInternal(member);
					}
				}
			}
		}

		/// <summary>
		/// Reverses MergeStandardModule for a type leaving the namespace.
		/// </summary>
		internal void UnmergeStandardModule(ITypeDefinition type)
		{
			// If the collection hasn't been created yet, there is nothing to do
			if (this.standardModules == null) return;

			// If the type is a type that is colorized as a standard module, remove it
			if ((type != null) && type.IsStandardModule)
				this.standardModules.RemoveInternal(type);
		}

		/// <summary>
		/// Gets an <see cref="INamespaceDefinitionCollection" /> containing all namespaces contained in this namespace.
		/// </summary>
		public INamespaceDefinitionCollection Children { get; private set; }

		/// <summary>
		/// Gets an <see cref="ITypeMemberDefinitionCollection" /> containing the extension methods across all extended types that are defined in the namespace.
		/// </summary>
		public ITypeMemberDefinitionCollection ExtensionMethods
		{
			// Built on first read from Types, then marked read only. The inner null check creates
			// the collection only once a qualifying member is found.
			get
			{
				// If the collection hasn't been created yet, initialize it
				if (this.extensionMethods == null)
				{
					foreach (ITypeDefinition typeDefinition in this.Types)
					{
						if ((typeDefinition != null) && typeDefinition.IsExtension)
						{
							var typeMembers = typeDefinition.Members;
							if (typeMembers != null)
							{
								foreach (ITypeMemberDefinition typeMember in typeMembers)
								{
									if ((typeMember != null) && typeMember.IsExtension && (typeMember.Kind == TypeMemberDefinitionKind.Method))
									{
										// Add the type member
										if (this.extensionMethods == null)
											this.extensionMethods = new TypeMemberDefinitionCollection();
										this.extensionMethods.Add(typeMember);
									}
								}
							}
						}
					}

					// Create an empty collection
					if (this.extensionMethods == null)
						this.extensionMethods = new TypeMemberDefinitionCollection();
					this.extensionMethods.IsReadOnlyCore = true;
				}

				return this.extensionMethods;
			}
		}
		
		/// <summary>
		/// Gets the full name.
		/// </summary>
		public string FullName { get; private set; }

		/// <summary>
		/// Gets the name of the member.
		/// </summary>
		public string Name { get; private set; }

		/// <summary>
		/// Gets an <see cref="ITypeDefinitionCollection" /> containing the standard modules that are defined in the namespace.
		/// </summary>
		public ITypeDefinitionCollection StandardModules
		{
			// Built on first read from Types, creating the collection only once a standard module
			// is found.
			get
			{
				// If the collection hasn't been created yet, initialize it
				if (this.standardModules == null)
				{
					foreach (ITypeDefinition typeDefinition in this.Types)
					{
						if ((typeDefinition != null) && typeDefinition.IsStandardModule)
						{
							// Add the type definition
							if (this.standardModules == null)
								this.standardModules = new TypeDefinitionCollection();
							this.standardModules.Add(typeDefinition);
						}
					}

					// Create an empty collection
					if (this.standardModules == null)
						this.standardModules = new TypeDefinitionCollection();
					this.standardModules.IsReadOnlyCore = true;
				}

				return this.standardModules;
			}
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the namespace.
		/// </summary>
		/// <returns>
		/// A <see cref="System.String"/> that represents the namespace.
		/// </returns>
		public override string ToString()
		{
			// Return a string representation
			return "NamespaceDefinition[FullName=" + ((!String.IsNullOrEmpty(this.FullName)) ? this.FullName : "(global)") + ", " + this.Types.Count + " TypeDeclarations]";
		}

		/// <summary>
		/// Returns a <see cref="System.String"/> that represents the tree of namespaces beneath, and including, this namespace.
		/// </summary>
		/// <param name="indentLevel">The number of tabs to indent.</param>
		/// <returns>
		/// A <see cref="System.String"/> that represents the tree of namespaces beneath, and including, this namespace.
		/// </returns>
		public string ToTreeString(int indentLevel)
		{
			// Each level adds one tab. For example, a root at indent 0 with a child "System"
			// holding 3 types yields a second line "\tSystem (3 types)".
			StringBuilder builder = new StringBuilder();
			builder.Append(new String('\t', indentLevel));
			builder.Append((!String.IsNullOrEmpty(this.Name)) ? this.Name : "(global)");
			builder.Append(" (");
			builder.Append(this.Types.Count);
			builder.AppendLine(" types)");

			// Traverse into children namespaces
			if (this.Children.Any())
			{
				// The indent passed down is capped at 1000000 before adding 1, so the addition
				// cannot overflow int for very deep or huge starting levels.
				foreach (INamespaceDefinition namespaceDeclaration in this.Children)
					builder.Append(namespaceDeclaration.ToTreeString(Math.Min(1000000, indentLevel) + 1));
			}

			// Return results
			return builder.ToString();
		}
		
		/// <summary>
		/// Gets an immutable <see cref="ITypeDefinitionCollection" /> containing the <see cref="ITypeDefinition" />s associated with the namespace.
		/// </summary>
		public ITypeDefinitionCollection Types { get; private set; }
	}
}
