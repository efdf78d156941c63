/*
 * Builds an AzureWebSite from its DTO and web space, then asks the IQuickAccessService resolved
 * from the Mvx container whether its UniqueId has quick access. The answer is stored before the
 * site is returned.
 */
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Core.Services
{
    public static class WebSiteFactory
    {
        public static async Task<AzureWebSite> CreateInstanceAsync(WebSiteDto dto, AzureWebSpace webSpace)
        {
            var webSite = new AzureWebSite(dto, webSpace);
            webSite.HasQuickAccess = await Mvx.Resolve<IQuickAccessService>().HasQuickAccess(webSite.UniqueId);
            return webSite;
        }
    }
}
