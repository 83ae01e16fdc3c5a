/*
 * Loads the compiled test assembly once through CecilAssemblyRepository and checks that the
 * metadata model it returns matches the types declared in the CecilTests.Fixtures namespace. The
 * one-time setup fills two fields, the assembly and its Fixtures namespace, and every test only
 * reads them, so the tests can run in any order. Small helpers look up types and members by
 * exact-case name. Name turns any type reference into its qualified-name string, so whole lists of
 * types can be compared at once.
 */
namespace CecilTests {
	using System;
	using System.IO;
	using System.Linq;
	using ActiproSoftware.Text.Languages.DotNet.Cecil;
	using ActiproSoftware.Text.Languages.DotNet.Reflection;
	using CecilTests.Fixtures;
	using NUnit.Framework;

	/// <summary>
	/// Reads this test assembly's own file and checks what it reports against the types declared
	/// in Fixtures.cs.
	/// </summary>
	[TestFixture]
	public class CecilAssemblyRepositoryTests {

		private IBinaryAssembly assembly;
		/// <summary>
		/// Every Type and Member lookup starts from this namespace, so if setup leaves it null,
		/// every helper throws.
		/// </summary>
		private INamespaceDefinition fixtures;

		[OneTimeSetUp]
		public void ReadThisAssembly() {
			// The repository is built with the temp folder path. The file it reads is this test
			// assembly itself, found through a type it declares, so the fixture types compiled
			// next to the tests are what gets loaded.
			this.assembly = new CecilAssemblyRepository(Path.GetTempPath()).LoadFrom(typeof(Square).Assembly.Location);
			// Passing true asks for an exact-case match; the first test shows that false ignores
			// case.
			this.fixtures = this.assembly.Namespaces["CecilTests.Fixtures", true];
		}

		/// <summary>
		/// The lookup is case-sensitive and uses the metadata name, so a generic type needs its
		/// backtick arity, for example Registry`2.
		/// </summary>
		private ITypeDefinition Type(string name) {
			return this.fixtures.Types[name, true];
		}

		private ITypeMemberDefinition Member(string typeName, string name) {
			// Single throws unless exactly one member has the name, so this helper suits only
			// names that are not overloaded; each name used below occurs once on its type.
			return this.Type(typeName).Members[name, true].Single();
		}

		/// <summary>
		/// QualifiedName writes generic arguments in angle brackets with full names, for example
		/// System.IComparable&lt;CecilTests.Fixtures.Square&gt;, and the base-type assertions
		/// depend on that form.
		/// </summary>
		private static string Name(ITypeReference type) {
			return type.QualifiedName.ToString();
		}

		[Test]
		public void ReadsTheNameReferencesAndNamespaceTreeOfAnAssemblyFile() {
			Assert.That(this.assembly.Name, Is.EqualTo("ActiproSoftware.Text.Languages.DotNet.Cecil.Tests"));
			Assert.That(this.assembly.HasLoadErrors, Is.False);
			// The key differs in casing from the stored reference name, so lookup by this key
			// ignores case, while AssemblyName.Name keeps the casing the file records.
			Assert.That(this.assembly.AssemblyReferences["NUNIT.FRAMEWORK, Version=3.14.0.0"].AssemblyName.Name, Is.EqualTo("nunit.framework"));
			// Does.Contain checks membership only, so further references may exist in any order.
			Assert.That(this.assembly.AssemblyReferences.Select(r => r.AssemblyName.Name), Does.Contain("mscorlib").And.Contain("ActiproSoftware.Text.Languages.DotNet.Cecil"));

			Assert.That(this.fixtures.Name, Is.EqualTo("Fixtures"));
			// A case-sensitive lookup with the wrong casing gives null rather than throwing; a
			// case-insensitive one returns the very same namespace object.
			Assert.That(this.assembly.Namespaces["cecilTests.fixtures", true], Is.Null);
			Assert.That(this.assembly.Namespaces["cecilTests.fixtures", false], Is.SameAs(this.fixtures));
			// The flat Namespaces index and the tree under GlobalNamespace share namespace
			// instances, so walking CecilTests and then Fixtures reaches the same object.
			Assert.That(this.assembly.GlobalNamespace.Children["CecilTests", true].Children["Fixtures", true], Is.SameAs(this.fixtures));

			// Types the compiler made (<Module>, the attribute classes it embeds) are left out
			var tree = this.assembly.ToTreeString();
			var nl = Environment.NewLine;
			StringAssert.StartsWith("BinaryAssembly: ActiproSoftware.Text.Languages.DotNet.Cecil.Tests, Version=0.0.0.0" + nl, tree);
			// Each referenced assembly is listed two tabs deep, by name and version.
			StringAssert.Contains(nl + "\t\tnunit.framework, Version=3.14.0.0" + nl, tree);
			// The empty last element of the Join adds the final newline. Fixtures counts 9, the
			// nine top-level types in Fixtures.cs; the nested Entry and Slot`1 are not counted.
			// CecilTests holds only the test class.
			StringAssert.EndsWith(nl + String.Join(nl, "\tNamespaces (3):", "\t\t(global) (0 types)", "\t\t\tCecilTests (1 types)", "\t\t\t\tFixtures (9 types)", ""), tree);
		}

