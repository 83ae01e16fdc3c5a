namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation {
	using ActiproSoftware.Text.Languages.DotNet.Reflection;
	using System;

	/// <summary>
	/// Represents a reference to a binary assembly.
	/// </summary>
	internal class BinaryAssemblyReference : IBinaryAssemblyReference
	{

		#region Constructors

		/// <summary>
		/// Initializes a new instance of the <see cref="BinaryAssemblyReference"/> class.
		/// </summary>
		/// <param name="assemblyName">The assembly name.</param>
		public BinaryAssemblyReference(IAssemblyName assemblyName)
			: base()
		{
			// The reference is useless without a name, so null is rejected up front instead of
			// failing later at lookup time.
			if (assemblyName == null)
				throw new ArgumentNullException("assemblyName");

			this.AssemblyName = assemblyName;
		}

		#endregion

		#region AssemblyName

		/// <summary>
		/// Gets the name of the assembly.
		/// </summary>
		/// <value>The name of the assembly.</value>
		public IAssemblyName AssemblyName { get; private set; }

		#endregion

	}

}
