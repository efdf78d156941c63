/*
 * MamGroup extends a selectable group with a SelectAll switch, a Price and a callback that fires
 * when select-all state flips. MamVirtualMachineGroup holds virtual machines and derives
 * group-level power figures from them. It listens to each added machine's PropertyChanged. When
 * PowerStatus changes, or the collection changes, it re-raises notifications for RunningInstances,
 * IsRunning, IsLocked and Status. Every notification is also forwarded through
 * PublicPropertyChanged. Dispose should come last, because adding items afterwards dereferences
 * the nulled event manager.
 */
#region Using Directives

using System;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Services;

#endregion

namespace Elnono.MobileAzureManager.Core.Models
{
    public class MamGroup<TKey, TItems> : SelectableGroupCollection<TKey, TItems>.Group
    {
        #region Fields

        /// <summary>
        /// The SelectAll value last reported through SelectAllChanged. It starts as false.
        /// </summary>
        private bool _selectAllOldValue;

        #endregion

        #region Public Events

        /// <summary>
        /// A public delegate field rather than an event, so outside code can also invoke or
        /// overwrite it.
        /// </summary>
        public EventHandler SelectAllChanged;

        #endregion

        #region Public Properties

        public bool SelectAll
        {
            get
            {
                // Compares counts, not membership. An empty group with an empty selection reports
                // true.
                return Items != null && SelectedItems != null && Items.Count == SelectedItems.Count;
            }

            set
            {
                // Changing the selection first lets PropagateSelectAllUpdate read the new
                // SelectAll value.
                ToggleSelectAll(value);
                PropagateSelectAllUpdate();
            }
        }

        #endregion

        private double _price;

        public  double Price 
        {
            get { return _price; }
            set
            {
                _price = value;
                OnPropertyChanged(new PropertyChangedEventArgs("Price"));
            }
        }

        #region Methods

        protected override void OnSelectedItemChanged()
        {
            base.OnSelectedItemChanged();
            PropagateSelectAllUpdate();
        }

        /// <summary>
        /// PropertyChanged for SelectAll is raised on every call. SelectAllChanged fires only on a
        /// transition. The stored old value is updated only when a handler is attached, so without
        /// subscribers it keeps its earlier value.
        /// </summary>
        private void PropagateSelectAllUpdate()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("SelectAll"));

