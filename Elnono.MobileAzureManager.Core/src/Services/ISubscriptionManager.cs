/*
 * Async lookup of the active Azure subscriptions as a list, or of one by ID.
 */
using System.Collections.Generic;
using System.Threading.Tasks;
using Elnono.MobileAzureManager.Core.Models;

namespace Elnono.MobileAzureManager.Core.Services
{
  public interface ISubscriptionManager
  {
    Task<IList<AzureSubscription>> GetActiveSubscriptionsAsync();
    Task<AzureSubscription> GetSubscriptionAsync(string subscriptionId);
  }
}
