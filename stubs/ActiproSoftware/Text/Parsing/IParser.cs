// Stand-in for the editor framework's parsing contracts (namespace ActiproSoftware.Text.Parsing): a
// parser turns a request (a source key and a text reader) into parse data; a target is told of it.
using System;

namespace ActiproSoftware.Text.Parsing
{
	public interface IParser
	{
		IParseData Parse(IParseRequest request);
	}

	public interface IParseData
	{
	}

	public interface IParseRequest
	{
		string SourceKey { get; }
		ITextBufferReader TextBufferReader { get; }
	}

	public interface IParseTarget
	{
		Guid UniqueId { get; }
		void NotifyParseComplete(IParseRequest request, IParseData result);
	}
}
