// Stand-in for namespaces of the syntax-editor framework (which can't be had here) that the Cecil
// reader's files (001) name only in using-alias lines: an internal placeholder type makes each
// namespace exist. Nothing uses these types.
namespace ActiproSoftware.Extensibility {
	internal static class NamespacePlaceholder { }
}

namespace ActiproSoftware.Text.Languages.CSharp {
	internal static class NamespacePlaceholder { }
}

namespace ActiproSoftware.Text.Languages.VisualBasic {
	internal static class NamespacePlaceholder { }
}
