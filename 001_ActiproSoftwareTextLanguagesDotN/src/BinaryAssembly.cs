namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation {
	using System;
	using System.Linq;
	using System.Text;
	using System.IO;
	using System.Reflection;
	using Languages.DotNet.Reflection;
	using Mono.Cecil;

	/// <summary>
	/// Represents a binary assembly.
	/// </summary>
	internal class BinaryAssembly : IBinaryAssembly {

		private IAssemblyName assemblyName;
		private bool hasLoadErrors;

		/// <summary>
		/// Initializes a new instance of the <see cref="BinaryAssembly"/> class.
		/// </summary>
		/// <param name="assembly">The underlying <see cref="Assembly"/>.</param>
		/// <param name="assemblyName">An <see cref="IAssemblyName"/> that provides information about the assembly.</param>
		/// <param name="metadata">The assembly metadata.</param>
		public BinaryAssembly(Assembly assembly, IAssemblyName assemblyName, IBinaryAssemblyMetadata metadata) {
			if (metadata == null)
				throw new ArgumentNullException("metadata");

			// Referenced assemblies are first looked for in the folder of the file being read, so
			// sibling libraries can resolve without being installed elsewhere.
			var cecilAssemblyResolver = new DefaultAssemblyResolver();
			cecilAssemblyResolver.AddSearchDirectory(System.IO.Path.GetDirectoryName(metadata.Location));

			// The module is read from disk rather than taken from the Assembly argument, which
			// this constructor never uses.
			var module = ModuleDefinition.ReadModule(metadata.Location, new ReaderParameters() { AssemblyResolver = cecilAssemblyResolver });

			// Initialize with data from the metadata
			if (assemblyName == null)
				assemblyName = module.GetAssemblyName();
			// When no name is supplied, the name comes from the module, so Name, ToString and
			// ToTreeString always have a value here.
			this.assemblyName = assemblyName;

			if (metadata != null) {
				this.LastModifiedDateTime = metadata.LastModifiedDateTime;
				this.Location = metadata.Location;
				this.Size = metadata.Size;
			}

			var loader = new BinaryAssemblyLoader();
			var resolver = new BinaryAssemblyReferenceResolver(this);

			// Loading starts out marked as failed, so an exception thrown from LoadAllTypes leaves
			// the flag set even though the object is never returned.
			this.hasLoadErrors = true;
			try {
				// Attach the resolver so references can be resolved
				resolver.Attach();

				// LoadAllTypes returns true on success, so the flag is its negation.
				this.hasLoadErrors = !loader.LoadAllTypes(module);
			}
			finally {
				// Ensure the resolver is detached
				resolver.Detach();

				// Release the module and any assemblies cached by the Cecil resolver
				module.Dispose();
				cecilAssemblyResolver.Dispose();
			}

			// This runs only after the resolver has been detached, and copies references and
			// namespaces from the loader.
			this.Initialize(loader);
		}

		/// <summary>
		/// Initializes a new instance of the <see cref="BinaryAssembly"/> class.
		/// </summary>
		/// <param name="metadata">The assembly metadata.</param>
		/// <param name="assemblyName">An <see cref="IAssemblyName"/> that provides information about the assembly.</param>
		internal BinaryAssembly(IBinaryAssemblyMetadata metadata, IAssemblyName assemblyName) {
			// Unlike the public constructor, this one requires a name because there is no module
			// to read one from.
			if (assemblyName == null)
				throw new ArgumentNullException("assemblyName");
			if (metadata == null)
				throw new ArgumentNullException("metadata");

			this.assemblyName = assemblyName;

			// Initialize with data from the metadata
			this.LastModifiedDateTime = metadata.LastModifiedDateTime;
			// References and namespaces stay null until Initialize is called, and ToTreeString
			// relies on AssemblyReferences being set.
			this.Location = metadata.Location;
			this.Size = metadata.Size;
		}

		/// <summary>
		/// Initializes the assembly from the specified value.
		/// </summary>
		/// <param name="loader">A <see cref="BinaryAssemblyLoader"/> that contains the loaded definitions.</param>
		internal void Initialize(BinaryAssemblyLoader loader) {
			// Initialize may be called more than once, and each call replaces the references and
			// namespaces.
			if (loader == null)
				throw new ArgumentNullException("loader");

			// Initialize from the loader
			this.AssemblyReferences = loader.AssemblyReferences;
			this.GlobalNamespace = loader.GlobalNamespace;
			this.Namespaces = loader.Namespaces;
		}

		/// <summary>
		/// Gets a collection of <see cref="IBinaryAssemblyReference"/> objects that define the references for the assembly.
		/// </summary>
		/// <value>
		/// A collection of <see cref="IBinaryAssemblyReference"/> objects that define the references for the assembly.
		/// </value>
		public IBinaryAssemblyReferenceCollection AssemblyReferences { get; private set; }

		/// <summary>
		/// Gets the assembly's documentation.
		/// </summary>
		/// <value>The assembly's documentation.</value>
		public IAssemblyDocumentation Documentation { get; set; }

		/// <summary>
		/// Gets the assembly name.
		/// </summary>
		/// <returns>An <see cref="IAssemblyName"/> that defines information about the assembly.</returns>
		public IAssemblyName GetAssemblyName() {
			return this.assemblyName;
		}

		/// <summary>
		/// Gets the global namespace defined by the assembly.
		/// </summary>
		/// <value>The global <see cref="INamespaceDefinition"/> defined by the assembly.</value>
		public INamespaceDefinition GlobalNamespace { get; private set; }

		/// <summary>
		/// Gets a value indicating whether the assembly had load errors.
		/// </summary>
		/// <value>
		/// A value indicating whether the assembly had load errors.
		/// </value>
		public bool HasLoadErrors { 
			get { return this.hasLoadErrors; }
		}
	
		/// <summary>
		/// Gets the last date and time the assembly was modified.
		/// </summary>
		/// <value>
		/// The last date and time the assembly was modified;<c>null</c> if the notion of modification is not germane to the assembly implementation.
		/// </value>
		public DateTime? LastModifiedDateTime { get; private set; }

		/// <summary>
		/// Gets the location of the file containing the assembly.
		/// </summary>
		/// <value>The location of the file containing the assembly.</value>
		public string Location { get; private set; }

		/// <summary>
		/// Gets the name of the assembly.
		/// </summary>
		/// <value>
		/// The name of the assembly.
		/// </value>
		public string Name {
			get { return this.assemblyName.Name; }
		}

		/// <summary>
		/// Gets a collection of <see cref="INamespaceDefinition"/> objects defined by the assembly.
		/// </summary>
		/// <value>
		/// A collection of <see cref="INamespaceDefinition"/> objects defined by the assembly.
		/// </value>
		public INamespaceDefinitionCollection Namespaces { get; private set; }

		/// <summary>
		/// Gets the size of the file containing the assembly.
		/// </summary>
		/// <value>
		/// The size of the file containing the assembly;
		/// <c>null</c> if the notion of size is not germane to the assembly implementation.
		/// </value>
		public long? Size { get; private set; }

		/// <summary>
		/// Returns a <see cref="String"/> that represents the receiver.
		/// </summary>
		/// <returns>
		/// A <see cref="String"/> that represents the receiver.
		/// </returns>
		public override string ToString() {
			return "BinaryAssembly[Name=" + this.assemblyName.FullName + "]";
		}

		/// <summary>
		/// Returns a <see cref="String"/> that represents the receiver.
		/// </summary>
		/// <returns>
		/// A <see cref="String"/> that represents the receiver.
		/// </returns>
		public string ToTreeString() {
			var result = new StringBuilder();

			int level = 0;
			// Level is fixed at zero, so the header line is not indented and child lines are
			// indented one or two tabs.
			result.Append(new string('\t', level));
			result.Append("BinaryAssembly: ");
			result.AppendLine(this.assemblyName.FullName);

			if (!String.IsNullOrEmpty(this.Location)) {
				result.Append(new string('\t', level + 1));
				result.Append("Location: ");
				result.AppendLine(this.Location);
			}

			// Output all references
			if (this.AssemblyReferences.Any()) {
				result.Append(new string('\t', level + 1));
				result.Append("References (");
				result.Append(this.AssemblyReferences.Count);
				result.AppendLine("):");

				foreach (IBinaryAssemblyReference assemblyReference in this.AssemblyReferences) {
					// Null references and references without a name are skipped, so the listed
					// lines can be fewer than the count in the header.
					if (assemblyReference != null) {
						if (assemblyReference.AssemblyName != null) {
							result.Append(new string('\t', level + 2));
							result.AppendLine(assemblyReference.AssemblyName.FullName);
						}
					}
				}
			}

			// Output namespaces
			if (this.GlobalNamespace != null) {
				result.Append(new string('\t', level + 1));
				result.Append("Namespaces (");
				// The count is taken from Namespaces, but the tree below is printed from
				// GlobalNamespace.
				result.Append(this.Namespaces.Count);
				result.AppendLine("):");
				// With level 0 this yields an indent of 2, so namespaces nest under the
				// "Namespaces" heading.
				result.Append(this.GlobalNamespace.ToTreeString(Math.Min(1000000, level) + 2));
			}

			return result.ToString();
		}
	}
}
