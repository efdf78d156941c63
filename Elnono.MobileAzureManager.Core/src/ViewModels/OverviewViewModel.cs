/*
 * Loads subscriptions through the data service, keeps only the active and unlocked ones, and
 * exposes them for an overview screen, with a combined "all subscriptions" entry in front when
 * there are two or more. Navigation commands open other view models, and four of them first check
 * that an active subscription exists, showing a message otherwise. Data is refreshed when the view
 * model initializes and whenever a certificate-removed or certificate-imported message arrives.
 * Communication failures during loading are turned into the NoConnectionToAzureAvailable flag plus
 * a dialog. Setters that affect the refresh command's availability call UpdateCanExecute, which
 * raises CanExecuteChanged on the main thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Core.Resources;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Services;
using System.Collections.ObjectModel;
using CoreStrings = Elnono.MobileAzureManager.Core.Resources.CoreStrings;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public class OverviewViewModel : MamViewModel
    {
        private readonly IPublishSettingsService _publishSettingsService;
        private readonly IWebAppsManager _webAppsManager;

        private int _numberOfVirtualMachines;
        private int _numberOfVirtualMachinesInUse;
        private int _numberOfCloudServicesInUse;
        private Subscription _selectedSubscription;
        private ObservableCollection<Subscription> _subscriptions;
        private bool _hasNoneOrOnlyInactiveSubscriptions;
        private bool _noConnectionToAzureAvailable;
        private TimeSpan _trialTimeLeft;
        /// <summary>
        /// The token is kept in a field because the MvvmCross messenger holds subscribers weakly by
        /// default, so the subscription lasts only as long as this reference.
        /// </summary>
        private MvxSubscriptionToken _noConnectionToken;

        public EventHandler TrialPeriodStarted;

        public OverviewViewModel(
            IDataService dataService, 
            IExtendedPurchaseService purchaseService, 
            IMvxMessenger messenger,
            IPublishSettingsService publishSettingsService,
            IWebAppsManager webAppsManager
            )
            : base(dataService, purchaseService, messenger)
        {
            _publishSettingsService = publishSettingsService;
            _webAppsManager = webAppsManager;

            ShowSubscriptionViewCommand = new InvokerCommandAsync<string>(ShowSubscriptionViewAsync);
            ShowCloudServicesCommand = new InvokerCommandAsync(ShowCloudServicesViewAsync);
            ShowVirtualMachinesCommand = new InvokerCommandAsync(ShowVirtualMachinesAsync);
            ShowAboutViewCommand = new InvokerCommandAsync(ShowAboutViewAsync);
            ShowGroupViewCommand = new ProInvokerCommandAsync(ShowGroupViewAsync);
            ShowWebAppsViewCommand = new ProInvokerCommandAsync(ShowWebAppsViewAsync);
            AddSubscriptionCommand = new InvokerCommandAsync(AddSubsciptionAsync);
            // CanExecute is false only when Subscriptions is an empty collection and both status
            // flags are false, which is the state right after construction; once a load has
            // finished it turns true because there are subscriptions, none usable or no
            // connection.
            RefreshSubscriptionsCommand = new InvokerCommandAsync(async () => { await RefreshDataAsync(true); }, () => Subscriptions == null || Subscriptions.Count > 0 || HasNoneOrOnlyInactiveSubscriptions || NoConnectionToAzureAvailable);

            // This assignment must stay after the commands are created, because the setter runs
            // UpdateCanExecute, which casts and uses RefreshSubscriptionsCommand.
            Subscriptions = new ObservableCollection<Subscription>();

            _noConnectionToken = Messenger.Subscribe<NoConnectionMessage>(OnNoConnectionMessageReceived);
        }

        public ICommand ShowGroupViewCommand { get; set; }

        public ICommand ShowWebAppsViewCommand { get; set; }

        public ICommand ShowSubscriptionViewCommand { get; set; }
        public ICommand ShowCloudServicesCommand { get; set; }
        public ICommand ShowVirtualMachinesCommand { get; set; }
        public ICommand ShowAboutViewCommand { get; set; }
        public ICommand AddSubscriptionCommand { get; private set; }
        public ICommand RefreshSubscriptionsCommand { get; private set; }

        public ObservableCollection<Subscription> Subscriptions
        {
            get
            {
                return _subscriptions;
            }
            private set
            {
                _subscriptions = value;
                RaisePropertyChanged(() => Subscriptions);
                RaisePropertyChanged(() => SubscriptionsWithTotal);

                // A previous selection is kept only when the new list with total still contains
                // it; otherwise the first entry is chosen, which is the combined entry for two or
                // more subscriptions, the single subscription for one, and null for an empty list.
                if (SelectedSubscription == null || !SubscriptionsWithTotal.Contains(SelectedSubscription))
                {
                    SelectedSubscription = SubscriptionsWithTotal.FirstOrDefault();
                }

                RaisePropertyChanged(() => NumberOfCloudServices);
                UpdateCanExecute();
            }
        }

        /// <summary>
        /// Recomputed on every read, but GetSubscriptionsWithTotal returns its cached list while
        /// the subscriptions behind it are unchanged, so repeated reads normally yield the same
        /// instance.
        /// </summary>
        public IList<Subscription> SubscriptionsWithTotal { get { return GetSubscriptionsWithTotal(Subscriptions); } }

        public Subscription SelectedSubscription
        {
            get
            {
                return _selectedSubscription;
            }
            set
            {
                _selectedSubscription = value;
                RaisePropertyChanged(() => SelectedSubscription);
            }
        }

        public TimeSpan TrialTimeLeft
        {
            get
            {
                return _trialTimeLeft;
            }
            set
            {
                _trialTimeLeft = value;
                RaisePropertyChanged(() => TrialTimeLeft);
            }
        }

        public int NumberOfVirtualMachines
        {
            get
            {
                return _numberOfVirtualMachines;
            }
            set
            {
                _numberOfVirtualMachines = value;
                RaisePropertyChanged(() => NumberOfVirtualMachines);
            }
        }

        /// <summary>
        /// Derived with no backing field; its change notification is raised by the Subscriptions
        /// setter. Subscriptions with null CloudServices count as zero, so lists of 3 and null give
        /// 3.
        /// </summary>
        public int NumberOfCloudServices
        {
            get
            {
                if (_subscriptions == null) return 0;

                return _subscriptions.Sum(subscription => subscription.CloudServices != null ? subscription.CloudServices.Count : 0);

            }
        }

        public int NumberOfVirtualMachinesInUse
        {
            get
            {
                return _numberOfVirtualMachinesInUse;
            }
            set
            {
                _numberOfVirtualMachinesInUse = value;
                RaisePropertyChanged(() => NumberOfVirtualMachinesInUse);
            }
        }

        public int NumberOfCloudServicesInUse
        {
            get
            {
                return _numberOfCloudServicesInUse;
            }
            set
            {
                _numberOfCloudServicesInUse = value;
                RaisePropertyChanged(() => NumberOfCloudServicesInUse);
            }
        }

        public bool HasNoneOrOnlyInactiveSubscriptions
        {
            get
            {
                return _hasNoneOrOnlyInactiveSubscriptions;
            }
            set
            {
                _hasNoneOrOnlyInactiveSubscriptions = value;
                RaisePropertyChanged(() => HasNoneOrOnlyInactiveSubscriptions);
                // This flag is one of the inputs to the refresh command's CanExecute, so the
                // command has to be re-evaluated.
                UpdateCanExecute();
            }
        }

        public bool NoConnectionToAzureAvailable
        {
            get
            {
                return _noConnectionToAzureAvailable;
            }
            set
            {
                _noConnectionToAzureAvailable = value;
                RaisePropertyChanged(() => NoConnectionToAzureAvailable);
                UpdateCanExecute();
            }
        }

        /// <summary>
        /// The flag stays set until LoadSubscriptions clears it at the start of the next load or
        /// HandleCommunicationErrors hits its default branch.
        /// </summary>
        private void OnNoConnectionMessageReceived(NoConnectionMessage obj)
        {
            NoConnectionToAzureAvailable = true;
        }


        private async Task ShowGroupViewAsync()
        {
            // Subscriptions only ever holds active entries (see LoadSubscriptions), so this check
            // is true exactly when the list is non-empty; the same pattern gates the virtual
            // machine, cloud service and web app views.
            if (Subscriptions.Any(s => s.Status.Equals(SubscriptionStatus.Active)))
            {
                await ShowViewModelAsync<GroupsViewModel>();
            }
            else
            {
                await Dalveno.MessageDialog.ShowAsync(CoreStrings.UserMessage_NoActiveSubscription_CanNotShowGroups_Message);
            }
        }

        private async Task AddSubsciptionAsync()
        {
            await _publishSettingsService.StartNewCertificateImportProcedure();
        }

        private async Task ShowVirtualMachinesAsync()
        {
            if (Subscriptions.Any(s => s.Status.Equals(SubscriptionStatus.Active)))
            {
                await ShowViewModelAsync<VirtualMachinesViewModel>();
            }
            else
            {
                await Dalveno.MessageDialog.ShowAsync(CoreStrings.UserMessage_NoActiveSubscription_CanNotShowVMs_Message);
            }
        }

        private async Task ShowCloudServicesViewAsync()
        {
            if (Subscriptions.Any(s => s.Status.Equals(SubscriptionStatus.Active)))
            {
                await ShowViewModelAsync<CloudServicesViewModel>();
            }
            else
            {
                await Dalveno.MessageDialog.ShowAsync(CoreStrings.UserMessage_NoActiveSubscription_CanNotShowCS_Message);
            }
        }

        private async Task ShowWebAppsViewAsync()
        {
            if (Subscriptions.Any(s => s.Status.Equals(SubscriptionStatus.Active)))
            {
                await ShowViewModelAsync<WebSitesListViewModel>();
            }
            else
            {
                await Dalveno.MessageDialog.ShowAsync(CoreStrings.UserMessage_NoActiveSubscription_CanNotShowWebApps_Message);
            }
        }

        private async Task ShowAboutViewAsync()
        {
            await ShowViewModelAsync<AboutViewModel>();
        }

        private async Task ShowSubscriptionViewAsync(string command = null)
        {
            await ShowViewModelAsync<SubscriptionsViewModel>();
        }

        /// <summary>
        /// Status is Ready while the one-time tracking hint is awaited, then Busy for the initial
        /// load, which is not forced; RefreshDataAsync sets Ready again when it finishes.
        /// </summary>
        protected async override Task InitializeAsync(IMvxBundle parameters)
        {
            Status = ViewModelStatus.Ready;

            await Dalveno.Tracker.ShowOneTimeTrackingHint();

            Status = ViewModelStatus.Busy;

            await RefreshDataAsync(false);
        }

        /// <summary>
        /// An async void message handler; the refresh passes true for forceRefresh, unlike the
        /// initial load.
        /// </summary>
        protected async override void OnCertificateGotRemovedMessageReceived(CertificateGotRemovedMessage message)
        {
            Dalveno.Logger.LogVerbose("OverviewViewModel: CertificateGotRemovedMessageReceived - Message-subscription triggered. Will refresh subscriptions now...");
            await RefreshDataAsync(true);
        }

        protected async override void OnNewCertificateImportedMessageReceived(NewCertificateImportedMessage message)
        {
            Dalveno.Logger.LogVerbose("OverviewViewModel: OnNewCertificateImportedMessageReceived - Message-subscription triggered. Will refresh subscriptions now...");
            await RefreshDataAsync(true);
        }

        /// <summary>
        /// Busy is set before the load and Ready after InvokeSafe returns, with
        /// HandleCommunicationErrors given as the callback for exceptions thrown by
        /// LoadSubscriptions.
        /// </summary>
        private async Task RefreshDataAsync(bool forceRefresh)
        {
            Status = ViewModelStatus.Busy;
            //1. Subscriptions

            await Invoker.InvokeSafe(() => LoadSubscriptions(forceRefresh), HandleCommunicationErrors);

            Status = ViewModelStatus.Ready;
        }

        protected async Task<bool> HandleCommunicationErrors(Exception exception)
        {
            // Only one level of AggregateException is unwrapped, taking its InnerException.
            if (exception is AggregateException)
            {
                exception = exception.InnerException;
            }

            var taskEx = exception as CommunicationException;

            // Returns false for anything that is not a CommunicationException, and true after
            // showing a dialog for one that is.
            if (taskEx == null)
            {
                return false;
            }

            switch (taskEx.Failure)
            {
                // These three failure kinds mark Azure as unreachable and show the generic service
                // message; any other failure clears the flag and shows the exception's own user
                // message.
                case CommunicationFailure.ConnectionServiceNotAvailable:
                case CommunicationFailure.ServiceNotAvailable:
                case CommunicationFailure.ExternalResourceNotAvailable:
                    NoConnectionToAzureAvailable = true;
                    await Dalveno.MessageDialog.ShowAsync(CoreErrorMessages.Communication_ServiceNotAvailable);
                    break;
                default:
                    NoConnectionToAzureAvailable = false;
                    await Dalveno.MessageDialog.ShowAsync(taskEx.UserMessage);
                    break;
            }

            return true;
        }

        private async Task LoadSubscriptions(bool forceRefresh)
        {
            // Cleared before the call so that a successful load removes an earlier no-connection
            // state; a failure during the call can set it again through HandleCommunicationErrors.
            NoConnectionToAzureAvailable = false;

            var subscriptions = await DataService.GetUnlockedSubscriptionsAsync(forceRefresh);

            // Replacing the whole collection runs the Subscriptions setter, which resets the
            // selection if needed and notifies the derived properties.
            Subscriptions = new ObservableCollection<Subscription>(subscriptions.Where(s => s.Status == SubscriptionStatus.Active && !s.LockedFromUsage));
            // Example: three subscriptions returned, one active but locked from usage and two
            // inactive, leave Subscriptions empty and set this flag to true; an empty result sets
            // it as well.
            HasNoneOrOnlyInactiveSubscriptions = subscriptions.Count == 0 || (subscriptions.Count > 0 && Subscriptions.Count == 0);
            UpdateCanExecute();
        }

        private List<Subscription> _subscriptionsWithTotal;

        /// <summary>
        /// Inserts a synthetic first entry whose usage figures are sums over all given
        /// subscriptions, and caches the result in _subscriptionsWithTotal.
        /// </summary>
        private IList<Subscription> GetSubscriptionsWithTotal(IList<Subscription> subscriptions)
        {
            // With zero or one subscription no combined entry is added and the input list itself
            // is returned.
            if (subscriptions == null || subscriptions.Count < 2)
            {
                return subscriptions;
            }

            // The cached list is reused while it holds the same subscriptions after its combined
            // entry, so the selection stays on the same instances until Subscriptions is replaced.
            if (_subscriptionsWithTotal != null && _subscriptionsWithTotal.Any() && _subscriptionsWithTotal.Skip(1).SequenceEqual(subscriptions))
            {
                return _subscriptionsWithTotal;
            }

            // Example: core usage of 4 of 20 and 6 of 20 becomes a combined entry of 10 of 40; a
            // null usage object adds 0 to both figures. The entry gets only a name and the three
            // usages, and it is not added to Subscriptions, so NumberOfCloudServices does not
            // count it.
            _subscriptionsWithTotal = new List<Subscription>(subscriptions);
            _subscriptionsWithTotal.Insert(0, new Subscription
            {
                Name = CoreStrings.View_Overview_Label_AllSubscriptions,
                CoreUsage = new ResourceUsage
                {
                    Current = subscriptions.Sum(subscription => subscription.CoreUsage != null ? subscription.CoreUsage.Current : 0), 
                    Max = subscriptions.Sum(subscription => subscription.CoreUsage != null ? subscription.CoreUsage.Max : 0)
                },
                HostedServiceUsage = new ResourceUsage
                {
                    Current = subscriptions.Sum(subscription => subscription.HostedServiceUsage != null ? subscription.HostedServiceUsage.Current : 0),
                    Max = subscriptions.Sum(subscription => subscription.HostedServiceUsage != null ? subscription.HostedServiceUsage.Max : 0)
                },
                StorageAccountUsage = new ResourceUsage
                {
                    Current = subscriptions.Sum(subscription => subscription.StorageAccountUsage != null ? subscription.StorageAccountUsage.Current : 0),
                    Max = subscriptions.Sum(subscription => subscription.StorageAccountUsage != null ? subscription.StorageAccountUsage.Max : 0)
                }
            });
            return _subscriptionsWithTotal;
        }

        /// <summary>
        /// The cast relies on RefreshSubscriptionsCommand having been created as an
        /// InvokerCommandAsync in the constructor; the work is marshalled to the main thread, and a
        /// property change is also raised for the command itself.
        /// </summary>
        private void UpdateCanExecute()
        {
            InvokeOnMainThread(() =>
            {
                ((InvokerCommandAsync) RefreshSubscriptionsCommand).RaiseCanExecuteChanged();
                RaisePropertyChanged(() => RefreshSubscriptionsCommand);
            });
        }
    }
}
