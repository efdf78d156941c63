/*
 * Base view model for the app's screens. It tracks the user's purchase status, reacts to app-wide
 * messenger messages, and wraps navigation with logging, tracking and a loading status. The
 * constructor subscribes to three message types. UnsubscribeMessages, called from SaveStateAsync
 * and Close, disposes those subscriptions and nulls them, and Start re-subscribes any that are
 * null, so the view model can go through that cycle more than once. The purchase status is loaded
 * into a private field by InitializeVersionsAsync, both at Start and whenever a license message
 * arrives. The pro, trial and buy-button properties are computed from that field on every read.
 */
using Elnono.AppFactory.Framework.Core.Diagnostics;
using System;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Analytics;
using Elnono.MobileAzureManager.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.MobileAzureManager.Core.PresentationHints;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.MobileAzureManager.Core.Messages;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public abstract class MamViewModel : BaseViewModel
    {
        /// <summary>
        /// Used both for the subscriptions made here and for publishing LicenseChangedMessage after
        /// a successful restore.
        /// </summary>
        public IMvxMessenger Messenger { get; set; }
        protected IDataService DataService { get; set; }
        protected IExtendedPurchaseService PurchaseService { get; set; }

        public ICommand PurchaseProVersionCommand { get; set; }
        public ICommand PurchaseProVersionWithoutDialogCommand { get; set; }
        public InvokerCommandAsync RestorePurchaseCommand { get; set; }

        public bool IsStatusChangeOnNavigationDisabled { get; set; }

        private bool _isProVersion;
        /// <summary>
        /// Computed from the cached status on each read. It is refreshed only when
        /// InitializeVersionsAsync raises its change notification.
        /// </summary>
        public bool IsProVersion
        {
            get { return PurchaseService.IsProStatus(_purchaseStatus); }
        }

        private bool _isTrialPeriod;
        public bool IsTrialPeriod
        {
            get { return _purchaseStatus == PurchaseStatus.Trial; }
        }

        private int _trialPeriodDaysLeft;
        public int TrialPeriodDaysLeft
        {
            get { return _trialPeriodDaysLeft; }
            // Raises a change notification only when the value actually differs, so repeated
            // status loads with the same day count notify nothing.
            protected set
            {
                if (_trialPeriodDaysLeft == value)
                    return;

                _trialPeriodDaysLeft = value;
                RaisePropertyChanged(() => TrialPeriodDaysLeft);
            }
        }

        /// <summary>
        /// True for every status except Pro, ProVoucher and ProVoucherCustom. A trial user
        /// therefore still sees the buy option.
        /// </summary>
        public bool IsBuyProVersionVisible
        {
            get
            {
                return _purchaseStatus != PurchaseStatus.Pro
                       && (_purchaseStatus != PurchaseStatus.ProVoucher && _purchaseStatus != PurchaseStatus.ProVoucherCustom);
            }
        }

        /// <summary>
        /// The subscriptions are made here as well as in Start, because Start only fills tokens
        /// that are still null.
        /// </summary>
        protected MamViewModel(IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger)
        {
            Messenger = messenger;
            PurchaseService = purchaseService;
            DataService = dataService;
            PurchaseProVersionCommand = new InvokerCommandAsync(async () => await PurchaseProVersionAsync());
            PurchaseProVersionWithoutDialogCommand = new InvokerCommandAsync(async () => await PurchaseProVersionAsync(false));
            RestorePurchaseCommand = new InvokerCommandAsync(RestorePurchasesAsync);
            InitializeMessengerToken();
            // Slot 0 holds the init parameters and slot 1 holds the reload state. Either stays
            // null if the matching callback never ran.
            _state = new IMvxBundle[2];
        }

        /// <summary>
        /// A successful restore is broadcast as ProVersionBought, so every subscribed view model
        /// reloads its status through OnLicenseChangedMessageReceived. A failure only shows a
        /// dialog.
        /// </summary>
        private async Task RestorePurchasesAsync()
        {
            var restored = await PurchaseService.RestoreAsync();
            if (restored)
            {
                Messenger.Publish(new LicenseChangedMessage(this, LicenseChangedMessageType.ProVersionBought));
            }
            else
            {
                await Dalveno.MessageDialog.ShowAsync(CoreStrings.UserMessage_PurchaseRestoreFailure_Message);
            }
        }

        private IMvxBundle[] _state;

        /// <summary>
        /// Returns a shallow copy of the array, so callers can read both bundles but cannot replace
        /// the entries this instance keeps.
        /// </summary>
        public IMvxBundle[] GetBundleParameter()
        {
            return (IMvxBundle[])_state.Clone();
        }

        protected override void InitFromBundle(IMvxBundle parameters)
        {
            _state[0] = parameters;
            base.InitFromBundle(parameters);
        }

        protected override void ReloadFromBundle(IMvxBundle state)
        {
            _state[1] = state;
            base.ReloadFromBundle(state);
        }

        #region Messenger

        private MvxSubscriptionToken _newCertificateImportedBaseToken;
        private MvxSubscriptionToken _certificateGotDeletedBaseToken;
        private MvxSubscriptionToken _proVersionUnlockedBaseToken;

        /// <summary>
        /// Only the first token is disposed before resubscribing; the other two are overwritten
        /// directly.
        /// </summary>
        private void InitializeMessengerToken()
        {
            if (_newCertificateImportedBaseToken != null)
                _newCertificateImportedBaseToken.Dispose();
            _newCertificateImportedBaseToken = Messenger.Subscribe<NewCertificateImportedMessage>(OnNewCertificateImportedMessageReceived);
            _certificateGotDeletedBaseToken = Messenger.Subscribe<CertificateGotRemovedMessage>(OnCertificateGotRemovedMessageReceived);
            _proVersionUnlockedBaseToken = Messenger.Subscribe<LicenseChangedMessage>(OnLicenseChangedMessageReceived);
        }

        /// <summary>
        /// Re-subscribes after an earlier UnsubscribeMessages. The status load runs on the thread
        /// pool without being awaited, so base.Start and the bindings can run before the purchase
        /// properties are up to date.
        /// </summary>
        public override void Start()
        {
            Dalveno.Logger.LogInformation("{0} => Start", GetType().Name);
            RestoreMvxMessengerToken();
            Task.Run(async () =>
                {
                    await InitializeVersionsAsync();
                    await CheckSpecialOffersAsync();
                });
            base.Start();
        }

        /// <summary>
        /// Each token is checked separately, so a subscription that is still live is not
        /// duplicated.
        /// </summary>
        private void RestoreMvxMessengerToken()
        {
            if (_newCertificateImportedBaseToken == null)
                _newCertificateImportedBaseToken = Messenger.Subscribe<NewCertificateImportedMessage>(OnNewCertificateImportedMessageReceived);
            if (_certificateGotDeletedBaseToken == null)
                _certificateGotDeletedBaseToken = Messenger.Subscribe<CertificateGotRemovedMessage>(OnCertificateGotRemovedMessageReceived);
            if (_proVersionUnlockedBaseToken == null)
                _proVersionUnlockedBaseToken = Messenger.Subscribe<LicenseChangedMessage>(OnLicenseChangedMessageReceived);
        }

        protected virtual async Task CheckSpecialOffersAsync()
        {
            // Stop if user owns the pro version already
            if (IsProVersion && !IsTrialPeriod)
                return;
            if(DateTime.Now > new DateTime(2014, 12, 31))
                return;
        }

        protected virtual void OnLicenseChangedMessageReceived(LicenseChangedMessage message)
        {
            InitializeVersionsAsync();
        }

        private PurchaseStatus _purchaseStatus;
        /// <summary>
        /// The derived properties are notified only after the status field is set. The trial day
        /// count is fetched only for a Trial status, and is 0 otherwise. For example, Pro gives
        /// TrialPeriodDaysLeft 0 and IsBuyProVersionVisible false.
        /// </summary>
        protected virtual async Task InitializeVersionsAsync()
        {
            _purchaseStatus = await PurchaseService.GetPurchaseStatusAsync();
            RaisePropertyChanged(() => IsProVersion);
            RaisePropertyChanged(() => IsTrialPeriod);
            TrialPeriodDaysLeft = _purchaseStatus == PurchaseStatus.Trial ? await PurchaseService.TrialPeriodDaysLeftAsync() : 0;
            RaisePropertyChanged(() => IsBuyProVersionVisible);
        }

        /// <summary>
        /// A certificate change sends the user back to the home screen from any derived view model
        /// that does not override this.
        /// </summary>
        protected virtual void OnCertificateGotRemovedMessageReceived(CertificateGotRemovedMessage message)
        {
            ChangePresentation(new NavigateHomePresentationHint());
        }

        protected virtual void OnNewCertificateImportedMessageReceived(NewCertificateImportedMessage message)
        {
            ChangePresentation(new NavigateHomePresentationHint());
        }

        /// <summary>
        /// By default the purchase goes through the prompt dialog. With false, the store purchase
        /// of the pro product is requested directly through Invoker.InvokeSafe.
        /// </summary>
        public async Task PurchaseProVersionAsync(bool showMessageDialog = true)
        {
            Dalveno.Logger.LogInformation("{0}.PurchaseProVersion => showMessageDialog={1}", GetType().Name, showMessageDialog);
            if (showMessageDialog)
                await ProInvoker.PromptPurchaseOnDefaultVersion();
            else
                await Invoker.InvokeSafe(() => PurchaseService.RequestProductPurchaseAsync(MamProductKeys.ProVersion));
        }

        #endregion

        #region Navigation

        /// <summary>
        /// Status is set back to Standby after the background navigation call even when
        /// IsStatusChangeOnNavigationDisabled prevented the switch to Loading.
        /// </summary>
        protected override async Task ShowViewModelAsync<TViewModel>(object parameter = null)
        {
            Dalveno.Logger.LogInformation("{0} => navigate to {1}", GetType().Name, typeof(TViewModel).Name);
            TrackingHelper.TrackViewModelNavigation(GetType(), typeof(TViewModel));
            
            if (!IsStatusChangeOnNavigationDisabled)
                Status = ViewModelStatus.Loading;
            await Task.Run(() => ShowViewModel<TViewModel>(parameter));
            Status = ViewModelStatus.Standby;
        }

        /// <summary>
        /// Dropping the subscriptions here means a view model whose state was saved stops reacting
        /// to messages until Start runs again.
        /// </summary>
        protected override Task SaveStateAsync(IMvxBundle state)
        {
            UnsubscribeMessages();
            return base.SaveStateAsync(state);
        }

        #endregion

        #region Helpers

        private const string AmpEscape = "MAMAMPERSANDESCAPE";
        private const string EqualEscape = "MAMEQUALSIGNESCAPE";
        private const string QuestEscape = "MAMQUESTIONMARKESCAPE";
        /// <summary>
        /// Replaces the three query-string separators with marker words, "?" first. For example,
        /// "a=b&amp;c" becomes "aMAMEQUALSIGNESCAPEbMAMAMPERSANDESCAPEc". Unescape maps the markers
        /// back, and both methods pass null through unchanged.
        /// </summary>
        public string Escape(string value)
        {
            return value == null ? null : value.Replace("?", QuestEscape).Replace("=", EqualEscape).Replace("&", AmpEscape);
        }

        public string Unescape(string value)
        {
            return value == null ? null : value.Replace(QuestEscape, "?").Replace(EqualEscape, "=").Replace(AmpEscape, "&");
        }

        /// <summary>
        /// For any non-null exception this always throws TileNavigationException with a user
        /// message. The finally block starts navigation home before that exception leaves the
        /// method.
        /// </summary>
        protected void HandleInitializeException(Exception exception)
        {
            if (exception == null)
                return;
            try
            {
                throw new TileNavigationException(CoreStrings.UserMessage_TileNavigationError_Message);
            }
            finally
            {
                ChangePresentation(new NavigateHomePresentationHint());
            }
        }

        /// <summary>
        /// Removes this instance's subscriptions and then requests that the given view model be
        /// closed. The tracking records the closed view model's type, not this one's.
        /// </summary>
        public bool Close(IMvxViewModel viewModel)
        {
            UnsubscribeMessages();
            TrackingHelper.TrackViewModelClose(viewModel.GetType());
            return ChangePresentation(new MvxClosePresentationHint(viewModel));
        }

        protected override async Task CloseAsync()
        {
            TrackingHelper.TrackViewModelClose(GetType());
            await base.CloseAsync();
        }

        /// <summary>
        /// Each token is set to null after disposal so that RestoreMvxMessengerToken can subscribe
        /// again. Events is disposed as well.
        /// </summary>
        public virtual void UnsubscribeMessages()
        {
            if (_newCertificateImportedBaseToken != null)
            {
                _newCertificateImportedBaseToken.Dispose();
                _newCertificateImportedBaseToken = null;
            }
            if (_certificateGotDeletedBaseToken != null)
            {
                _certificateGotDeletedBaseToken.Dispose();
                _certificateGotDeletedBaseToken = null;
            }
            if (_proVersionUnlockedBaseToken != null)
            {
                _proVersionUnlockedBaseToken.Dispose();
                _proVersionUnlockedBaseToken = null;
            }
            Events.Dispose();
        }

        protected EventManager Events = new EventManager();

        #endregion
    }
}
