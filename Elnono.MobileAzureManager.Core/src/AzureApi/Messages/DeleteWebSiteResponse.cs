/*
 * Delete web site result, carrying only the inherited Error and HasError.
 */
namespace Elnono.MobileAzureManager.Core.AzureApi.Messages
{
    public class DeleteWebSiteResponse : AzureServiceResponse
    {
    }
}
