/*
 * Base for Azure responses, where an error is signalled solely by a non-null Error.
 */
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;

namespace Elnono.MobileAzureManager.Core.AzureApi.Messages
{
    public class AzureServiceResponse
    {
        public AzureError Error { get; set; }

        public bool HasError
        {
            get { return Error != null; }
        }
    }
}
