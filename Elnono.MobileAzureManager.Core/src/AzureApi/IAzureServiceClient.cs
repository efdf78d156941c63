/*
 * Async contract for Azure web-space and web-site calls, one request and response message type per
 * operation. Every method takes a CancellationToken except GetWebSiteAsync, so fetching a single
 * site cannot be cancelled through this interface.
 */
using System.Threading;
using System.Threading.Tasks;
using Elnono.MobileAzureManager.Core.AzureApi.Messages;

namespace Elnono.MobileAzureManager.Core.AzureApi
{
    public interface IAzureServiceClient
    {
        Task<GetWebSpacesResponse> GetWebSpacesAsync(GetWebSpacesRequest request, CancellationToken cancelToken);
        Task<GetWebSitesResponse> GetWebSitesAsync(GetWebSitesRequest request, CancellationToken cancelToken);
        Task<GetWebSiteResponse> GetWebSiteAsync(GetWebSiteRequest request);
        Task<StartWebSiteResponse> StartWebSiteAsync(StartWebSiteRequest request, CancellationToken cancelToken);
        Task<StopWebSiteResponse> StopWebSiteAsync(StopWebSiteRequest request, CancellationToken cancelToken);
        Task<DeleteWebSiteResponse> DeleteWebSiteAsync(DeleteWebSiteRequest request, CancellationToken cancelToken);
    }
}
