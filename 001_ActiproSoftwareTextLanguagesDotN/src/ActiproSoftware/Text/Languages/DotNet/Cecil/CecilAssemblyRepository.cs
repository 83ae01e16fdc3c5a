namespace ActiproSoftware.Text.Languages.DotNet.Cecil {
	using Reflection;
	using Reflection.Implementation;
	using Cecil.Implementation;
	using System.Reflection;
	
	/// <summary>
	/// Represents a file-based assembly repository that utilizes the Mono.Cecil engine.
	/// </summary>
	public class CecilAssemblyRepository: FileBasedAssemblyRepository {
	
		/// <summary>
		/// Initializes a new instance of the <see cref="CecilAssemblyRepository"/> class.
		/// </summary>
		/// <param name="cachePath">The path at which cache files are to be stored.</param>
		public CecilAssemblyRepository(string cachePath): base(cachePath) {}
	
		/// <summary>
		/// Creates an instance of the assembly.
		/// </summary>
		/// <param name="assembly">The underlying <see cref="Assembly"/>.</param>
		/// <param name="assemblyName">An <see cref="IAssemblyName"/> that provides information about the assembly.</param>
		/// <param name="metadata">The assembly metadata.</param>
		/// <returns>
		/// A new instance of the created <see cref="IBinaryAssembly">assembly</see>.
		/// </returns>
		protected override IBinaryAssembly Create(Assembly assembly, IAssemblyName assemblyName, IBinaryAssemblyMetadata metadata) {
			// The returned assembly is always a WrappedBinaryAssembly around a BinaryAssembly, so
			// callers never receive the BinaryAssembly itself.
			IBinaryAssembly result = new BinaryAssembly(assembly, assemblyName, metadata);
			// The inner instance is fully built before wrapping, including reading the module from
			// the metadata location.
			result = new WrappedBinaryAssembly(result);
			return result;
		}
	}
}
