/*
 * Holds one virtual machine's identity, network, size, price and status as a bindable object, and
 * its notifying setters let a bound view refresh. The status shown to the user is not stored.
 * VirtualMachineStatus derives it on each read from PowerStatus and InstanceStatus, and those two
 * setters raise a notification for it as well. Clone makes a snapshot copy.
 * CheckForIgnoreStatusUpdate compares a newer snapshot with an older one and decides whether the
 * new status should be dropped. Equals and GetHashCode cover the same scalar properties and leave
 * out Endpoints, so two snapshots that differ only in their endpoints compare equal.
 */
#region Using Directives

using System.Collections.Generic;

using Cirrious.MvvmCross.ViewModels;

using Elnono.AppFactory.Framework.Core;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.Services;

using Newtonsoft.Json;

#endregion

namespace Elnono.MobileAzureManager.Core.Models
{

    /// <summary>
    /// Virtual machine model. PowerStatus and InstanceStatus together drive VirtualMachineStatus.
    /// </summary>
    public class VirtualMachine : MvxNotifyPropertyChanged, ICloneable<VirtualMachine>
    {
        #region Fields

        /// <summary>
        /// Backing fields for the properties whose setters raise change notifications. The plain
        /// auto-properties raise none, so a bound view will not refresh when one of them changes.
        /// </summary>
        private PowerStatus _powerStatus;
        private InstanceStatus _instanceStatus;
        private string _hostName;
        private string _publicVirtualIpAddress;
        private string _size;
        private double _price;
        private string _customGroupTag;
        private string _description;


        #endregion

        #region Properties

        /// <summary>
        /// This and the other auto-properties in this block raise no notification. They still take
        /// part in Equals and GetHashCode.
        /// </summary>
        public string SubsriptionId { get; set; }

        public string SubscriptionName {get; set;}

        /// <summary>
        /// Key built as "DeploymentPrivateId:RoleInstanceName", for example "abc:vm1". A null part
        /// becomes empty.
        /// </summary>
        public string UniqueKey { get { return string.Format("{0}:{1}", DeploymentPrivateId, RoleInstanceName); } }

        public string CloudServiceName { get; set; }

        public string DeploymentName { get; set; }

        public string DeploymentPrivateId { get; set; }

        public string HostName
        {
            get
            {
                return _hostName;
            }

            set
            {
                // Assigns and notifies on every set, even when the value is the same, unlike
                // PowerStatus, InstanceStatus and Description, which skip unchanged values.
                _hostName = value;
                RaisePropertyChanged(() => HostName);
            }
        }

        public string RoleName { get; set; }

        public string RoleInstanceName { get; set; }

        public string InternalDnsSuffix { get; set; }

        public double Price
        {
            get
            {
                return _price;
            }
            set
            {
                _price = value;
                // Equals compares this value with double.Equals, so two NaN prices count as equal
                // there.
                RaisePropertyChanged(() => Price);
            }
        }


        /// <summary>
        /// User action. 
        /// </summary>
        public PowerStatus PowerStatus
        {
            get
            {
                return _powerStatus;
            }

            set
            {
                // Returns early on an unchanged value so no notification is raised for the same
                // status.
                if (_powerStatus == value)
                {
                    return;
                }

                // The field is written before either notification, so a handler that reads
                // VirtualMachineStatus during the notification already sees the new value.
                _powerStatus = value;
                RaisePropertyChanged(() => PowerStatus);
                // VirtualMachineStatus is derived from this value, so its binding must be notified
                // here as well.
                RaisePropertyChanged(() => VirtualMachineStatus); // there is something wrong, when propertychanged is called by someone else than Mvx, e.g. inotifypropertychanged.
            }
        }


        public InstanceStatus InstanceStatus
        {
            get
            {
                return _instanceStatus;
            }

            set
            {
                // Same guard as PowerStatus: an unchanged value raises neither the InstanceStatus
                // nor the VirtualMachineStatus notification.
                if (_instanceStatus == value)
                {
                    return;
                }

                _instanceStatus = value;
                RaisePropertyChanged(() => InstanceStatus);
                // A change to the instance status alone can move the derived status. For example,
                // with power Stopped, it moves from Stopped to Warning when the instance status
                // becomes StoppedVM.
                RaisePropertyChanged(() => VirtualMachineStatus);
            }
        }

        public string PublicVirtualIpAddress
        {
            get
            {
                return _publicVirtualIpAddress;
            }

            set
            {
                _publicVirtualIpAddress = value;
                RaisePropertyChanged(() => PublicVirtualIpAddress);
            }
        }

        public string InternalIpAddress { get; set; }

