// Stand-in for the editor framework's IExampleTextProvider and ISyntaxLanguage (namespace
// ActiproSoftware.Text): a language's sample text, and a language's services by type.
namespace ActiproSoftware.Text
{
	public interface IExampleTextProvider
	{
		string ExampleText { get; }
	}

	public interface ISyntaxLanguage
	{
		T GetService<T>();
	}
}
