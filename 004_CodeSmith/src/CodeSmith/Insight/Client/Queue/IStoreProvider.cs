/*
 * Internal contract for saving, deleting and listing manifests, and for loading a message of a
 * requested type from a file.
 */
using System;
using System.Collections.Generic;

using CodeSmith.Insight.Model;

namespace CodeSmith.Insight.Client.Queue
{
	internal interface IStoreProvider : IDisposable
	{
		void Save(Manifest manifest);
		void Delete(Manifest manifest);
		T GetMessage<T>(string file) where T : class, IMessage;
		IList<Manifest> GetManifests();
	}
}