		[Test]
		public void ReadsTypesWithKindAccessBaseTypesNestedAndGenericTypes() {
			// The five kinds are checked in order: interface, struct, enum, delegate and class.
			Assert.That(new[] { "IShape", "Point", "Color", "Changed", "Square" }.Select(n => this.Type(n).Kind), Is.EqualTo(new[] {
				TypeDefinitionKind.Interface, TypeDefinitionKind.Structure, TypeDefinitionKind.Enum, TypeDefinitionKind.Delegate, TypeDefinitionKind.Class }));
			// The lower-case square is found only because false asks for a case-insensitive match.
			var square = this.fixtures.Types["square", false];
			Assert.That(square.Access, Is.EqualTo(TypeAccess.Public));
			// The base class comes first, then the interfaces. IShape, which Shape already
			// implements, does not repeat here.
			Assert.That(square.BaseTypes.Select(Name), Is.EqualTo(new[] { "CecilTests.Fixtures.Shape", "System.IComparable<CecilTests.Fixtures.Square>" }));
			// The interface is found by its simple name, without arity or arguments, and
			// TypeArguments holds the closed argument.
			Assert.That(square.BaseTypes["IComparable", true].TypeArguments.Select(Name), Is.EqualTo(new[] { "CecilTests.Fixtures.Square" }));

			var registry = this.Type("Registry`2");
			// internal in C# reads as TypeAccess.Friend.
			Assert.That(registry.Access, Is.EqualTo(TypeAccess.Friend));
			// A generic base keeps the open type parameters TKey and TValue by name inside its
			// nested argument.
			Assert.That(registry.BaseTypes.Select(Name), Is.EqualTo(new[] { "System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<TKey, TValue>>" }));
			// TypeParameterPosition counts from zero in declaration order.
			Assert.That(registry.TypeParameters.Select(p => p.Name + p.TypeParameterPosition), Is.EqualTo(new[] { "TKey0", "TValue1" }));
			// A struct constraint reads as a ValueType base, no constraint as an Object base
			Assert.That(registry.TypeParameters["TKey", true].BaseTypes.Select(Name), Is.EqualTo(new[] { "System.ValueType" }));
			Assert.That(registry.TypeParameters["tvalue", false].BaseTypes.Select(Name), Is.EqualTo(new[] { "System.Object" }));

			// In metadata a nested type repeats the type parameters of its outer type; only its own count
			var entry = registry.NestedTypes["Entry", true];
			// DeclaringType is the Registry definition itself, compared by reference.
			Assert.That(entry.IsNested && (entry.DeclaringType == registry));
			// FullName uses the metadata form: the outer type with its arity, a plus sign, then
			// the nested name.
			Assert.That(entry.FullName, Is.EqualTo("CecilTests.Fixtures.Registry`2+Entry"));
			Assert.That(entry.TypeParameters, Is.Empty);
			var slot = registry.NestedTypes["Slot`1", true];
			Assert.That(slot.Access, Is.EqualTo(TypeAccess.Protected));
			// T gets position 0, not 2, so the outer type's parameters are dropped before the
			// positions are numbered.
			Assert.That(slot.TypeParameters.Select(p => p.Name + p.TypeParameterPosition), Is.EqualTo(new[] { "T0" }));
		}

