/*
 * Implements the quick-access service contract for Android without doing any work. Every query and
 * toggle completes at once with false, and removal completes at once with a null result. None of
 * the arguments are read.
 */
using System;
using System.Threading.Tasks;
using Elnono.MobileAzureManager.Core.Services;

namespace Elnono.MobileAzureManager.Core.Droid.Services
{
    public class DroidQuickAccessService : IQuickAccessService
    {
        public Task<bool> HasQuickAccess(string tileId)
        {
            return Task.FromResult(false);
        }


        public Task<bool> TogglePinTiles(string tileId, string navigationAgruments, string displayName, Type itemType)
        {
            return Task.FromResult(false);
        }


        public Task RemoveQuickAccess(string quickAccessIdentifier)
        {
            // A completed Task<object> with a null result serves as an already-finished plain
            // Task.
            return Task.FromResult<object>(null);
        }

		public Task<bool> ToggleQuickAccess(IQuickAccessible quickAccessible)
        {
            return Task.FromResult(false);
        }
    }
}
