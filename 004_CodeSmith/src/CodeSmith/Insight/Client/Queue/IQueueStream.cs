/*
 * Pairs a readable stream with its file name and is disposable, so callers release it when done.
 */
using System;
using System.IO;

namespace CodeSmith.Insight.Client.Queue
{
	public interface IQueueStream : IDisposable
	{
		Stream ReadStream { get; }
		string FileName { get; }
	}
}
