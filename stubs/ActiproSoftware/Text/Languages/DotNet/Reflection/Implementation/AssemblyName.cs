// Stand-in for the syntax-editor framework's AssemblyName class (the framework can't be had here):
// the members that the Cecil reader (001) calls.
namespace ActiproSoftware.Text.Languages.DotNet.Reflection.Implementation {
	using System;

	/// <summary>
	/// An assembly's simple name and version.
	/// </summary>
	public class AssemblyName : IAssemblyName {

		/// <summary>
		/// Initializes a new instance of the <see cref="AssemblyName"/> class.
		/// </summary>
		/// <param name="name">The simple name.</param>
		/// <param name="version">The version; <c>null</c> if unknown.</param>
		public AssemblyName(string name, Version version) {
			if (name == null)
				throw new ArgumentNullException("name");
			this.Name = name;
			this.Version = version;
		}

		/// <summary>Gets the full display name, e.g. "mscorlib, Version=4.0.0.0".</summary>
		public string FullName {
			get { return (this.Version != null) ? this.Name + ", Version=" + this.Version : this.Name; }
		}

		/// <summary>Gets the simple name.</summary>
		public string Name { get; private set; }

		/// <summary>Gets the version.</summary>
		public Version Version { get; private set; }

		/// <summary>Two names are equal when their full names are, ignoring case.</summary>
		public override bool Equals(object obj) {
			var other = obj as IAssemblyName;
			return (other != null) && String.Equals(this.FullName, other.FullName, StringComparison.OrdinalIgnoreCase);
		}

		/// <summary>Returns a hash code that agrees with <see cref="Equals"/>.</summary>
		public override int GetHashCode() {
			return StringComparer.OrdinalIgnoreCase.GetHashCode(this.FullName);
		}

		/// <summary>Returns the full name.</summary>
		public override string ToString() {
			return this.FullName;
		}
	}
}
