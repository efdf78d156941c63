/*
 * Contract for a queue of RequestQueueItem work with start and stop control;
 * StartAndStopWhenFinishedAsync defaults its item count to Int32.MaxValue.
 */
using System;
using System.Threading.Tasks;

namespace Elnono.MobileAzureManager.Core.AzureApi
{
    public interface IRequestQueue
    {
        TimeSpan SleepTimeSpan { get; set; }
        int Count { get;}
        bool IsEmpty { get;}
        void Queue(RequestQueueItem item);
        void Start();
        void Stop();
        Task StartAndStopWhenFinishedAsync(int numberOfItemsToProcess = Int32.MaxValue);
    }
}
