// Stand-in for the editor framework's ITextSnapshot (namespace ActiproSoftware.Text): the type of a
// document's text at one moment, which a template's parse result can keep. TextSnapshot is the one
// implementation here.
namespace ActiproSoftware.Text
{
	public interface ITextSnapshot
	{
		string Text { get; }
	}
}