		[Test]
		public void ReadsMembersWithKindParametersAndReturnTypes() {
			var counter = this.Type("Counter");
			// Accessor methods and the fields behind an event or property are not members of their own
			Assert.That(counter.Members.Select(m => m.Kind + " " + m.Name), Is.EquivalentTo(new[] {
				"Field Limit", "Event Changed", "Property Count", "Property Item", "Constructor .ctor", "Operator op_Addition", "Method TryGet", "Method Pick" }));
			// A const field is reported as static.
			Assert.That(this.Member("Counter", "Limit").IsStatic);
			// An event's ReturnType is its delegate type.
			Assert.That(Name(this.Member("Counter", "Changed").ReturnType), Is.EqualTo("System.EventHandler"));
			// A property has the access of its more accessible accessor
			Assert.That(this.Member("Counter", "Count").Access, Is.EqualTo(TypeMemberAccess.Public));
			// The constructor the compiler adds to the abstract Shape is protected, which reads as
			// Family.
			Assert.That(this.Member("Shape", ".ctor").Access, Is.EqualTo(TypeMemberAccess.Family));
			// The indexer appears as a property named Item, and its index appears as a parameter.
			Assert.That(this.Member("Counter", "Item").Parameters.Select(p => Name(p.Type) + " " + p.Name), Is.EqualTo(new[] { "System.String name" }));

			var constructor = this.Member("Counter", ".ctor");
			// A constructor's ReturnType is the declaring type itself, the same object.
			Assert.That(constructor.ReturnType, Is.SameAs(counter));
			// Passing false makes the parameter lookup ignore case, and each parameter links back
			// to its member.
			Assert.That(constructor.Parameters["START", false].DeclaringMember, Is.SameAs(constructor));

			var tryGet = this.Member("Counter", "TryGet");
			Assert.That(Name(tryGet.ReturnType), Is.EqualTo("System.Boolean"));
			var value = tryGet.Parameters["value", true];
			var text = tryGet.Parameters["text", true];
			// ref sets only IsByReference; out sets both IsByReference and IsOutput.
			Assert.That(new[] { value.IsByReference, value.IsOutput, text.IsByReference, text.IsOutput }, Is.EqualTo(new[] { true, false, true, true }));
			// The parameter types are reported without a by-reference marker.
			Assert.That(new[] { value.Type, text.Type }.Select(Name), Is.EqualTo(new[] { "System.Int32", "System.String" }));

			// A generic method's type parameter is referenced as itself
			var pick = this.Member("Counter", "Pick");
			// Single also proves that Pick declares exactly one type parameter.
			var typeParameter = pick.TypeParameters.Single();
			Assert.That(typeParameter.DeclaringMember, Is.SameAs(pick));
			Assert.That(pick.ReturnType, Is.SameAs(typeParameter));
			// Both parameters and the return type resolve to that same instance.
			Assert.That(pick.Parameters.Select(p => p.Type), Is.All.SameAs(typeParameter));
		}

		[Test]
		public void FlagsExtensionMethodsTheirTypeAndTheExtendedParameter() {
			var twice = this.Member("ShapeExtensions", "Twice");
			// IsExtension is set on the method, and on its static class because that class
			// declares one; Counter declares none.
			Assert.That(twice.IsExtension && twice.IsStatic && this.Type("ShapeExtensions").IsExtension);
			Assert.That(this.Type("Counter").IsExtension, Is.False);
			// Only the first parameter is the extended one; the default value makes times
			// optional, and params marks the array parameter.
			Assert.That(twice.Parameters.Select(p => p.Name + (p.IsExtension ? " this" : "") + (p.IsOptional ? " optional" : "") + (p.IsParameterArray ? " params" : "")),
				Is.EqualTo(new[] { "shape this", "times optional", "extra params" }));
			// The namespace gathers its extension methods into one list, and Twice is its only
			// entry.
			Assert.That(this.fixtures.ExtensionMethods, Is.EqualTo(new[] { twice }));
		}
	}
}
