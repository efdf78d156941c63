/*
 * Checks that CachingService reads give a value only within its maximum age, and that concurrent
 * unblocked updates of one key share a single load whose result passes through the update trigger.
 */
using System;
using System.Threading.Tasks;
using Elnono.MobileAzureManager.Core.Services;
using Xunit;

namespace MobileAzureManager.Tests.Core
{
    [Collection("Mvx")]
    public class CachingServiceTests
    {
        public CachingServiceTests()
        {
            CoreServices.Register();
        }

        [Theory]
        [InlineData(0, 0, true)]
        [InlineData(600000, 60, true)]
        [InlineData(30, 80, false)]
        public async Task GetValueAsync_GivesValueOnlyWhileYoungerThanMaxAge(int maxAgeMs, int waitMs, bool hit)
        {
            var cache = new CachingService();
            await cache.UpdateValueAsync("k", "v");
            await Task.Delay(waitMs);

            Assert.Equal(hit ? "v" : null, await cache.GetValueAsync("k", TimeSpan.FromMilliseconds(maxAgeMs)));
        }

        [Fact]
        public async Task UpdateValueUnblockedAsync_SharesOneRunningLoadAndStoresItThroughTheTrigger()
        {
            var cache = new CachingService();
            var release = new TaskCompletionSource<object>();
            var loads = 0;
            // The trigger rewrites the loaded value to key:value, and both callers and the stored
            // entry must get the rewritten value.
            cache.RegisterUpdateTrigger((key, oldValue, newValue) => Task.FromResult<object>(key + ":" + newValue));
            Func<Task<object>> load = async () => { loads++; return await release.Task; };

            // Both calls start before release completes, so the second must join the first's
            // running load, and loads stays at 1.
            var first = cache.UpdateValueUnblockedAsync("k", load);
            var second = cache.UpdateValueUnblockedAsync("k", load);
            release.SetResult("v");

            Assert.Equal(new object[] { "k:v", "k:v" }, await Task.WhenAll(first, second));
            Assert.Equal(1, loads);
            Assert.Equal("k:v", await cache.GetValueAsync("k"));
        }
    }
}
