/*
 * Runs queued Azure service requests on a background loop, each becoming due one interval after it
 * was queued or last run. Queue adds items under the list's semaphore and drops any whose request
 * equals one already held. Start launches the loop and returns at once.
 * StartAndStopWhenFinishedAsync blocks its caller until the queue empties, the processed count
 * passes a limit, or Stop is called. Each pass runs the most overdue item and removes it when its
 * callback reports success; otherwise the item stays and retries when it next falls due.
 */
using System;
using System.Threading;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.AzureApi.Messages;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.MobileAzureManager.Core.Utils;

namespace Elnono.MobileAzureManager.Core.AzureApi
{
    public class RequestQueue : IRequestQueue
    {
        private readonly RequestQueueList _queue;
        /// <summary>
        /// Created once, so after Stop the token stays cancelled and any later start leaves the
        /// loop at once.
        /// </summary>
        private readonly CancellationTokenSource _cancellationTokenSource;
        /// <summary>
        /// Read only by the loop's stop test. Start does not reset it, so it keeps the value from
        /// the last blocking run.
        /// </summary>
        private int _maxItemsToProcess = int.MaxValue;
        /// <summary>
        /// Non-null only while a blocking run waits. While it is set, an empty queue makes the loop
        /// complete it and exit instead of sleeping.
        /// </summary>
        private TaskCompletionSource<bool> _taskCompletionSource;
        /// <summary>
        /// Counts executions since the last start, including failed ones.
        /// </summary>
        private int _proccessedItemsCount;        

        /// <summary>
        /// How long the loop sleeps when nothing is due; one second by default.
        /// </summary>
        public TimeSpan SleepTimeSpan { get; set; }
        public int Count
        {
            get { return _queue.Count; }
        }
        public bool IsEmpty
        {
            get { return _queue.IsEmpty; }
        }

        public RequestQueue()
        {
            _queue = new RequestQueueList();
            _cancellationTokenSource = new CancellationTokenSource();
            SleepTimeSpan = TimeSpan.FromSeconds(1);
        }

        public void Queue(RequestQueueItem item)
        {
            Dalveno.Logger.LogVerbose("Request.Queue: Received request for queueing...");

            if (item == null)
                throw new ArgumentNullException("item");

            if (item.Request == null)
                throw new ArgumentNullException("item", "Request must not be null!");

            // Held across both the duplicate check and the add, so two callers cannot both pass
            // the check with equal requests.
            using (SemaphoreSlimReleaser.Create(_queue.Semaphore))
            {
                if (IsEmpty)
                    Add(item);
                else
                {
                    // Check if request already exists in queue
                    if (_queue.IsAlreadyQueued(item))
                    {
                        Dalveno.Logger.LogVerbose("Request.Queue: Request is a duplicate and is not queued.");
                        return;
                    }

                    Add(item);
                }
            }
        }

        private void Add(RequestQueueItem item)
        {
            Dalveno.Logger.LogVerbose("RequestQueue: Adding request to queue.");

            // The wrapper sets the first due time to now plus the item's interval, so a new item
            // waits one interval before its first run.
            _queue.Add(new RequestQueueItemWrapper(item));
        }

        public void Start()
        {
            _proccessedItemsCount = 0;
            // Runs the loop on the thread pool and returns without waiting; the processed count
            // restarts at zero.
            Task.Run(() => StartQueueAsync(_cancellationTokenSource.Token));
        }

        /// <summary>
        /// Sets the limit and a fresh completion source, then blocks the calling thread until the
        /// loop or Stop completes it. The returned task is already finished.
        /// </summary>
        public Task StartAndStopWhenFinishedAsync(int numberOfItemsToProcess = int.MaxValue)
        {
            _proccessedItemsCount = 0;
            _maxItemsToProcess = numberOfItemsToProcess;
            _taskCompletionSource = new TaskCompletionSource<bool>();

            var returnValueFromTask = _taskCompletionSource.Task;
            Task.Factory.StartNew(() => StartQueueAsync(_cancellationTokenSource.Token));
            // Block until done
            var dummy = returnValueFromTask.Result;
            // Cleared so that a later Stop skips completing a source that is already done.
            _taskCompletionSource = null;

            return Task.FromResult<Task>(null);
        }

        public void Stop()
        {
            // Signals the loop's token; a loop sleeping in Task.Delay stops there.
            _cancellationTokenSource.Cancel();

            // Also releases a caller blocked in StartAndStopWhenFinishedAsync.
            if (_taskCompletionSource != null)
                _taskCompletionSource.SetResult(true);
        }
        
        /// <summary>
        /// Each pass first checks whether the queue is empty or the limit is passed; if so, it ends
        /// a blocking run or sleeps. It then runs a due item if one exists, or sleeps again.
        /// </summary>
        private async Task StartQueueAsync(CancellationToken cancelToken)
        {
            while (!cancelToken.IsCancellationRequested)
            {
                // Check if queue is currently empty and sleep if it is
                if (IsEmpty || _proccessedItemsCount > _maxItemsToProcess)
                {
                    // In a blocking run, an empty queue ends the loop at once instead of waiting
                    // for new items.
                    if (_taskCompletionSource != null)
                    {
                        _taskCompletionSource.SetResult(true);
                        return;
                    }
                    
                    await Task.Delay(SleepTimeSpan, cancelToken);

                    if (cancelToken.IsCancellationRequested)
                        return;
                }

                // TryPeekNext marks the item as peeked under the semaphore, so it cannot be handed
                // out twice.
                if (_queue.TryPeekNext(out var item))
                {
                    // Execute moves the due time forward before running. With a 30-second
                    // interval, a run at 10:00:00 makes the item next due at 10:00:30.
                    var wasExceptionFree = await item.Execute();

                    _proccessedItemsCount++;

                    // Success removes the item for good. Failure clears the peek flag so the item
                    // is picked again once its new due time passes.
                    if (wasExceptionFree)
                        _queue.Pop(item);
                    else
                        item.IsPeeked = false;
                }
                else
                    await Task.Delay(SleepTimeSpan, cancelToken);
            }
        }
    }
}
