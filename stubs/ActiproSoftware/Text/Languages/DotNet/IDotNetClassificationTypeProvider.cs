// Stand-in for the editor framework's .NET classification type provider (namespace
// ActiproSoftware.Text.Languages.DotNet). Nothing in the build reads a classification through it.
namespace ActiproSoftware.Text.Languages.DotNet
{
	public interface IDotNetClassificationTypeProvider
	{
	}
}
