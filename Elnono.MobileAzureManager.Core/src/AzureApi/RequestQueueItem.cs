/*
 * Pairs a request with the method that sends it, a callback that judges the response, and the
 * interval used as the wait before the first run and between retries.
 */
using System;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.AzureApi.Messages;

namespace Elnono.MobileAzureManager.Core.AzureApi
{
    public class RequestQueueItem
    {
        public AzureServiceRequest Request { get; set; }
        public TimeSpan UpdateInterval { get; private set; }
        /// <summary>
        /// A true result removes the item from the queue; false keeps it for a retry.
        /// </summary>
        public Func<AzureServiceResponse, bool> ResponseCallback { get; set; }
        public Func<AzureServiceRequest, Task<AzureServiceResponse>> UpdateMethod { get; set; }
        
        public RequestQueueItem(TimeSpan updateIntervall)
        {
            UpdateInterval = updateIntervall;
        }
    }
}
