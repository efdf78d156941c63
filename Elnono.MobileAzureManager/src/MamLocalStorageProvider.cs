/*
 * Keeps the app's locally stored settings (subscription ids and names, item descriptions, the
 * grouping choice, custom group tags, certificate keys, locked subscriptions, admin values and
 * tile pairs) as string key/value pairs through the injected settings provider. Settings that are
 * lists are stored as one pipe-delimited string under a fixed key, and the private helpers append
 * to it, split it and cut from it. Single values use a key built from a prefix plus an id.
 * Subscription names and descriptions are stored under the bare id.
 */
using System;
using System.Linq;
using Android.Content;
using Elnono.AppFactory.Framework.Core.Provider;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Providers;

namespace Elnono.MobileAzureManager
{
    public class MamLocalStorageProvider : ILocalStorageProvider
    {
        /// <summary>
        /// The list keys hold pipe-delimited strings. VmCustomGroupTagPrefix is prepended to an id,
        /// while SubscriptionAdminPrefix is a format string, so id "abc" gives key
        /// "adminPrefix_abc".
        /// </summary>
        private const string SubscriptionKey = "subscriptionid";
        private const string VirtualMachineGroupingKey = "vmGroupAttribute";
        private const string CustomGroupsKey = "customGroups";
        private const string IgnoreGroupedKey = "ignoreGrouped";
        private const string VmCustomGroupTagPrefix = "customGroupTag_";
        private const string LockedSubscriptionsKey = "lockedSUbscriptions";
        private const string SubscriptionAdminPrefix = "adminPrefix_{0}";
        private const string TileIdGuidsKey = "tileIdGuids";

        private readonly ISettingsProvider _settingsProvider;

        public MamLocalStorageProvider(ISettingsProvider settingsProvider)
        {
            _settingsProvider = settingsProvider;
        }

        public string[] GetSubscriptionIds()
        {
            // GetValuesForKey returns null when nothing is stored, so the null case becomes an
            // empty array here. Distinct drops repeated entries, so "a|b|a" yields ["a","b"].
            var subIds = GetValuesForKey(SubscriptionKey);
            subIds = subIds ?? new string[0];
            return subIds.Distinct().ToArray();
        }

        public string GetSubscriptionName(string subscriptionId)
        {
            // The name was saved with the subscription id itself as the key, so this is a plain
            // lookup by id.
            return _settingsProvider.Load(subscriptionId);
        }

        public void AddSubscriptionId(string subscriptionId, string subscriptionName)
        {
            if (String.IsNullOrEmpty(subscriptionId))
            {
                throw new ArgumentNullException("subscriptionId", "Key must have a value");
            }

            // A known id returns early, so a second add with a new name leaves the stored name
            // unchanged.
            if (GetSubscriptionIds().Contains(subscriptionId))
            {
                return;
            }
            AddStringToKeyValue(subscriptionId, SubscriptionKey);
            SaveSubscriptionName(subscriptionId, subscriptionName);
        }

        public void RemoveSubscriptionId(string subscriptionId)
        {
            if (String.IsNullOrEmpty(subscriptionId))
            {
                throw new ArgumentNullException("subscriptionId", "Key must have a value");
            }

            // The id is removed from the list and its name entry is then deleted; an id that is
            // not in the list is just ignored.
            RemoveStringFromKeyValue(subscriptionId, SubscriptionKey);
            RemoveSubscriptionName(subscriptionId);
        }

        

        /// <summary>
        /// Descriptions are keyed by uniqId with no prefix, the same key space as subscription
        /// names, so a uniqId equal to a subscription id reads and writes the same entry.
        /// </summary>
        public void SaveDescription(string uniqId, string description)
        {
            _settingsProvider.Save(uniqId, description);
        }

        public void RemoveDescription(string uniqId)
        {
            _settingsProvider.Remove(uniqId);
        }

        public string LoadDescription(string uniqId)
        {
            return _settingsProvider.Load(uniqId);
        }

        public VirtualMachineGrouping LoadVirtualMachineGroupAttribute()
        {
            var attrib = _settingsProvider.Load(VirtualMachineGroupingKey);
            VirtualMachineGrouping grouping;
            // A missing value, or text that does not parse, falls back to None. Values written by
            // the save method below use the enum's ToString form, which parses back.
            if (attrib == null || !Enum.TryParse(attrib, out grouping))
            {
                return VirtualMachineGrouping.None;
            }
            return grouping;
        }

        public void SaveVirtualMachineGroupAttribute(VirtualMachineGrouping grouping)
        {
            _settingsProvider.Save(VirtualMachineGroupingKey, grouping.ToString());
        }

        public void SaveCustomGroupTag(string uniqId, string customGroupTag)
        {
            _settingsProvider.Save(string.Format("{0}{1}", VmCustomGroupTagPrefix, uniqId) , customGroupTag);
        }

        public void RemoveCustomGroupTag(string uniqId)
        {
            _settingsProvider.Remove(string.Format("{0}{1}", VmCustomGroupTagPrefix, uniqId));
        }

        public string LoadCustomGroupTagForVirtualMachine(string uniqId)
        {
            var val = _settingsProvider.Load(string.Format("{0}{1}", VmCustomGroupTagPrefix, uniqId));
            // A VM with no tag yields an empty string rather than null.
            return val ?? string.Empty;
        }

