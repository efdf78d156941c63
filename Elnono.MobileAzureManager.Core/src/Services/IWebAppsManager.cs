/*
 * Async contract for Azure web sites: list them, fetch one by unique ID, refresh, and start, stop
 * or delete them. Each action exists once for a single site and once for an IEnumerable of sites.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Core.Services
{
    public interface IWebAppsManager
    {
        Task<IList<AzureWebSite>> GetWebSitesAsync();
        Task<AzureWebSite> GetWebSiteAsync(string uniqueId);
        Task UpdateWebSitesAsync();
        Task UpdateWebSiteAsync(AzureWebSite webSite);
        Task StartWebSiteAsync(AzureWebSite webSite);
        Task StartWebSitesAsync(IEnumerable<AzureWebSite> webSites);
        Task StopWebSiteAsync(AzureWebSite webSite);
        Task StopWebSitesAsync(IEnumerable<AzureWebSite> webSites);
        Task DeleteWebSiteAsync(AzureWebSite webSite);
        Task DeleteWebSitesAsync(IEnumerable<AzureWebSite> webSites);
    }
}
