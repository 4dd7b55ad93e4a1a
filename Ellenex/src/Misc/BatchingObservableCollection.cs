/*
 * Sets a flag in BatchUpdate that both notification overrides check, and hands back a Batch whose
 * Dispose calls endBatch to clear the flag and announce the changes; callers are expected to wrap
 * their edits in a using block.
 */
using System;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;

namespace Ellenex.Misc
{
    /// <summary>
    /// Observable collection whose change notifications are held back while a batch is open; when
    /// the batch is disposed one Reset notification is raised, so a bound list redraws once.
    /// </summary>
    public class BatchingObservableCollection<T> : ObservableCollection<T>
    {
        private bool _isBatching = false;

        public IDisposable BatchUpdate()
        {
            _isBatching = true;
            return new Batch(this);
        }

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            // Notifications raised while batching are dropped, not queued; the Reset sent by
            // endBatch stands in for all of them.
            if (!_isBatching)
            {
                base.OnCollectionChanged(e);
            }
        }

        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            if (!_isBatching)
            {
                base.OnPropertyChanged(e);
            }
        }

        private void endBatch()
        {
            // The flag must be cleared first, or the overrides below would swallow the closing
            // notifications too.
            _isBatching = false;
            // Count and the indexer are announced so bindings to them refresh as well.
            OnPropertyChanged(new PropertyChangedEventArgs("Count"));
            OnPropertyChanged(new PropertyChangedEventArgs("Item[]"));
            OnCollectionChanged(new NotifyCollectionChangedEventArgs(NotifyCollectionChangedAction.Reset));
        }

        private class Batch : IDisposable
        {
            private BatchingObservableCollection<T> _collection;

            public Batch(BatchingObservableCollection<T> collection)
            {
                _collection = collection;
            }

            public void Dispose()
            {
                _collection.endBatch();
            }
        }
    }
}
