/*
 * Holds a queued file's path and a read stream opened in the constructor, so a missing or
 * unreadable file throws at construction. Disposing the object closes the stream.
 */
using System.IO;
using CodeSmith.Core.Component;

namespace CodeSmith.Insight.Client.Queue {
    public class FileQueueStream : DisposableBase, IQueueStream {
        private readonly string _fileName;
        private readonly FileStream _readStream;

        public FileQueueStream(string fileName) {
            _fileName = fileName;
            _readStream = File.OpenRead(fileName);
        }

        public Stream ReadStream {
            get { return _readStream; }
        }

        public string FileName {
            get { return _fileName; }
        }

        protected override void DisposeManagedResources() {
            if (_readStream != null)
                _readStream.Dispose();
        }
    }
}
