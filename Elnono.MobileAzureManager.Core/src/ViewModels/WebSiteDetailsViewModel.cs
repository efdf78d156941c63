using System;
using System.Threading.Tasks;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;
using Elnono.MobileAzureManager.Core.ErrorHandling;
using Elnono.MobileAzureManager.Core.Utils;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using static Elnono.AppFactory.Framework.Core.Dalveno;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.PresentationHints;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.AppFactory.Framework.Mvvm;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    /// <summary>
    /// Details screen for one web site. It keeps command availability in step with the site's
    /// ModelStatus, IsUpdating and HasQuickAccess, and closes itself when the site or its web space
    /// is deleted.
    /// </summary>
    public class WebSiteDetailsViewModel : MamBaseViewModel
    {
        private readonly IMvxMessenger _messenger;
        private readonly IQuickAccessService _quickAccessService;
        private string _uniqueId;
        private AzureWebSite _webSite;
        private MvxSubscriptionToken _webSiteAddedOrDeletedToken;
        private MvxSubscriptionToken _webSpaceAddedOrDeletedToken;

        /// <summary>
        /// Gets or sets the model.
        /// </summary>
        /// <value>The model.</value>
        public AzureWebSite WebSite
        {
            get { return _webSite; }
            set
            {
                // unsubscribe PropertyChanged event handler
                if (_webSite != null)
                {
                    // The handler must come off the old instance before the field is replaced.
                    // Otherwise a discarded site could keep raising command refreshes on this
                    // view-model.
                    _webSite.PropertyChanged -= OnWebSitePropertyChanged;
                }

                _webSite = value;
                // Command predicates read WebSite, so the refresh below must run after the field
                // is assigned. It runs before the new handler is attached, so it also covers a
                // null value.
                RaisePropertyChanged(() => WebSite);
                
                // refresh commands
                RaiseModePropertiesHaveChanged();

                // subscribe PropertyChanged event handler
                if (_webSite != null)
                {
                    _webSite.PropertyChanged += OnWebSitePropertyChanged;
                }
            }
        }

        /// <summary>
        /// Gets the refresh command.
        /// </summary>
        /// <value>The refresh command.</value>
        public MamCommandAsync RefreshCommand { get; protected set; }


        /// <summary>
        /// Gets or sets the start command.
        /// </summary>
        /// <value>The start command.</value>
        public MamCommandAsync StartCommand { get; protected set; }

        /// <summary>
        /// Gets or sets the stop command.
        /// </summary>
        /// <value>The stop command.</value>
        public MamCommandAsync StopCommand { get; protected set; }

        /// <summary>
        /// Gets or sets the toggle start stop website command.
        /// </summary>
        /// <value>
        /// The toggle start stop website command.
        /// </value>
        public MamCommandAsync ToggleStartStopWebSiteCommand { get; protected set; }

        /// <summary>
        /// Gets or sets the delete command.
        /// </summary>
        /// <value>The delete command.</value>
        public MamCommandAsync DeleteCommand { get; protected set; }

        /// <summary>
        /// Gets the create quick access command.
        /// </summary>
        /// <value>The create quick access command.</value>
        public MamCommandAsync CreateQuickAccessCommand { get; private set; }

        /// <summary>
        /// Gets the remove quick access command.
        /// </summary>
        /// <value>The remove quick access command.</value>
        public MamCommandAsync RemoveQuickAccessCommand { get; private set; }
        
        /// <summary>
        /// Initializes a new instance of the <see cref="WebSiteDetailsViewModel" /> class.
        /// </summary>
        /// <param name="webAppsManager">The web apps manager.</param>
        /// <param name="messenger">The messenger.</param>
        /// <param name="quickAccessService">The quick access service.</param>
        public WebSiteDetailsViewModel(IWebAppsManager webAppsManager, IMvxMessenger messenger, IQuickAccessService quickAccessService) : base(webAppsManager)
        {
            _messenger = messenger;
            _quickAccessService = quickAccessService;

            // These tokens stay alive until SaveStateToBundle disposes them. While they are held,
            // a deletion elsewhere in the app closes this screen.
            _webSiteAddedOrDeletedToken = _messenger.Subscribe<ItemAddedOrDeletedMessage<AzureWebSite>>(OnWebSiteAddedOrDeleted);
            _webSpaceAddedOrDeletedToken = _messenger.Subscribe<ItemAddedOrDeletedMessage<AzureWebSpace>>(OnWebSpaceAddedOrDeleted);

            // initialize commands
            InitializeCommands();
        }
        
        /// <summary>
        /// This is async void because the messenger expects a void callback. An exception thrown
        /// from CloseAsync here is not observed by any caller.
        /// </summary>
        private async void OnWebSpaceAddedOrDeleted(ItemAddedOrDeletedMessage<AzureWebSpace> obj)
        {
            // Every link in the chain is checked, because a message can arrive before the site or
            // its web space has been loaded.
            if (WebSite != null && WebSite.WebSpace != null && WebSite.WebSpace.Equals(obj.DeletedItem))
            {
                // delete page if web space was deleted
                await CloseAsync();
            }
        }

        private async void OnWebSiteAddedOrDeleted(ItemAddedOrDeletedMessage<AzureWebSite> obj)
        {
            if (WebSite != null && WebSite.Equals(obj.DeletedItem))
            {
                // delete page if web site was deleted
                await CloseAsync();
            }
        }

        /// <summary>
        /// Initializes the commands.
        /// </summary>
        private void InitializeCommands()
        {
            // load command
            RefreshCommand =
                new MamCommandAsync(RefreshAsync,
                                    () => Status != ViewModelStatus.Error && WebSite != null && !WebSite.IsUpdating);

            // start command
            StartCommand =
                new MamCommandAsync(StartWebsiteAsync,
                                    () => Status != ViewModelStatus.Error && WebSite != null && !WebSite.IsUpdating &&
                                          WebSite.ModelStatus == ModelStatus.Stopped);

            // stop command
            StopCommand =
                new MamCommandAsync(StopWebsiteAsync,
                                    () => Status != ViewModelStatus.Error && WebSite != null && !WebSite.IsUpdating &&
                                          WebSite.ModelStatus == ModelStatus.Started);

            // Start stop website command
            ToggleStartStopWebSiteCommand =
                new MamCommandAsync(ToggleStartStopWebSiteAsync,
                                    () => Status != ViewModelStatus.Error &&  WebSite != null && !WebSite.IsUpdating 
                                          && (WebSite.ModelStatus == ModelStatus.Started || WebSite.ModelStatus == ModelStatus.Stopped));

            // delete command
            DeleteCommand =
                new MamCommandAsync(DeleteWebsiteAsync,
                                    () => Status != ViewModelStatus.Error && WebSite != null && !WebSite.IsUpdating && (WebSite.ModelStatus == ModelStatus.Started || WebSite.ModelStatus == ModelStatus.Stopped));

            // create quick access command
            CreateQuickAccessCommand =
                new MamCommandAsync(ToggleQuickAccessAsync, () => WebSite != null && WebSite.HasQuickAccess == false, 
                    () => WebSite != null && WebSite.HasQuickAccess == false, int.MaxValue);

            // remove quick access command
            RemoveQuickAccessCommand =
                new MamCommandAsync(ToggleQuickAccessAsync, () => WebSite != null && WebSite.HasQuickAccess,
                    () => WebSite != null && WebSite.HasQuickAccess, int.MaxValue);
        }

        /// <summary>
        /// Toggles the quick access.
        /// </summary>
        private async Task ToggleQuickAccessAsync()
        {
            // toggle quick access
            await _quickAccessService.ToggleQuickAccess(WebSite);

            // refresh commands
            Dispatcher.RequestMainThreadAction(() =>
            {
                // Both commands are refreshed because one toggle flips HasQuickAccess, which
                // enables one command and disables the other. The refresh is marshalled to the
                // main thread because it drives UI state.
                CreateQuickAccessCommand.RaiseHasChanged();
                RemoveQuickAccessCommand.RaiseHasChanged();
            });
        }

        /// <summary>
        /// Initializes the view-model's view state from a <see cref="IMvxBundle" /> instance
        /// </summary>
        /// <param name="parameters">bundle</param>
        protected override async Task InitializeAsync(IMvxBundle parameters)
        {
            await ProInvoker.InvokeSafeActionOnRefuse(() =>
            {
                // Removing "quickAccess" from the bundle before going home means the entry is not
                // acted on again if this bundle is reused.
                parameters.Data.Remove("quickAccess");
                ChangePresentation(new NavigateHomePresentationHint());
            }, null);

            // A missing "uniqueId" key makes the screen unusable, so initialisation stops here
            // before anything is parsed.
            if (
                !parameters.Data.TryGetValue("uniqueId", out _uniqueId))
            {
                throw new ArgumentNullException("uniqueId is null or empty");
            }
            // A placeholder built only from the parsed id is set before the fetch, so the commands
            // and bindings have a non-null model while loading. It is replaced at line 225 when
            // the full site arrives, and the setter moves the PropertyChanged handler to the new
            // instance.
            WebSite = new AzureWebSite(UniqueId.Parse<WebSiteDto>(_uniqueId), null);


            try
            {
                using (new UseFullScreenLoading(this))
                {
                    WebSite = await WebAppsManager.GetWebSiteAsync(_uniqueId);
                }
            }
            catch (AppException appException)
            {
                await MessageDialog.ShowAsync(appException.UserMessage);

                // On NotFound the pin is removed by _uniqueId rather than through WebSite, because
                // WebSite may still be the placeholder from line 218.
                var dataException = appException as DataException;
                if (dataException != null && dataException.Failure == DataFailure.NotFound)
                {
                    // remove quick access if web site doesn't exist anymore
                    await _quickAccessService.RemoveQuickAccess(_uniqueId);

                    // close view
                    await CloseAsync();
                }
                else if (appException is SubscriptionNotActiveException)
                {
                    // navigate to home page and show subscriptions
                    ChangePresentation(new NavigateHomePresentationHint());
                }
            }
        }

        /// <summary>
        /// Close the view-model. This method is the counter part of <see cref="M:Elnono.MobileAzureManager.Core.ViewModels.MamBaseViewModel.InitializeAsync(Cirrious.MvvmCross.ViewModels.IMvxBundle)" />. 
        /// Override this method implement releasing or finalization.
        /// </summary>
        protected override async Task CloseAsync()
        {
            // Detaching here keeps the site model from holding this view-model after the screen
            // closes. The message tokens are not released here.
            if (WebSite != null)
            {
                // unsubscribe PropertyChanged event handler
                WebSite.PropertyChanged -= OnWebSitePropertyChanged;
            }
            await base.CloseAsync();
        }

        /// <summary>
        /// Saves the view-model's state into a <see cref="T:IMvxBundle" /> instance
        /// </summary>
        /// <param name="state">state</param>
        protected override void SaveStateToBundle(IMvxBundle state)
        {
            // unsubscribe PropertyChanged event handler
            if (_webSite != null)
            {
                // Saving state detaches both the model handler and the message subscriptions.
                // After this point the screen no longer reacts to deletions or status changes.
                _webSite.PropertyChanged -= OnWebSitePropertyChanged;
            }

            // unsubscribe messages
            if (_webSiteAddedOrDeletedToken != null)
            {
                _webSiteAddedOrDeletedToken.Dispose();
                // Nulling the field after Dispose keeps a repeated save from disposing the same
                // token twice.
                _webSiteAddedOrDeletedToken = null;
            }
            // unsubscribe messages
            if (_webSpaceAddedOrDeletedToken != null)
            {
                _webSpaceAddedOrDeletedToken.Dispose();
                _webSpaceAddedOrDeletedToken = null;
            }
            base.SaveStateToBundle(state);
        }


        /// <summary>
        /// Toggles the start stop website.
        /// </summary>
        private async Task ToggleStartStopWebSiteAsync()
        {
            if (WebSite == null)
            {
                return;
            }

            // Any status other than Started or Stopped falls through and does nothing. The
            // command's predicate normally blocks those states anyway.
            switch (WebSite.ModelStatus)
            {
                case ModelStatus.Started:
                    await StopWebsiteAsync();
                    break;
                case ModelStatus.Stopped:
                    await StartWebsiteAsync();
                    break;
            }
        }

        /// <summary>
        /// Stops the website.
        /// </summary>
        private async Task StopWebsiteAsync()
        {
            // The loading overlay is disposed even if the call throws, so a failed stop does not
            // leave the screen blocked.
            using (new UseFullScreenLoading(this))
            {
                await WebAppsManager.StopWebSiteAsync(WebSite);
            }
        }

        /// <summary>
        /// Starts the website.
        /// </summary>
        private async Task StartWebsiteAsync()
        {
            using (new UseFullScreenLoading(this))
            {
                await WebAppsManager.StartWebSiteAsync(WebSite);
            }
        }

        /// <summary>
        /// Refreshes the website.
        /// </summary>
        private async Task RefreshAsync()
        {
            using (new UseFullScreenLoading(this))
            {
                await WebAppsManager.UpdateWebSiteAsync(WebSite);
            }
        }

        private void OnWebSitePropertyChanged(object sender, System.ComponentModel.PropertyChangedEventArgs e)
        {
            // Only these two properties appear in the command predicates, so other changes skip
            // the refresh of all seven commands.
            if (e.PropertyName == "ModelStatus" || e.PropertyName == "IsUpdating")
            {
                RaiseModePropertiesHaveChanged();
            }
        }

        /// <summary>
        /// This is called from the WebSite setter, so it depends on every command having been
        /// created by InitializeCommands first.
        /// </summary>
        private void RaiseModePropertiesHaveChanged()
        {
            StopCommand.RaiseHasChanged();
            StartCommand.RaiseHasChanged();
            RefreshCommand.RaiseHasChanged();
            ToggleStartStopWebSiteCommand.RaiseHasChanged();
            DeleteCommand.RaiseHasChanged();
            CreateQuickAccessCommand.RaiseHasChanged();
            RemoveQuickAccessCommand.RaiseHasChanged();
        }

        /// <summary>
        /// Every predicate except the quick access ones tests Status, so a status change must
        /// re-evaluate all commands.
        /// </summary>
        protected override void OnStatusChanged(ViewModelStatus oldStatus, ViewModelStatus newStatus)
        {
            RaiseModePropertiesHaveChanged();
        }

        /// <summary>
        /// Deletes the website.
        /// </summary>
        private async Task DeleteWebsiteAsync()
        {
            // Confirmation is asked before the loading overlay is shown, so the dialog is not
            // covered by it.
            if (await ConfirmDeletionAsync())
            {
                using (new UseFullScreenLoading(this))
                {
                    await WebAppsManager.DeleteWebSiteAsync(WebSite);
                }
            }
        }

        /// <summary>
        /// Confirms the deletion asynchronous.
        /// </summary>
        private static async Task<bool> ConfirmDeletionAsync()
        {
            // The dialog reports its choice through the callback. Cancelling, or a callback that
            // never fires, leaves this false, so the delete does not proceed.
            var confirmed = false;
            await MessageDialog.ShowConfirmDialogAsync(CoreStrings.UserMessage_DeleteWebApp_Message_Titel, 
                CoreStrings.UserMessage_DeleteWebApp_Message_Singular, 
                CoreStrings.Global_Delete, 
                CoreStrings.Global_Cancel, b => { confirmed = b; return Task.FromResult<Task>(null); });
            return confirmed;
        }
    }
}
