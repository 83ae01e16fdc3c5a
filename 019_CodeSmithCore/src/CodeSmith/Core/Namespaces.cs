// Namespaces of this library that the callers import but from which they use no type. A using
// directive needs its namespace to exist, so each holds this one empty class and nothing more.

namespace CodeSmith.Core.BatchParser
{
	internal static class NamespaceDoc { }
}

namespace CodeSmith.Core.Common
{
	internal static class NamespaceDoc { }
}

namespace CodeSmith.Core.Data
{
	internal static class NamespaceDoc { }
}

namespace CodeSmith.Core.Scripting
{
	internal static class NamespaceDoc { }
}

namespace CodeSmith.Core.Util
{
	internal static class NamespaceDoc { }
}
