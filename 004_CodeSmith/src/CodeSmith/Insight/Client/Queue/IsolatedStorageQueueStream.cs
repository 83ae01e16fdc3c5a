/*
 * Wraps a read-only stream over one queue file in isolated storage, using the machine store when
 * Hosting.IsHosted and the per-user store otherwise; it owns both the store and the stream and
 * releases them on dispose.
 */
using System.IO;
using System.IO.IsolatedStorage;
using System.Web.Hosting;
using CodeSmith.Core.Component;

namespace CodeSmith.Insight.Client.Queue
{
	internal class IsolatedStorageQueueStream : DisposableBase, IQueueStream
	{
		private readonly IsolatedStorageFileStream _readStream;
		private readonly string _fileName;
		private readonly IsolatedStorageFile _queueStorage;

		public IsolatedStorageQueueStream(string fileName)
		{
			_fileName = fileName;
			if (Hosting.IsHosted)
				_queueStorage = IsolatedStorageFile.GetMachineStoreForAssembly();
			else
				_queueStorage = IsolatedStorageFile.GetUserStoreForAssembly();

			// FileMode.Open means the file must already exist; the constructor throws rather than
			// creating it.
			_readStream = new IsolatedStorageFileStream(fileName, FileMode.Open, FileAccess.Read, _queueStorage);
		}

		public Stream ReadStream
		{
			get { return _readStream; }
		}

		public string FileName
		{
			get { return _fileName; }
		}

		protected override void DisposeManagedResources()
		{
			if (_readStream != null)
				_readStream.Dispose();

			if (_queueStorage != null)
				_queueStorage.Dispose();
		}
	}
}
