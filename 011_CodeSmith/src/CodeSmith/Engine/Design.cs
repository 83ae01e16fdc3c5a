// Namespaces that files of the engine import and that hold none of the types in the present files:
// Configuration.cs imports CodeSmith.Engine.Design, CachedCompiler.cs and XsdHelper.cs
// CodeSmith.CustomProperties, TemplateHostProcess.cs CodeSmith.Engine.Compilation.
namespace CodeSmith.Engine.Design
{
}

namespace CodeSmith.CustomProperties
{
}

namespace CodeSmith.Engine.Compilation
{
}
