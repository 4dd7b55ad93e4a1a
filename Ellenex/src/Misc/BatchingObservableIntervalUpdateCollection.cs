/*
 * Buffers items added from any thread in a locked queue and, once per second on the dispatcher
 * thread, moves them into the collection inside one BatchUpdate scope, newest first. Clear empties
 * both the queue and the collection under the same lock, and ClearAsync from a background thread
 * marshals that clear to the dispatcher and blocks until it has run.
 */
using System;
using System.Threading;
using System.Windows;
using System.Windows.Threading;

using System.Collections.Generic;

namespace Ellenex.Misc
{
    public class BatchingObservableIntervalUpdateCollection<T> : BatchingObservableCollection<T>
    {
        DispatcherTimer timer;

        Queue<T> inQueue = new Queue<T>();
        Object inQueueLock = new Object();

        AutoResetEvent _clearCompleteWait = new AutoResetEvent(false);

        public BatchingObservableIntervalUpdateCollection()
            :base()
        {
            // This constructor overload starts the timer right away, so ticks begin after
            // construction and queued items wait at most about one second.
            timer = new DispatcherTimer(TimeSpan.FromMilliseconds(1000), DispatcherPriority.Normal, timer_Tick, Application.Current.Dispatcher);
        }

        new public void Clear()
        {
            lock(inQueueLock)
            {
                inQueue.Clear();
                base.Clear();
            }
        }

        private delegate void ClearDelegate();

        public void ClearAsync()
        {
            if (!Application.Current.Dispatcher.CheckAccess())
            {
                Application.Current.Dispatcher.BeginInvoke(new ClearDelegate(ClearHandler));
                // Blocks until ClearHandler sets the auto-reset event, so on return the clear has
                // run on the dispatcher.
                _clearCompleteWait.WaitOne();
            }
            else
            {
                // On the dispatcher thread, waiting for a queued clear would deadlock, so clear
                // directly.
                Clear();
            }
        }

        private void ClearHandler()
        {
            Clear();
            _clearCompleteWait.Set();
        }

        public void AddAsync(T item)
        {
            lock (inQueueLock)
            {
                inQueue.Enqueue(item);
            }
        }

        private void timer_Tick(object sender, EventArgs e)
        {
            Update();
        }

        private void Update() // this has to be called in dispatcher thread
        {
            T objRemovedFromQueue = default(T);

            bool loop = true;

            IDisposable batcher = BatchUpdate();

            while(loop)
            {
                try
                {
                    objRemovedFromQueue = default(T);
                    bool dequeued = false;
                    lock(inQueueLock)
                    {
                        if (inQueue.Count > 0)
                        {
                            objRemovedFromQueue = inQueue.Dequeue();
                            dequeued = true;
                        }
                        else
                        {
                            loop = false;
                        }
                    }

                    // Null items are dequeued but dropped.
                    if (dequeued && objRemovedFromQueue != null) 
                    {
                        // Each dequeued item goes to the top, so queued A then B show as B, A.
                        Insert(0, objRemovedFromQueue);
                    }
                }
                catch(System.InvalidOperationException)
                {
                    loop = false;
                }
            }

            batcher.Dispose();
        }
    }
}
