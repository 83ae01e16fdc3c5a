// Configuration.cs imports this namespace of the engine; none of its types are in the present files.
namespace CodeSmith.Engine.Design
{
}
