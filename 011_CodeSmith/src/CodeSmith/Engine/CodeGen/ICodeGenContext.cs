using System.CodeDom;

namespace CodeSmith.Engine.CodeGen {
	/// <summary>
	/// CodeDOM targets for code generated from one template.
	/// </summary>
	interface ICodeGenContext {
		CodeNamespace Namespace { get; }
		CodeTypeDeclaration TypeDeclaration { get; }
		CodeMemberMethod SetPropertyDefaultsMethod { get; }
		CodeMemberMethod SetUnknownDirectiveAttributesMethod { get; }
		CodeMemberMethod CreateChildControlsMethod { get; }
		CodeMemberMethod RenderMethod { get; }
		bool LinePragmas { get; }
	}
}
