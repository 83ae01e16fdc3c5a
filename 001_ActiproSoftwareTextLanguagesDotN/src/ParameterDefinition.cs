using System;
using ActiproSoftware.Text.Languages.DotNet.Reflection;
using ActiproSoftware.Text.Utility;

namespace ActiproSoftware.Text.Languages.DotNet.Cecil.Implementation {
	/// <summary>
	/// An implementation of <see cref="IParameterDefinition"/>.
	/// </summary>
	internal class ParameterDefinition : IParameterDefinition {

		/// <summary>
		/// Fields are internal so the loader can fill them in directly; nothing here checks them,
		/// so any of them may be null unless set.
		/// </summary>
		internal ITypeMemberDefinition declaringMember;
		/// <summary>
		/// Holds the five boolean traits packed as bits of Flags; each Is property tests one bit.
		/// </summary>
		internal Flags flags;
		internal string name;
		internal ITypeReference type;

		/// <summary>
		/// Returns a clone of an <see cref="IParameterDefinition"/> instance.
		/// </summary>
		internal static ParameterDefinition Clone(IParameterDefinition templateParameterDef, ITypeReference typeRef) {
			// Both arguments are required; the template supplies every value except the type,
			// which the caller gives.
			if (templateParameterDef == null) throw new ArgumentNullException("templateParameterDef");
			if (typeRef == null) throw new ArgumentNullException("typeRef");
			// The copy keeps the template's declaring member and name and takes only its type from
			// typeRef, e.g. to stand a substituted type in for a generic one.
			return new ParameterDefinition() {
				declaringMember = templateParameterDef.DeclaringMember,
				flags = (templateParameterDef.IsByReference ? Flags.IsByReference : Flags.None) |
					(templateParameterDef.IsExtension ? Flags.IsExtension : Flags.None) |
					(templateParameterDef.IsOptional ? Flags.IsOptional : Flags.None) |
					(templateParameterDef.IsOutput ? Flags.IsOutput : Flags.None) |
					(templateParameterDef.IsParameterArray ? Flags.IsParameterArray : Flags.None),
				name = templateParameterDef.Name,
				type = typeRef,
			};
		}
	
		/// <summary>
		/// Returns the <see cref="ITypeMemberDefinition"/> that this member is declared on.
		/// </summary>
		public ITypeMemberDefinition DeclaringMember {
			get {
				return this.declaringMember;
			}
		}

		/// <summary>
		/// If true, this parameter is passed by reference.
		/// </summary>
		public bool IsByReference {
			get {
				// A flag is set only when its bit is present; for example flags 3 (IsByReference |
				// IsOutput) makes both IsByReference and IsOutput true.
				return (this.flags & ParameterDefinition.Flags.IsByReference) == ParameterDefinition.Flags.IsByReference;
			}
		}

		/// <summary>
		/// If true, this parameter is an extension method parameter.
		/// </summary>
		public bool IsExtension {
			get {
				return (this.flags & ParameterDefinition.Flags.IsExtension) == ParameterDefinition.Flags.IsExtension;
			}
		}

		/// <summary>
		/// If true, this is an optional parameter.
		/// </summary>
		public bool IsOptional {
			get {
				return (this.flags & ParameterDefinition.Flags.IsOptional) == ParameterDefinition.Flags.IsOptional;
			}
		}

		/// <summary>
		/// If true, this parameter is an output parameter.
		/// </summary>
		public bool IsOutput {
			get {
				return (this.flags & ParameterDefinition.Flags.IsOutput) == ParameterDefinition.Flags.IsOutput;
			}
		}

		/// <summary>
		/// If true, the parameters to this member are passed in an array of arguments (e.g. "params keyword" in C#).
		/// </summary>
		public bool IsParameterArray {
			get {
				return (this.flags & ParameterDefinition.Flags.IsParameterArray) == ParameterDefinition.Flags.IsParameterArray;
			}
		}

		/// <summary>
		/// Returns the name of this reflection definition.
		/// </summary>
		public string Name {
			get {
				return this.name;
			}
		}

		/// <summary>
		/// Returns a <see cref="String"/> that represents the current <see cref="ParameterDefinition"/>.
		/// </summary>
		/// <returns>
		/// A string that represents the current <see cref="ParameterDefinition"/>.
		/// </returns>
		public override string ToString() {
			// A null name prints as an empty value, "ParameterDefinition[Name=]".
			return "ParameterDefinition[Name=" + this.name + "]";
		}

		/// <summary>
		/// Returns the <see cref="ITypeReference"/> for the parameter type.
		/// </summary>
		public ITypeReference Type {
			get {
				return this.type;
			}
		}

		/// <summary>
		/// Represents the available behavioral flags.
		/// </summary>
		[Flags]
		internal enum Flags {

			/// <summary>Represents no flags.</summary>
			None = 0,

			/// <summary>Represents the <see cref="ParameterDefinition.IsByReference"/> flag.</summary>
			IsByReference = 1,

			/// <summary>Represents the <see cref="ParameterDefinition.IsOutput"/> flag.</summary>
			IsOutput = 2,

			/// <summary>Represents the <see cref="ParameterDefinition.IsParameterArray"/> flag.</summary>
			IsParameterArray = 4,

			/// <summary>Represents the <see cref="ParameterDefinition.IsOptional"/> flag.</summary>
			IsOptional = 8,

			/// <summary>Represents the <see cref="ParameterDefinition.IsExtension"/> flag.</summary>
			IsExtension = 16,

		}	// Flags

	}	// ParameterDefinition

}
