/*
 * Bindable model of one deployment in a cloud service. The backed properties raise a change
 * notification on every set, even for an unchanged value, while the plain auto-properties raise
 * none. Url stores an altered copy of the value it is given, and Clone clones each instance
 * machine. CheckForIgnoreStatusUpdate compares an incoming deployment's status with the current
 * one to decide whether the new status should be dropped.
 */
namespace Elnono.MobileAzureManager.Core.Models
{
    using System.Collections.Generic;
    using Cirrious.MvvmCross.ViewModels;

    public class Deployment : MvxNotifyPropertyChanged
    {
        private DeploymentStatus _status;
        private string _url;
        private IList<VirtualMachine> _instances;
        private DeploymentSlot _slot;
        private bool _locked;
        private string _location;
        private IList<string> _virtualIPs;
        private double _price;

        public string SubscriptionId { get; set; }

        public string SubscriptionName { get; set; }

        public string CloudServiceName { get; set; }

        public string Name { get; set; }

        public string PrivatId { get; set; }

        public DeploymentSlot Slot
        {
            get
            {
                return _slot;
            }
            set
            {
                _slot = value;
                RaisePropertyChanged(() => Slot);
            }
        }

        public DeploymentStatus Status
        {
            get
            {
                return _status;
            }
            set
            {
                _status = value;
                RaisePropertyChanged(() => Status);
            }
        }

        public string Url
        {
            get
            {
                return _url;
            }
            set
            {
                // A null value is stored unchanged. Otherwise a zero-width character is inserted
                // after each slash and hyphen (U+FEFF) and after each dot (U+200B). For example,
                // "a-b.c" becomes "a-", U+FEFF, "b.", U+200B, "c": seven characters instead of
                // five.
                string newValue = value;
                if (value != null)
                {
                    // Add a position for wordbreaking.
                    newValue = newValue.Replace("/", "/\uFEFF");
                    newValue = newValue.Replace("-", "-\uFEFF");
                    newValue = newValue.Replace(".", ".\u200B");
                }

                // The getter returns this altered text, so it no longer equals the assigned URL.
                // Code that needs the plain address must strip the inserted characters.
                _url = newValue;
                RaisePropertyChanged(() => Url);
            }
        }

        public IList<VirtualMachine> Instances
        {
            get
            {
                return _instances;
            }
            set
            {
                _instances = value;
                RaisePropertyChanged(() => Instances);
            }
        }

        public string Configuration { get; set; }

        public string Dns { get; set; }

        public bool Locked 
        { 
            get
            {
                return _locked;
            }
            set
            {
                _locked = value;
                RaisePropertyChanged(() => Locked);
            }
        }

        public string SdkVersion { get; set; }

        public double Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
                RaisePropertyChanged(() => Price);
            }
        }

        /// <summary>
        /// Gets or sets the virtual ip(s) that is/are associated with this deployment.
        /// </summary>
        public IList<string> VirtualIPs
        {
            get
            {
                return _virtualIPs;
            }

            set
            {
                _virtualIPs = value;
                RaisePropertyChanged(() => VirtualIPs);
            }
        }

        /// <summary>
        /// Gets or sets the location.
        /// </summary>
        /// <value>The location.</value>
        public string Location
        {
            get
            {
                return _location;
            }
            set
            {
                _location = value;
                RaisePropertyChanged(() => Location);
            }
        }

        public string VirtualNetworkName { get; set; }

        public Deployment Clone()
        {
            // MemberwiseClone shares the strings and the Slot and Status values with the original.
            // The instance and virtual IP lists are replaced below.
            var copy = (Deployment)MemberwiseClone();

            if (this.Instances == null)
            {
                return copy;
            }

            // Each machine is cloned, so changing an instance on the copy does not affect the
            // original deployment. Assigning through the property raises a notification on the
            // copy.
            copy.Instances = new List<VirtualMachine>();

            foreach (VirtualMachine instance in this.Instances)
            {
                copy.Instances.Add(instance.Clone());
            }

            // A null VirtualIPs on the original becomes an empty list here. Strings are immutable,
            // so copying the references is enough.
            copy.VirtualIPs = new List<string>();

            if(this.VirtualIPs != null)
            {
                foreach(string ip in this.VirtualIPs)
                {
                    copy.VirtualIPs.Add(ip);
                }
            }

            return copy;
        }

        /// <summary>
        /// Checks if the updates should get ignored.
        /// </summary>
        /// <param name="newDeployment">The new deployment.</param>
        /// <param name="oldDeployment">The old deployment.</param>
        /// <returns>
        ///   <c>true</c> if this update should be ignored; otherwise, <c>false</c>.
        /// </returns>
        public static bool CheckForIgnoreStatusUpdate(Deployment newDeployment, Deployment oldDeployment)
        {
            // For example, a stored status of Starting with an incoming Suspended returns true, so
            // the incoming status is ignored. A stored Running with an incoming Suspended returns
            // false.
            if (oldDeployment.Status == DeploymentStatus.Starting)
            {
                if (newDeployment.Status == DeploymentStatus.Suspending ||
                    newDeployment.Status == DeploymentStatus.Suspended ||
                    newDeployment.Status == DeploymentStatus.SuspendedTransitioning)
                {
                    return true;
                }
            }

            // This is the mirror case: while the stored deployment is Suspending, an incoming
            // Starting, Running or RunningTransitioning is ignored. Every other pair of statuses
            // is accepted.
            if (oldDeployment.Status == DeploymentStatus.Suspending)
            {
                if (newDeployment.Status == DeploymentStatus.Starting ||
                    newDeployment.Status == DeploymentStatus.Running ||
                    newDeployment.Status == DeploymentStatus.RunningTransitioning)
                {
                    return true;
                }
            }

            return false;
        }
    }
}