        public string Description
        {
            get
            {
                return _description;
            }
            set
            {
                // The string == operator compares by value, so assigning an equal string, or null
                // when the value is already null, returns without notifying.
                if (_description == value)
                {
                    return;
                }
                _description = value;
                RaisePropertyChanged(() => Description);
            }
        }

        public string CustomGroupTag
        {
            get
            {
                return _customGroupTag;
            }

            set
            {
                _customGroupTag = value;
                RaisePropertyChanged(() => CustomGroupTag);
            }
        }

        public string Size
        {
            get
            {
                return _size;
            }

            set
            {
                _size = value;
                RaisePropertyChanged(() => Size);
            }
        }

        public string Location { get; set; }

        public string OperatingSystem { get; set; }

        public string SourceImageName { get; set; }

        /// <summary>
        /// Endpoints has no notification and is left out of equality and hashing. Clone gives the
        /// copy its own list when this list is non-null.
        /// </summary>
        public IList<Endpoint> Endpoints { get; set; }

        /// <summary>
        /// Read-only and computed on every access, with no backing field. Views learn of a change
        /// only through the notifications raised by the PowerStatus and InstanceStatus setters.
        /// </summary>
        public VirtualMachineStatus VirtualMachineStatus
        {
            get
            {
                // The check for Stopped together with StoppedVM must come before the switch, or
                // this case would report plain Stopped instead of Warning.
                if (this.PowerStatus == PowerStatus.Stopped && this.InstanceStatus == InstanceStatus.StoppedVM)
                {
                    // this means stopped + deployed, we should show this as an warning
                    return VirtualMachineStatus.Warning;
                }


                // InstanceStatus only matters for the Warning case. Otherwise the power status
                // alone picks the result: Stopped with ReadyRole still gives Stopped, and any
                // power value without a case here gives Unknown.
                switch (this.PowerStatus)
                {
                    case PowerStatus.Starting:
                        return VirtualMachineStatus.Starting;
                    case PowerStatus.Started:
                        return VirtualMachineStatus.Started;
                    case PowerStatus.Stopping:
                        return VirtualMachineStatus.Stopping;
                    case PowerStatus.Stopped:
                        return VirtualMachineStatus.Stopped;
                    default:
                        return VirtualMachineStatus.Unknown;
                }
            }
        }

        #endregion

        /// <summary>
        /// Copies the scalars and creates a new list of cloned endpoints.
        /// </summary>
        public VirtualMachine Clone()
        {
            // MemberwiseClone copies every field, so the copy shares the string values and the
            // Endpoints reference until the list is replaced below. When Endpoints is null, the
            // copy keeps null.
            var clone = (VirtualMachine)this.MemberwiseClone();
            if (Endpoints != null)
            {
                clone.Endpoints = new List<Endpoint>();
                foreach (var endpoint in Endpoints)
                {
                    // Each endpoint is copied through its own Clone into the new list, so adding
                    // or removing endpoints on the copy leaves this instance's list unchanged.
                    clone.Endpoints.Add(endpoint.Clone());
                }
                    
            }

            return clone;
        }

        /// <summary>
        /// Returns true when a new snapshot should be ignored because it looks like a transient
        /// backward step compared with the old one. Both arguments must be non-null.
        /// </summary>
        public static bool CheckForIgnoreStatusUpdate(VirtualMachine newInstance, VirtualMachine oldInstance)
        {
            //Starting VirtualMachine has been shut down cause the startup failed
            if (oldInstance.PowerStatus == PowerStatus.Starting && oldInstance.InstanceStatus == InstanceStatus.StartingVM
                && newInstance.PowerStatus == PowerStatus.Stopped)
            {
                // Starting with StartingVM, followed by Stopped with StoppedDeallocated or
                // StoppedVM, is ignored.
                if (newInstance.InstanceStatus == InstanceStatus.StoppedDeallocated || newInstance.InstanceStatus == InstanceStatus.StoppedVM)
                {
                    // For example, old Starting/StartingVM with new Stopped/StoppedDeallocated
                    // returns true. A new Stopped state with any other instance status falls
                    // through to the later checks, which all need an old Stopping state, and so it
                    // ends as false.
                    return true;
                }
            }

            // Workaround for race conditions, that appears at to end of stopping instances.
            if (oldInstance.PowerStatus == PowerStatus.Stopping && oldInstance.InstanceStatus == InstanceStatus.StoppingVM
                && newInstance.PowerStatus == PowerStatus.Started && newInstance.InstanceStatus == InstanceStatus.ReadyRole)
            {
                // For example, old Stopping/StoppingVM with new Started/ReadyRole returns true.
                // The same new state after old Stopping/StoppingRole is not matched here and ends
                // as false.
                return true;
            }

            // Stopping, followed by Started while the instance still reports StoppingRole, is
            // ignored.
            if (oldInstance.PowerStatus == PowerStatus.Stopping &&
                (oldInstance.InstanceStatus == InstanceStatus.StoppingRole || oldInstance.InstanceStatus == InstanceStatus.StoppingVM) &&
                newInstance.PowerStatus == PowerStatus.Started && newInstance.InstanceStatus == InstanceStatus.StoppingRole)
            {
                // Old StoppingVM appears in both this rule and the previous one. The two rules
                // differ only in the new instance status, ReadyRole there and StoppingRole here.
                return true;
            }

            // Every pair not matched above is accepted. This includes identical snapshots and a
            // forward move such as Stopped to Starting.
            return false;

        }

