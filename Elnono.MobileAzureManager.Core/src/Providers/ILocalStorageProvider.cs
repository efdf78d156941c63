/*
 * Synchronous contract for values kept on the device: subscription IDs with names and admins,
 * descriptions and custom group tags keyed by a unique ID, the chosen VM grouping, certificate
 * keys per subscription, a lock flag per subscription, and tile entries.
 */
namespace Elnono.MobileAzureManager.Core.Providers
{
    public interface ILocalStorageProvider
    {
        string[] GetSubscriptionIds();
        string GetSubscriptionName(string subscriptionId);
        string GetSubscriptionAdmin(string subscriptionId);
        void AddSubscriptionAdmin(string subscriptionId, string subscriptionAdmin);
        void RemoveSubscriptionAdmin(string subscriptionId);

        void AddSubscriptionId(string subscriptionId, string subscriptionName);
        void RemoveSubscriptionId(string subscriptionId);

        void SaveDescription(string uniqId, string description);
        void RemoveDescription(string uniqId);
        string LoadDescription(string uniqId);

        Models.VirtualMachineGrouping LoadVirtualMachineGroupAttribute();
        void SaveVirtualMachineGroupAttribute(Models.VirtualMachineGrouping grouping);
        void SaveCustomGroupTag(string uniqId, string customGroupTag);
        void RemoveCustomGroupTag(string uniqId);
        string LoadCustomGroupTagForVirtualMachine(string uniqId);
        string[] LoadAllCustomGroupTags();
        void SaveCustomGroup(string groupTag);
        void RemoveCustomGroup(string groupTag);
        /// <summary>
        /// The ignore-grouped setting is stored and loaded as a string, not a bool.
        /// </summary>
        string LoadIgnoreGrouped();
        void SaveIgnoreGrouped(string value);

        void SaveCertificateKeyForSubscription(string subscriptionId, string certKey);
        string LoadCertificateKeyForSubscription(string subscriptionId);
        void RemoveCertificateKeyForSubscription(string subscriptionId);

        void LockSubscription(string subscriptionId);
        void UnlockSubscription(string subscriptionId);
        bool IsSubscriptionLocked(string subscriptionId);

        /// <summary>
        /// Tile entries are single strings that already join a tile ID and a GUID; they are stored
        /// and removed whole, so removal must be given the same joined text that was added.
        /// </summary>
        string[] LoadConcatenatedTileIdGuidPairs();
        void AddConcatenatedTileIdGuidPair(string concatenatedKeyValue);
        void RemoveConcatenatedTileIdGuidPair(string concatenatedKeyValue);
    }
}
