/*
 * Contract for quick-access pins keyed by tile ID, plus IQuickAccessible for items exposing an ID,
 * a name and a settable quick-access flag.
 */
using System;
using System.Threading.Tasks;

namespace Elnono.MobileAzureManager.Core.Services
{
    public interface IQuickAccessService
    {
        Task<bool> HasQuickAccess(string tileId);
        Task<bool> TogglePinTiles(string tileId, string navigationAgruments, string displayName, Type itemType);
        Task RemoveQuickAccess(string quickAccessIdentifier);
        Task<bool> ToggleQuickAccess(IQuickAccessible quickAccessible);

    }

    public interface IQuickAccessible
    {
        string UniqueId { get; }
        string Name { get; }
        bool HasQuickAccess { get; set; }
    }
}