            if (SelectAllChanged != null && SelectAll != _selectAllOldValue)
            {
                SelectAllChanged(this, new EventArgs());
                _selectAllOldValue = SelectAll;
            }
        }

        private void ToggleSelectAll(bool value)
        {
            if (value)
            {
                // Adds only items not yet selected, so calling this twice does not duplicate
                // entries. Passing false clears the whole selection.
                foreach (var item in Items.Where(item => !SelectedItems.Contains(item)))
                {
                    SelectedItems.Add(item);
                }
            }
            else
            {
                SelectedItems.Clear();
            }
        }

        #endregion
    }

    public class MamVirtualMachineGroup : MamGroup<string, VirtualMachine>, IDisposable
    {
        #region Fields

        /// <summary>
        /// Holds the PropertyChanged subscriptions made for added machines until Dispose releases
        /// them.
        /// </summary>
        private EventManager _events = new EventManager();

        #endregion

        #region Public Events

        /// <summary>
        /// Raise property changed of group - cannot use new modifier for Events. :-(
        /// </summary>
        public PropertyChangedEventHandler PublicPropertyChanged;

        #endregion

        #region Public Properties

        public int RunningInstances
        {
            get
            {
                // Counts machines that are Started or Stopping, so a machine that is shutting down
                // still counts as running.
                return Count == 0 ? 0 : this.Count(vm => vm.PowerStatus == Models.PowerStatus.Started || vm.PowerStatus == Models.PowerStatus.Stopping);
            }
        }

        public bool IsRunning
        {
            get
            {
                return Count > 0 && RunningInstances > 0;
            }
        }

        public bool IsLocked
        {
            get
            {
                // True when any machine is in a state other than Started or Stopped, such as
                // Starting. An empty group gives false.
                return this.Any(vm => vm.PowerStatus != Models.PowerStatus.Started && vm.PowerStatus != Models.PowerStatus.Stopped);
            }
        }

        public PowerStatus Status
        {
            get 
            {
                return GetPowerStatusForGroup(this);
            }
        }

        #endregion

        #region PowerStatus Helper

        /// <summary>
        /// Priority is Started, then Starting, then Stopping, then Stopped. For example, one
        /// Starting and two Stopped machines give Starting. A defined InstanceStatus takes
        /// precedence over PowerStatus. States mapped to Unknown add to no counter.
        /// </summary>
        private PowerStatus GetPowerStatusForGroup(MamVirtualMachineGroup group)
        {
            if (group == null || @group.Count == 0)
            {
                return PowerStatus.Stopped;
            }

            var starting = 0;
            var started = 0;
            var stopping = 0;

            foreach (var instance in @group)
            {
                var powerStatus = instance.InstanceStatus == InstanceStatus.Undefined
                                      ? instance.PowerStatus
                                      : GetPowerStatusFromInstanceStatus(instance.InstanceStatus);

                switch (powerStatus)
                {
                    case PowerStatus.Started:
                        started++;
                        break;
                    case PowerStatus.Starting:
                        starting++;
                        break;
                    case PowerStatus.Stopping:
                        stopping++;
                        break;
                }
            }

            if (started >= 1)
            {
                return PowerStatus.Started;

            }

            if (starting >= 1)
            {
                return PowerStatus.Starting;
            }

            if (stopping >= 1)
            {
                return PowerStatus.Stopping;
            }

            return PowerStatus.Stopped;
        }

        /// <summary>
        /// StoppedVM maps to Stopping rather than Stopped.
        /// </summary>
        protected PowerStatus GetPowerStatusFromInstanceStatus(InstanceStatus instanceStatus)
        {
            switch (instanceStatus)
            {
                case InstanceStatus.CreatingVM:
                case InstanceStatus.StartingVM:
                case InstanceStatus.CreatingRole:
                case InstanceStatus.StartingRole:
                case InstanceStatus.Preparing:
                    return PowerStatus.Starting;

                case InstanceStatus.ReadyRole:
                    return PowerStatus.Started;

                case InstanceStatus.StoppingRole:
                case InstanceStatus.StoppingVM:
                case InstanceStatus.StoppedVM:
                    return PowerStatus.Stopping;

                default:
                    return PowerStatus.Unknown;
            }
        }

        #endregion PowerStatus Helper

        #region Method Overrides

        protected override void OnCollectionChanged(NotifyCollectionChangedEventArgs e)
        {
            base.OnCollectionChanged(e);
            // we need to listen to changes of items, for example the PowerStatus 
            // and we need to update the properties accordingly.

            if (e.NewItems != null)
            {
                foreach (var item in e.NewItems.OfType<VirtualMachine>())
                {
                    // The local copy gives each lambda its own item to add and remove the handler
                    // on.
                    var tmpItem = item;
                    _events.Subscribe(() => tmpItem.PropertyChanged += UpdateGroupProperties, () => tmpItem.PropertyChanged -= UpdateGroupProperties);
                }
            }

            if (e.OldItems != null)
            {
                foreach (var item in e.OldItems.OfType<VirtualMachine>())
                {
                    // Removed items are unsubscribed directly, while the subscription recorded in
                    // _events is still kept there.
                    item.PropertyChanged -= UpdateGroupProperties;
                }
            }

            // Runs after every collection change, so counts stay correct when machines are added
            // or removed.
            UpdateInstancesProperties();
        }

        private void UpdateGroupProperties(object sender, PropertyChangedEventArgs e)
        {
            // when some item property changes, update our derived propertycount.
            if (e.PropertyName == "PowerStatus")
            {
                // Only a PowerStatus change triggers the refresh.
                UpdateInstancesProperties();
            }
        }

        private void UpdateInstancesProperties()
        {
            OnPropertyChanged(new PropertyChangedEventArgs("RunningInstances"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsRunning"));
            OnPropertyChanged(new PropertyChangedEventArgs("IsLocked"));
            OnPropertyChanged(new PropertyChangedEventArgs("Status"));
        }

        /// <summary>
        /// Every notification, including the derived ones, is mirrored to PublicPropertyChanged
        /// after the base handling.
        /// </summary>
        protected override void OnPropertyChanged(PropertyChangedEventArgs e)
        {
            base.OnPropertyChanged(e);

            if (PublicPropertyChanged != null)
            {
                PublicPropertyChanged(this, e);
            }
        }

        #endregion

        public MamVirtualMachineGroup Clone()
        {
            // Copies Key and Price and clones each machine. Selection and attached handlers are
            // not carried over.
            var clone = new MamVirtualMachineGroup { Key = Key, Price = Price};
            foreach (var vm in this)
            {
                clone.Add(vm.Clone());
            }

            return clone;
        }

        public void Dispose()
        {
            _events.Dispose();
            // Set to null after disposal, so any later collection change throws in
            // OnCollectionChanged.
            _events = null;
        }
    }
}