        #region Equality

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
            {
                return false;
            }

            if (ReferenceEquals(this, obj))
            {
                return true;
            }

            // Because the types must match exactly, an instance of a derived type never equals a
            // plain VirtualMachine with the same values, which keeps the comparison symmetric.
            if (obj.GetType() != GetType())
            {
                return false;
            }

            // The checks above ensure obj is non-null and of exactly this type before the cast.
            return Equals((VirtualMachine) obj);
        }

        /// <summary>
        /// Compares all scalar fields. Endpoints are not compared.
        /// </summary>
        protected bool Equals(VirtualMachine other)
        {
            // other must be non-null, because its members are read directly, and the public
            // override filters out null before calling here. The static string.Equals compares
            // ordinally, and null equals only null.
            return
                _powerStatus == other.PowerStatus 
                && _instanceStatus == other.InstanceStatus 
                && string.Equals(HostName, other.HostName) 
                && string.Equals(PublicVirtualIpAddress, other.PublicVirtualIpAddress) 
                && string.Equals(Size, other.Size) 
                && _price.Equals(other.Price) 
                && string.Equals(CustomGroupTag, other.CustomGroupTag) 
                && string.Equals(SubsriptionId, other.SubsriptionId) 
                && string.Equals(SubscriptionName, other.SubscriptionName) 
                && string.Equals(CloudServiceName, other.CloudServiceName) 
                && string.Equals(DeploymentName, other.DeploymentName) 
                && string.Equals(DeploymentPrivateId, other.DeploymentPrivateId) 
                && string.Equals(RoleName, other.RoleName) 
                && string.Equals(RoleInstanceName, other.RoleInstanceName) 
                && string.Equals(InternalDnsSuffix, other.InternalDnsSuffix) 
                && string.Equals(InternalIpAddress, other.InternalIpAddress) 
                && string.Equals(Description, other.Description) 
                && string.Equals(Location, other.Location) 
                && string.Equals(OperatingSystem, other.OperatingSystem) 
                && string.Equals(SourceImageName, other.SourceImageName);
        }

        public override int GetHashCode()
        {
            // The multiply-xor chain may overflow. unchecked lets it wrap instead of throwing.
            unchecked
            {
                // Starts from the enum's integer value, then folds each property in by multiplying
                // the running value by 397 and xoring. A null string contributes 0. The properties
                // are the same as in Equals, so equal instances get equal hashes. The hash changes
                // whenever one of these properties is set to a new value.
                var hashCode = (int)PowerStatus;
                // For example, with PowerStatus 2 and InstanceStatus 5, this step gives 2 * 397 =
                // 794, and 794 ^ 5 = 799.
                hashCode = (hashCode * 397) ^ (int)InstanceStatus;
                hashCode = (hashCode * 397) ^ (HostName != null ? HostName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (PublicVirtualIpAddress != null ? PublicVirtualIpAddress.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Size != null ? Size.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ Price.GetHashCode();
                hashCode = (hashCode * 397) ^ (CustomGroupTag != null ? CustomGroupTag.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SubsriptionId != null ? SubsriptionId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SubscriptionName != null ? SubscriptionName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (CloudServiceName != null ? CloudServiceName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DeploymentName != null ? DeploymentName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (DeploymentPrivateId != null ? DeploymentPrivateId.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (RoleName != null ? RoleName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (RoleInstanceName != null ? RoleInstanceName.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (InternalDnsSuffix != null ? InternalDnsSuffix.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (InternalIpAddress != null ? InternalIpAddress.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Description != null ? Description.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (Location != null ? Location.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (OperatingSystem != null ? OperatingSystem.GetHashCode() : 0);
                hashCode = (hashCode * 397) ^ (SourceImageName != null ? SourceImageName.GetHashCode() : 0);
                // Endpoints are left out, as Equals leaves them out.
                return hashCode;
            }
        }

        #endregion
    }
}
