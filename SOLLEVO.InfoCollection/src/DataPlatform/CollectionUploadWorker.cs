/*
 * Runs queued actions one at a time, in the order added, on one background thread that the
 * constructor starts. An exception thrown by an action is swallowed, so later actions still run.
 */
using System;
using System.Collections.Concurrent;
using System.Threading;

namespace SOLLEVO.InfoCollection.DataPlatform
{
    internal class CollectionUploadWorker
    {
        private readonly BlockingCollection<Action> _queue;

        public CollectionUploadWorker()
        {
            _queue = new BlockingCollection<Action>();

            new Thread(() =>
            {
                // The loop blocks while the queue is empty and does not end, because no code in
                // this class calls CompleteAdding.
                foreach (var action in _queue.GetConsumingEnumerable())
                {
                    try
                    {
                        action();
                    }
                    catch (Exception)
                    {
                    }
                }
            })
            { IsBackground = true }.Start();
        }

        public void InsertWorkItem(Action action)
        {
            if (action == null)
            {
                throw new ArgumentNullException(nameof(action));
            }
            _queue.TryAdd(action);
        }
    }
}
