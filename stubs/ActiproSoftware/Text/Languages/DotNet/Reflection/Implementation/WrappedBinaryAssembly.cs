// Stand-in for the syntax-editor framework's WrappedBinaryAssembly (the framework can't be had
// here): hands every call of IBinaryAssembly on to the assembly it wraps.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection.Implementation {
	using System;

	/// <summary>
	/// The assembly a repository hands out, in front of the assembly that was read.
	/// </summary>
	public class WrappedBinaryAssembly : IBinaryAssembly {

		private readonly IBinaryAssembly assembly;

		/// <summary>
		/// Initializes a new instance of the <see cref="WrappedBinaryAssembly"/> class.
		/// </summary>
		/// <param name="assembly">The assembly that was read.</param>
		public WrappedBinaryAssembly(IBinaryAssembly assembly) {
			if (assembly == null)
				throw new ArgumentNullException("assembly");
			this.assembly = assembly;
		}

		public IBinaryAssemblyReferenceCollection AssemblyReferences { get { return this.assembly.AssemblyReferences; } }
		public INamespaceDefinition GlobalNamespace { get { return this.assembly.GlobalNamespace; } }
		public bool HasLoadErrors { get { return this.assembly.HasLoadErrors; } }
		public string Location { get { return this.assembly.Location; } }
		public string Name { get { return this.assembly.Name; } }
		public INamespaceDefinitionCollection Namespaces { get { return this.assembly.Namespaces; } }
		public IAssemblyName GetAssemblyName() { return this.assembly.GetAssemblyName(); }
		public string ToTreeString() { return this.assembly.ToTreeString(); }
		public override string ToString() { return this.assembly.ToString(); }
	}
}
