/*
 * Fronts the message queue store and chooses, once at construction, between isolated storage and
 * plain files for every operation. Each call creates a fresh store provider through GetStore and
 * disposes it before returning, so no store object is shared between calls. Save and Delete raise
 * QueueChanged; reads do not. OpenRead uses the same flag to pick the matching stream type.
 */
using System;
using System.Collections.Generic;
using CodeSmith.Core.Component;
using CodeSmith.Insight.Model;

namespace CodeSmith.Insight.Client.Queue {
    public class QueueManager : DisposableBase {
        private readonly bool _useIsolatedStorage;

        public event EventHandler QueueChanged;

        protected void OnQueueChanged(EventArgs e) {
            // With no subscribers the event field is null, and raising it does nothing.
            if (QueueChanged != null)
                QueueChanged(this, e);
        }

        protected void OnQueueChanged() {
            OnQueueChanged(new EventArgs());
        }

        public QueueManager(bool useIsolatedStorage) {
            _useIsolatedStorage = useIsolatedStorage;
        }

        public bool UseIsolatedStorage {
            get { return _useIsolatedStorage; }
        }

        public void Save(Manifest manifest) {
            using (IStoreProvider store = GetStore()) {
                store.Save(manifest);
            }

            // Raised only after the store has been used and disposed; if Save throws, listeners
            // are not notified.
            OnQueueChanged();
        }

        public void Delete(Manifest manifest) {
            using (IStoreProvider store = GetStore()) {
                store.Delete(manifest);
            }

            OnQueueChanged();
        }

        /// <summary>
        /// No store is created here; the returned object keeps the file open until it is disposed,
        /// so the caller must dispose it.
        /// </summary>
        public IQueueStream OpenRead(string file) {
            if (UseIsolatedStorage) {
                return new IsolatedStorageQueueStream(file);
            }

            return new FileQueueStream(file);
        }

        public T GetMessage<T>(string file) where T : class, IMessage {
            using (IStoreProvider store = GetStore()) {
                return store.GetMessage<T>(file);
            }
        }

        public IList<Manifest> GetManifests() {
            using (IStoreProvider store = GetStore()) {
                return store.GetManifests();
            }
        }

        private IStoreProvider GetStore() {
            if (UseIsolatedStorage) {
                return new IsolatedStorageStore();
            }

            return new FileStore();
        }
    }
}
