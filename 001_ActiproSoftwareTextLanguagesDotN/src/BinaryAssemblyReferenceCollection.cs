namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation {
	
	using ActiproSoftware.Text.Languages.DotNet.Reflection;
	using ActiproSoftware.Text.Utility;
	using System;

	/// <summary>
	/// Represents a collection of <see cref="IBinaryAssemblyReference"/> objects.
	/// </summary>
	[CLSCompliant(false)]
	internal class BinaryAssemblyReferenceCollection : SimpleSynchronizedCollection<IBinaryAssemblyReference>, IBinaryAssemblyReferenceCollection
	{

		#region Indexers
		#region this[string]

		/// <summary>
		/// Gets the binary assembly reference with the specified full name.
		/// </summary>
		/// <value>
		/// An <see cref="IBinaryAssemblyReference"/>, or <c>null</c> if one was not
		/// found.
		/// </value>
		public IBinaryAssemblyReference this[string fullName]
		{
			get
			{
				foreach (IBinaryAssemblyReference reference in this)
				{
					// Full names match without regard to case; null entries, or entries whose
					// AssemblyName is null, are skipped rather than throwing. When several entries
					// match, the first one wins.
					if ((reference != null) && (reference.AssemblyName != null) && (String.Compare(reference.AssemblyName.FullName, fullName, StringComparison.OrdinalIgnoreCase) == 0))
						return reference;
				}

				// Not found
				return null;
			}
		}

		#endregion
		#endregion

		#region IsReadOnly

		/// <summary>
		/// Writable from within the assembly so a builder can fill the collection and then lock it;
		/// outside callers see only IsReadOnly.
		/// </summary>
		internal bool IsReadOnlyCore { get; set; }

		/// <summary>
		/// Gets a value indicating whether the collection is read only.
		/// </summary>
		/// <value><c>true</c> if the collection is read only; otherwise, <c>false</c>.</value>
		public override bool IsReadOnly
		{
			get { return this.IsReadOnlyCore; }
		}

		#endregion

	}

}