        public string[] LoadAllCustomGroupTags()
        {
            // Unlike GetSubscriptionIds, this returns null when no groups are stored and does not
            // remove duplicates.
            return GetValuesForKey(CustomGroupsKey);
        }

        public void SaveCustomGroup(string groupTag)
        {
            AddStringToKeyValue(groupTag, CustomGroupsKey);
        }

        public void RemoveCustomGroup(string groupTag)
        {
            RemoveStringFromKeyValue(groupTag, CustomGroupsKey);
        }

        public string LoadIgnoreGrouped()
        {
            return _settingsProvider.Load(IgnoreGroupedKey);
        }

        public void SaveIgnoreGrouped(string value)
        {
            _settingsProvider.Save(IgnoreGroupedKey, value);
        }

        public void SaveCertificateKeyForSubscription(string subscriptionId, string certKey)
        {
            // Certificate keys use the "CERTKEY_" prefix followed by the subscription id.
            _settingsProvider.Save("CERTKEY_" + subscriptionId, certKey);
        }

        public string LoadCertificateKeyForSubscription(string subscriptionId)
        {
            return _settingsProvider.Load("CERTKEY_" + subscriptionId);
        }

        public void RemoveCertificateKeyForSubscription(string subscriptionId)
        {
            _settingsProvider.Remove("CERTKEY_" + subscriptionId);
        }

        public void LockSubscription(string subscriptionId)
        {
            // Each call appends the id, with no duplicate check.
            AddStringToKeyValue(subscriptionId, LockedSubscriptionsKey);
        }

        public void UnlockSubscription(string subscriptionId)
        {
            RemoveStringFromKeyValue(subscriptionId, LockedSubscriptionsKey);
        }

        public bool IsSubscriptionLocked(string subscriptionId)
        {
            var lockedSubscriptions = GetValuesForKey(LockedSubscriptionsKey);
            // A null list means no subscription is locked. Array Contains compares whole entries,
            // so "ab" does not count as locked when only "abc" is stored.
            return lockedSubscriptions != null && lockedSubscriptions.Contains(subscriptionId);
        }

        /// <summary>
        /// Tile pairs are stored already concatenated by the caller and are kept as one more
        /// pipe-delimited list.
        /// </summary>
        public string[] LoadConcatenatedTileIdGuidPairs() { return GetValuesForKey(TileIdGuidsKey); }

        public void AddConcatenatedTileIdGuidPair(string concatenatedKeyValue) { AddStringToKeyValue(concatenatedKeyValue, TileIdGuidsKey); }

        public void RemoveConcatenatedTileIdGuidPair(string concatenatedKeyValue) { RemoveStringFromKeyValue(concatenatedKeyValue, TileIdGuidsKey); }


        private void RemoveSubscriptionName(string subscriptionId)
        {
            _settingsProvider.Remove(subscriptionId);
        }

        private void SaveSubscriptionName(string subscriptionId, string subscriptionName)
        {
            _settingsProvider.Save(subscriptionId, subscriptionName);
        }

        public void AddSubscriptionAdmin(string subscriptionId, string subscriptionAdmin)
        {
            // The admin value is stored under the subscription-specific key built from the format
            // string.
            _settingsProvider.Save(string.Format(SubscriptionAdminPrefix, subscriptionId), subscriptionAdmin);
        }

        public string GetSubscriptionAdmin(string subscriptionId)
        {
            return _settingsProvider.Load(string.Format(SubscriptionAdminPrefix, subscriptionId));
        }

        public void RemoveSubscriptionAdmin(string subscriptionId)
        {
            _settingsProvider.Remove(string.Format(SubscriptionAdminPrefix, subscriptionId));
        }

        private string[] GetValuesForKey(string key)
        {
            var values = _settingsProvider.Load(key);
            // An empty or missing entry reads as null, not as an empty array. A stored value that
            // contains '|' comes back split into separate entries.
            if (string.IsNullOrEmpty(values))
            {
                return null;
            }
            return values.Split('|');
        }

        private void RemoveStringFromKeyValue(string value, string key)
        {
            var values = _settingsProvider.Load(key);
            if (!String.IsNullOrEmpty(values))
            {
                // Matching is done on substrings, not whole entries, and Replace removes every
                // occurrence. Removing "b" from "a|b|c" finds "|b" and leaves "a|c". Removing "a"
                // from "a|b" finds no "|a", so it removes "a|" and leaves "b".
                var textToRemove = string.Format("|{0}", value);
                var endTextToRemove = string.Format("{0}|", value);

                if (values.Contains(textToRemove))
                {
                    _settingsProvider.Save(key, values.Replace(textToRemove, ""));
                }
                else if (values.Contains(endTextToRemove))
                {
                    _settingsProvider.Save(key, values.Replace(endTextToRemove, ""));
                }
                else if (values == value)
                {
                    _settingsProvider.Remove(key);
                }
            }
        }

        private void AddStringToKeyValue(string value, string key)
        {
            var subs = _settingsProvider.Load(key);
            // The first value is stored bare and later values are appended after a pipe, so adding
            // "b" to "a" gives "a|b".
            _settingsProvider.Save(key, !string.IsNullOrEmpty(subs)
                ? string.Format("{0}|{1}", subs, value)
                : value);
        }

    }
}
