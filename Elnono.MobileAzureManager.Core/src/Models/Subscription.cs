/*
 * Subscription model holding usage figures, cloud services and a lock flag. It can be copied with
 * Clone or round-tripped through JSON using ToString and FromString.
 */
using System.Collections.Generic;
using Cirrious.MvvmCross.ViewModels;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Newtonsoft.Json;

namespace Elnono.MobileAzureManager.Core.Models
{
    public class Subscription : MvxNotifyPropertyChanged
    {
        #region Fields

        private bool _lockedFromUsage;

        #endregion

        #region Properties

        public string Name { get; set; }

        public string Id { get; set; }

        public string Admin { get; set; }

        public SubscriptionStatus Status { get; set; }

        public IList<CloudService> CloudServices { get; set; }

        public ResourceUsage CoreUsage { get; set; }
        public ResourceUsage HostedServiceUsage { get; set; }
        public ResourceUsage StorageAccountUsage { get; set; }

        /// <summary>
        /// The only property here that raises a change notification.
        /// </summary>
        public bool LockedFromUsage
        {
            get
            {
                return _lockedFromUsage;
            }

            set
            {
                _lockedFromUsage = value;
                RaisePropertyChanged(() => LockedFromUsage);
            }
        }
        #endregion

    public Subscription Clone()
        {
            // MemberwiseClone copies references, so the three ResourceUsage objects are shared
            // between the original and the clone.
            var clone = (Subscription)this.MemberwiseClone();
            if (CloudServices != null)
            {
                // Only the service list is rebuilt, with each service cloned. A null list stays
                // null in the clone.
                clone.CloudServices = new List<CloudService>();
                foreach (var service in CloudServices)
                {
                    clone.CloudServices.Add(service.Clone());
                }
                    
            }

            return clone;
        }

        #region ToString / Parse FromString

        public override string ToString()
        {
            // Serializes every public property, so FromString(ToString()) rebuilds an equivalent
            // subscription.
            return JsonConvert.SerializeObject(this);
        }

        public static Subscription FromString(string subscription)
        {
            return JsonConvert.DeserializeObject<Subscription>(subscription);
        }

        #endregion
    }
}
