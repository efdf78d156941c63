/*
 * Keeps a grouped, sortable list of web sites in step with a web apps manager and drives which
 * commands are usable in each list mode. InitializeAsync loads the sites into a cached list and
 * builds the groups. Messenger add/delete messages for sites or web spaces then change that list,
 * and every change rebuilds WebSiteGroups from the current sort field. Every command's predicates
 * read CurrentMode and IsPageLoading. Entering and leaving Selection mode clears SelectedWebSites
 * and attaches or detaches the handler that refreshes group check state and command availability.
 */
using System;
using System.Collections.Generic;
using System.Collections.ObjectModel;
using System.Collections.Specialized;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Threading.Tasks;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Provider;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.PresentationHints;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.MobileAzureManager.Core.Utils;
using Elnono.MobileAzureManager.Core.Assist;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public class WebSitesListViewModel : MamMultiModeViewModel<WebSitesListViewModelMode>
    {
        /// <summary>
        /// Settings key under which the chosen sort field is stored as its enum name; it is read
        /// once in the constructor and written on every Sort.
        /// </summary>
        private const string SortedBySettingsKey = "WebSitesListViewModel.SortedBy";
        private readonly ISettingsProvider _settingsProvider;
        private readonly IMvxMessenger _messenger;
        /// <summary>
        /// The subscription tokens are kept in fields because the MvvmCross messenger subscribes
        /// weakly by default, and a dropped token can end the subscription.
        /// </summary>
        private MvxSubscriptionToken _webSiteAddedOrDeletedToken;
        private MvxSubscriptionToken _webSpaceAddedOrDeletedToken;
        /// <summary>
        /// Flat source list of all loaded sites; it stays null until InitWebSitesAsync runs, and
        /// WebSiteGroups is always rebuilt from it.
        /// </summary>
        private CacheList<AzureWebSite> _websites;

        public WebSitesListViewModel(IWebAppsManager webAppsManager, ISettingsProvider settingsProvider, IMvxMessenger messenger)
            : base(webAppsManager)
        {
            _settingsProvider = settingsProvider;
            _messenger = messenger;

            SelectedWebSites = new ObservableCollection<AzureWebSite>();
            _webSiteAddedOrDeletedToken = _messenger.Subscribe<ItemAddedOrDeletedMessage<AzureWebSite>>(OnWebSiteAddedOrDeleted);
            _webSpaceAddedOrDeletedToken = _messenger.Subscribe<ItemAddedOrDeletedMessage<AzureWebSpace>>(OnWebSpaceAddedOrDeleted);

            // SortedBy must be set before the commands and groups are built, because grouping and
            // group titles both switch on it.
            InitializeSortedBy();
            InitializeCommands();
            InitializeSortSelection();
        }

        /// <summary>
        /// A web space carries its sites, so adding or deleting a space adds or removes each of its
        /// sites; ToArray turns the collection into the params array.
        /// </summary>
        private void OnWebSpaceAddedOrDeleted(ItemAddedOrDeletedMessage<AzureWebSpace> message)
        {
            if (message.NewItem != null && message.NewItem.WebSites != null)
                AddWebSites(message.NewItem.WebSites.ToArray());

            if (message.DeletedItem != null && message.DeletedItem.WebSites != null)
                DeleteWebSites(message.DeletedItem.WebSites.ToArray());
        }

        private void OnWebSiteAddedOrDeleted(ItemAddedOrDeletedMessage<AzureWebSite> message)
        {
            if (message.NewItem != null)
                AddWebSites(message.NewItem);

            if (message.DeletedItem != null)
                DeleteWebSites(message.DeletedItem);
        }

        private void DeleteWebSites(params AzureWebSite[] webSites)
        {
            // Removal and regrouping happen inside a using block over the cache's semaphore, so
            // each message's change is applied as one step.
            using (SemaphoreSlimReleaser.Create(_websites.Semaphore))
            {
                foreach (var webSite in webSites)
                {
                    // Unhooking the change handler before removal stops a deleted site from
                    // regrouping the list or refreshing commands later.
                    webSite.PropertyChanged -= OnWebSitePropertyChanged;
                    _websites.Remove(webSite);
                }

                UpdateWebSiteGroups();
            }
        }

        private void AddWebSites(params AzureWebSite[] webSites)
        {
            using (SemaphoreSlimReleaser.Create(_websites.Semaphore))
            {
                foreach (var webSite in webSites)
                {
                    // Each added site is hooked so that its later status changes refresh command
                    // availability and, when sorted by status, regroup the list.
                    webSite.PropertyChanged += OnWebSitePropertyChanged;
                    _websites.Add(webSite);
                }

                UpdateWebSiteGroups();
            }
        }

        /// <summary>
        /// A blank stored value or one that is not a sort field name falls back to Name. For
        /// example, a stored "Location" gives Location, while "Foo" gives Name.
        /// </summary>
        private void InitializeSortedBy()
        {
            var result = _settingsProvider.Load(SortedBySettingsKey);

            if (string.IsNullOrWhiteSpace(result))
            {
                SortedBy = WebSitesListViewModelSortField.Name;
                return;
            }

            WebSitesListViewModelSortField p;
            if (!Enum.TryParse(result, out p))
            {
                SortedBy = WebSitesListViewModelSortField.Name;
                return;
            }

            SortedBy = p;
        }

        /// <summary>
        /// The entry order here, Status, Location, Subscription, Name, is the order the choices are
        /// offered in; each pairs a localized label with its field.
        /// </summary>
        private void InitializeSortSelection()
        {
            var items = new List<SortSelectionEntry>();

            items.Add(new SortSelectionEntry(CoreStrings.Enum_WebSitesListViewModelSortField_Status, WebSitesListViewModelSortField.Status));
            items.Add(new SortSelectionEntry(CoreStrings.Enum_WebSitesListViewModelSortField_Location, WebSitesListViewModelSortField.Location));
            items.Add(new SortSelectionEntry(CoreStrings.Enum_WebSitesListViewModelSortField_Subscription, WebSitesListViewModelSortField.Subscription));
            items.Add(new SortSelectionEntry(CoreStrings.Enum_WebSitesListViewModelSortField_Name, WebSitesListViewModelSortField.Name));

            SortSelection = items;
        }

        /// <summary>
        /// Each command gets its action and a can-execute predicate, and most also get a third,
        /// mode-only predicate that leaves out the IsPageLoading check. Most actions are blocked
        /// while a page is loading.
        /// </summary>
        private void InitializeCommands()
        {
            DisableSelectionModeCommand = new MamCommand(SwitchToBaseMode, () => IsInSelectionMode, () => IsInSelectionMode);
            RefreshCommand = new MamCommandAsync(RefreshAsync, () => (IsInDefaultMode || IsInEmptyListMode) && !IsPageLoading, () => IsInDefaultMode || IsInEmptyListMode);
            SwitchToSelectionModeCommand = new MamCommand(() => SwitchMode(WebSitesListViewModelMode.Selection), () => IsInDefaultMode && !IsPageLoading, () => IsInDefaultMode || IsInEmptyListMode);
            // The mode is switched first, so the group or site is added to a selection that the
            // mode change has just cleared.
            SwitchToSelectionModeAndSelectGroupCommand = new MamCommand<ModelGroup<AzureWebSite>>((grp) => { SwitchMode(WebSitesListViewModelMode.Selection); SelectGroup(grp); }, grp => IsInDefaultMode && !IsPageLoading, () => IsInDefaultMode);
            SwitchToSelectionModeAndSelectWebSiteCommand = new MamCommand<AzureWebSite>((webSite) => { SwitchMode(WebSitesListViewModelMode.Selection); SelectedWebSites.Add(webSite); }, website => IsInDefaultMode && !IsPageLoading, () => IsInDefaultMode);
            SwitchToSelectSortKeyModeCommand = new MamCommand(() => SwitchMode(WebSitesListViewModelMode.SelectSortKey), () => IsInDefaultMode && !IsPageLoading, () => IsInDefaultMode || IsInEmptyListMode);
            SelectAllCommand = new MamCommand(SelectAll, () => IsInSelectionMode && !IsPageLoading, () => IsInSelectionMode);
            SelectGroupCommand = new MamCommand<ModelGroup<AzureWebSite>>(SelectGroup, (grp) => IsInSelectionMode && !IsPageLoading, () => IsInSelectionMode);
            ShowDetailsCommand = new MamCommandAsync<AzureWebSite>(ShowDetailsAsync, website => website != null && IsInDefaultMode);
            SortCommand = new MamCommand<WebSitesListViewModelSortField>(Sort, sortField => IsInSelectSortKeyMode && !IsPageLoading, () => IsInSelectSortKeyMode);
            StartOrStopWebSiteCommand = new MamCommandAsync<AzureWebSite>(StartOrStopWebSiteAsync, website => IsInDefaultMode && website != null && !IsPageLoading);
            // The bulk start, stop and delete commands are enabled only while at least one
            // selected site is in a state their action acts on: Stopped for start, Started for
            // stop, and either of the two for delete.
            StartWebSitesCommand = new MamCommandAsync(StartWebSitesAsync, () => !IsPageLoading && IsInSelectionMode && SelectedWebSites.Count(w => w.ModelStatus == ModelStatus.Stopped) > 0, () => IsInSelectionMode);
            StopWebSitesCommand = new MamCommandAsync(StopWebSitesAsync, () => !IsPageLoading && IsInSelectionMode && SelectedWebSites.Count(w => w.ModelStatus == ModelStatus.Started) > 0, () => IsInSelectionMode);
            DeleteWebSitesCommand = new MamCommandAsync(DeleteWebSitesAsync, () => !IsPageLoading && IsInSelectionMode && SelectedWebSites.Count(w => w.ModelStatus == ModelStatus.Started || w.ModelStatus == ModelStatus.Stopped) > 0, () => IsInSelectionMode);
            DeleteWebSiteCommand = new MamCommandAsync<AzureWebSite>(DeleteWebSiteAsync, w => !IsPageLoading && IsInDefaultMode && w != null && (w.ModelStatus == ModelStatus.Started || w.ModelStatus == ModelStatus.Stopped), () => IsInDefaultMode);
        }

        protected override async Task InitializeAsync(IMvxBundle parameters)
        {
            // closeAction removes the quick-access flag and navigates home; it is handed to the
            // invoker, which decides whether to run it.
            Action closeAction = () =>
            {
                parameters.Data.Remove("quickAccess");
                ChangePresentation(new NavigateHomePresentationHint());
            };

            await ProInvoker.InvokeSafeActionOnRefuse(closeAction);

            // The full-screen loading scope covers only the initial load, so the quick-access
            // navigation below runs after the overlay is gone.
            using (new UseFullScreenLoading(this))
            {
                await InitWebSitesAsync();
            }

            // A quick-access launch with a uniqueId opens that site's details directly. A site
            // found in the loaded list goes through ShowDetailsAsync, which also records it as
            // LastNavigatedWebSite. An id not in the list navigates by id under its own loading
            // overlay.
            if (parameters != null && parameters.Data.ContainsKey("quickAccess"))
            {
                string uniqueId;
                if (parameters.Data.TryGetValue("uniqueId", out uniqueId))
                {
                    var webSite = _websites.FirstOrDefault(ws => ws.UniqueId == uniqueId);

                    if (webSite != null)
                    {
                        await ShowDetailsAsync(webSite);
                    }
                    else
                    {
                        using (new UseFullScreenLoading(this))
                        {
                            await ShowViewModelAsync<WebSiteDetailsViewModel>(new { uniqueId = uniqueId });
                        }
                    }
                }
            }
        }

        private async Task DeleteWebSitesAsync()
        {
            // All work runs in the dialog callback and only on confirmation. Only Started or
            // Stopped sites are sent for deletion, and afterwards the selection is cleared and the
            // view returns to its base mode.
            await Dalveno.MessageDialog.ShowConfirmDialogAsync(CoreStrings.UserMessage_DeleteWebApp_Message_Titel, CoreStrings.UserMessage_DeleteWebApp_Message_Plural, CoreStrings.Global_Delete, CoreStrings.Global_Cancel, async result =>
            {
                if (!result)
                    return;

                using (new UseFullScreenLoading(this))
                {
                    await WebAppsManager.DeleteWebSitesAsync(SelectedWebSites.Where(w => w.ModelStatus == ModelStatus.Started || w.ModelStatus == ModelStatus.Stopped));
                }

                SelectedWebSites.Clear();

                SwitchToBaseMode();
            });
        }

        /// <summary>
        /// Deletes one site after confirmation; unlike the bulk variant it leaves the selection and
        /// mode alone, since it is reachable only from Default mode.
        /// </summary>
        private async Task DeleteWebSiteAsync(AzureWebSite webSite)
        {
            await Dalveno.MessageDialog.ShowConfirmDialogAsync(CoreStrings.UserMessage_DeleteWebApp_Message_Titel, CoreStrings.UserMessage_DeleteWebApp_Message_Plural, CoreStrings.Global_Delete, CoreStrings.Global_Cancel, async result =>
            {
                if (!result)
                    return;

                using (new UseFullScreenLoading(this))
                {
                    await WebAppsManager.DeleteWebSitesAsync(new ObservableCollection<AzureWebSite> { webSite });
                }
            });
        }

        private async Task ShowDetailsAsync(AzureWebSite webSite)
        {
            // The property change is raised by hand because the setter is an auto-property that
            // does not notify.
            LastNavigatedWebSite = webSite;
            RaisePropertyChanged(() => LastNavigatedWebSite);

            await ShowViewModelAsync<WebSiteDetailsViewModel>(new { uniqueId = webSite.UniqueId });
        }

        private async Task RefreshAsync()
        {
            Dalveno.Logger.LogInformation("Refreshing view WebSitesListViewModel...");
            using (new UseFullScreenLoading(this))
            {
                await WebAppsManager.UpdateWebSitesAsync();
            }
        }

        private async Task InitWebSitesAsync()
        {
            // Handlers from a previous load are detached through the old groups before _websites
            // is replaced, so reloading does not subscribe a site twice.
            if (WebSiteGroups != null)
            {
                WebSiteGroups.SelectMany(webSiteGroup => webSiteGroup).ForEach(m => m.PropertyChanged -= OnWebSitePropertyChanged);
            }

            Action<AzureWebSite> action = m => m.PropertyChanged += OnWebSitePropertyChanged;

            Dalveno.Logger.LogInformation("WebSitesListViewModel: Getting WebSites.");
            _websites = new CacheList<AzureWebSite>();
            _websites.AddRange(await WebAppsManager.GetWebSitesAsync());

            UpdateWebSiteGroups();
            // Sites are hooked after grouping; grouping reads only names and keys, so no change
            // event is needed during that step.
            _websites.ForEach(action);

            RaisePropertyChanged(() => WebSiteGroups);

            // The explicit mode switch after loading picks Default when at least one group exists
            // and EmptyList otherwise.
            if (WebSiteGroups.Any())
            {
                SwitchMode(WebSitesListViewModelMode.Default);
            }
            else
            {
                SwitchMode(WebSitesListViewModelMode.EmptyList);
            }
        }

        public List<ModelGroup<AzureWebSite>> WebSiteGroups { get; protected set; }

        public ObservableCollection<AzureWebSite> SelectedWebSites { get; protected set; }

        public AzureWebSite LastNavigatedWebSite { get; protected set; }

        public MamCommandAsync RefreshCommand { get; protected set; }

        public MamCommandAsync StartWebSitesCommand { get; protected set; }

        public MamCommandAsync StopWebSitesCommand { get; protected set; }

        public MamCommandAsync DeleteWebSitesCommand { get; protected set; }

        public MamCommandAsync<AzureWebSite> DeleteWebSiteCommand { get; protected set; }

        public MamCommand SelectAllCommand { get; protected set; }

        public MamCommand<ModelGroup<AzureWebSite>> SelectGroupCommand { get; protected set; }

        public MamCommandAsync<AzureWebSite> StartOrStopWebSiteCommand { get; protected set; }

        public MamCommand<WebSitesListViewModelSortField> SortCommand { get; protected set; }

        public MamCommand SwitchToSelectionModeCommand { get; protected set; }

        public MamCommand DisableSelectionModeCommand { get; protected set; }

        public MamCommand<ModelGroup<AzureWebSite>> SwitchToSelectionModeAndSelectGroupCommand { get; protected set; }

        public MamCommand<AzureWebSite> SwitchToSelectionModeAndSelectWebSiteCommand { get; protected set; }

        public MamCommand SwitchToSelectSortKeyModeCommand { get; protected set; }

        public MamCommandAsync<AzureWebSite> ShowDetailsCommand { get; protected set; }

        /// <summary>
        /// Headers are hidden for Name sorting because each site then forms its own group whose
        /// title is just its name.
        /// </summary>
        public virtual bool IsGroupHeaderVisible
        {
            get { return SortedBy != WebSitesListViewModelSortField.Name; }
        }

        public virtual bool IsInSelectSortKeyMode
        {
            get { return CurrentMode == WebSitesListViewModelMode.SelectSortKey; }
        }

        public virtual bool IsInSelectionMode
        {
            get { return CurrentMode == WebSitesListViewModelMode.Selection; }
        }

        public virtual bool IsInEmptyListMode
        {
            get { return CurrentMode == WebSitesListViewModelMode.EmptyList; }
        }

        public WebSitesListViewModelSortField SortedBy { get; protected set; }

        public IEnumerable<SortSelectionEntry> SortSelection { get; protected set; }

        /// <summary>
        /// Sites are ordered by name before grouping, and LINQ GroupBy keeps that order inside each
        /// group; the groups themselves are then ordered by title. For example, with Status sorting
        /// and sites B Started, A Stopped and C Started, there are two groups, each titled with its
        /// localized status text, and the Started group holds B then C.
        /// </summary>
        private void UpdateWebSiteGroups()
        {
            WebSiteGroups =
                _websites.OrderBy(l => l.Name).GroupBy(GetGroupByValue, CreateWebSiteGroup).OrderBy(g => g.Title).ToList();
            RaisePropertyChanged(() => WebSiteGroups);

            var hasWebSites = _websites.Any();

            // Mode follows content. Sites present while in EmptyList or SelectSortKey lead to
            // Default, which also ends a sort-key pick after Sort. No sites while in Default or
            // Selection lead to EmptyList.
            if (hasWebSites && (IsInEmptyListMode || IsInSelectSortKeyMode))
            {
                SwitchMode(WebSitesListViewModelMode.Default);
            }
            else if (!hasWebSites && (IsInDefaultMode || IsInSelectionMode))
            {
                SwitchMode(WebSitesListViewModelMode.EmptyList);
            }
        }

        /// <summary>
        /// Returns the key a site is grouped by for the current sort field. With Name each site
        /// object is its own key, so every group holds exactly one site. Unknown fields group all
        /// sites under an empty-string key.
        /// </summary>
        private object GetGroupByValue(AzureWebSite webSite)
        {
            object groupByValue;

            switch (SortedBy)
            {
                case WebSitesListViewModelSortField.Location:
                    groupByValue = webSite.WebSpace.GeoRegion;
                    break;
                case WebSitesListViewModelSortField.Name:
                    groupByValue = webSite;
                    break;
                case WebSitesListViewModelSortField.Status:
                    groupByValue = webSite.ModelStatus;
                    break;
                case WebSitesListViewModelSortField.Subscription:
                    groupByValue = webSite.WebSpace.Subscription;
                    break;
                default:
                    groupByValue = string.Empty;
                    break;
            }

            return groupByValue;
        }

        /// <summary>
        /// Toggles by current status: Started is stopped and Stopped is started. Any other status
        /// does nothing, though the loading overlay is still shown briefly.
        /// </summary>
        private async Task StartOrStopWebSiteAsync(AzureWebSite webSite)
        {
            using (new UseFullScreenLoading(this))
            {
                switch (webSite.ModelStatus)
                {
                    case ModelStatus.Started:
                        Dalveno.Logger.LogInformation("Stopping Website...");
                        await WebAppsManager.StopWebSiteAsync(webSite);
                        break;
                    case ModelStatus.Stopped:
                        Dalveno.Logger.LogInformation("Starting Website...");
                        await WebAppsManager.StartWebSiteAsync(webSite);
                        break;
                }
            }

            return;
        }

        private async Task StopWebSitesAsync()
        {
            using (new UseFullScreenLoading(this))
            {
                // Only the selected sites that are Started are passed to the stop call; other
                // selected sites are ignored.
                await WebAppsManager.StopWebSitesAsync(SelectedWebSites.Where(w => w.ModelStatus == ModelStatus.Started));
                SelectedWebSites.Clear();
            }

            SwitchToBaseMode();
        }

        private async Task StartWebSitesAsync()
        {
            using (new UseFullScreenLoading(this))
            {
                await WebAppsManager.StartWebSitesAsync(SelectedWebSites.Where(w => w.ModelStatus == ModelStatus.Stopped));
                SelectedWebSites.Clear();
            }

            SwitchToBaseMode();
        }

        /// <summary>
        /// Runs only while in Selection mode. Every add or remove refreshes command and group
        /// state, and emptying the selection drops back to the base mode.
        /// </summary>
        private void OnSelectedWebSitesCollectionChanged(object sender, NotifyCollectionChangedEventArgs e)
        {
            SyncStateWithSelectedWebSites();

            if (!SelectedWebSites.Any())
                SwitchToBaseMode();
        }

        /// <summary>
        /// Chooses EmptyList when no sites are loaded yet or none are left, and Default otherwise.
        /// </summary>
        private void SwitchToBaseMode()
        {
            if (_websites == null || !_websites.Any())
            {
                SwitchMode(WebSitesListViewModelMode.EmptyList);
            }
            else
            {
                SwitchMode(WebSitesListViewModelMode.Default);
            }
        }

        /// <summary>
        /// A group counts as selected when every one of its sites is in SelectedWebSites; by All's
        /// rules an empty group counts as selected.
        /// </summary>
        private void SyncStateWithSelectedWebSites()
        {
            StopWebSitesCommand.RaiseCanExecuteChanged();
            StartWebSitesCommand.RaiseCanExecuteChanged();
            DeleteWebSitesCommand.RaiseCanExecuteChanged();

            if (WebSiteGroups != null)
            {
                foreach (var webSiteGroup in WebSiteGroups)
                {
                    webSiteGroup.IsSelected = webSiteGroup.All(current => SelectedWebSites.Contains(current));
                }
            }
        }

        private void OnWebSitePropertyChanged(object sender, PropertyChangedEventArgs e)
        {
            // A status change can enable or disable the start, stop and delete commands, so every
            // command is re-evaluated.
            if (string.Equals(e.PropertyName, "ModelStatus"))
            {
                RaiseCommandsHaveChanged();
            }

            // When grouping by status, a changed status text moves the site to another group. The
            // mode is saved and restored because regrouping may switch it, for example from
            // SelectSortKey to Default.
            if (SortedBy == WebSitesListViewModelSortField.Status && string.Equals(e.PropertyName, "ModelStatusText"))
            {
                var currentMode = CurrentMode;
                Sort(SortedBy);
                SwitchMode(currentMode);
            }
        }

        /// <summary>
        /// Persists the choice under SortedBySettingsKey so InitializeSortedBy restores it next
        /// time, then notifies and regroups.
        /// </summary>
        private void Sort(WebSitesListViewModelSortField newSortField)
        {
            SortedBy = newSortField;
            _settingsProvider.Save(SortedBySettingsKey, newSortField.ToString());
            RaisePropertyChanged(() => SortedBy);
            RaisePropertyChanged(() => IsGroupHeaderVisible);
            UpdateWebSiteGroups();
        }

        /// <summary>
        /// Acts as a toggle. If every listed site is already selected while in Selection mode, it
        /// leaves to Default; otherwise it adds only the sites that are missing, so nothing is
        /// added twice.
        /// </summary>
        private void SelectAll()
        {
            if (WebSiteGroups == null)
            {
                return;
            }

            var itemsToSelect = WebSiteGroups.SelectMany(webSiteGroup => webSiteGroup);

            // The counts can match only when the selection holds exactly the listed sites, because
            // additions skip sites that are already present.
            if (itemsToSelect.Count() == SelectedWebSites.Count && IsInSelectionMode)
            {
                SwitchMode(WebSitesListViewModelMode.Default);
            }
            else
            {
                itemsToSelect.ForEach(w =>
                {
                    if (!SelectedWebSites.Contains(w))
                    {
                        SelectedWebSites.Add(w);
                    }
                });
            }
        }

        /// <summary>
        /// Adds every unselected member, and any addition clears groupIsSelected. If nothing had to
        /// be added, the whole group was already selected and is removed instead. An empty group
        /// adds nothing and removes nothing, and ends with IsSelected false.
        /// </summary>
        private void SelectGroup(ModelGroup<AzureWebSite> grp)
        {
            var groupIsSelected = true;

            foreach (var item in grp)
            {
                if (!SelectedWebSites.Contains(item))
                {
                    SelectedWebSites.Add(item);
                    groupIsSelected = false;
                }
            }

            if (groupIsSelected)
            {
                // all selected -> un-select
                foreach (var item in grp)
                {
                    SelectedWebSites.Remove(item);
                }
            }

            // Set explicitly because removals may also trigger SyncStateWithSelectedWebSites, and
            // this keeps the group's flag matching the action just taken.
            grp.IsSelected = !groupIsSelected;
        }

        protected override void SaveStateToBundle(IMvxBundle state)
        {
            // Site change handlers are detached when state is saved so the sites stop calling back
            // into this view model.
            if (WebSiteGroups != null)
            {
                foreach (var webSiteGroup in WebSiteGroups)
                {
                    webSiteGroup.ForEach(m => m.PropertyChanged -= OnWebSitePropertyChanged);
                }
            }

            base.SaveStateToBundle(state);
        }

        /// <summary>
        /// Each group's primary action toggles its selection in Selection mode, and its secondary
        /// action enters Selection mode with that group selected.
        /// </summary>
        protected ModelGroup<AzureWebSite> CreateWebSiteGroup(object key, IEnumerable<AzureWebSite> webSites)
        {
            return new ModelGroup<AzureWebSite>(key, webSites)
            {
                Title = GetModelGroupTitle(key),
                PrimaryCommand = SelectGroupCommand,
                SecondaryCommand = SwitchToSelectionModeAndSelectGroupCommand
            };
        }

        /// <summary>
        /// The cast for each case must match the key GetGroupByValue produced for the same field. A
        /// Location key is cast to string, and the default case uses the key's ToString, which
        /// gives "" for the empty-string key.
        /// </summary>
        private string GetModelGroupTitle(object key)
        {
            string result;

            switch (SortedBy)
            {
                case WebSitesListViewModelSortField.Status:
                    result = ((ModelStatus)key).GetLocalizedText();
                    break;
                case WebSitesListViewModelSortField.Name:
                    result = ((AzureWebSite)key).Name;
                    break;
                case WebSitesListViewModelSortField.Location:
                    result = (string)key;
                    break;
                case WebSitesListViewModelSortField.Subscription:
                    result = ((AzureSubscription)key).Name;
                    break;
                default:
                    result = key.ToString();
                    break;
            }

            return result;
        }

        protected override bool CanExecuteSwitchModeCommand(WebSitesListViewModelMode requestedMode)
        {
            // Default can always be entered, while Selection and SelectSortKey can be entered only
            // from Default.
            switch (requestedMode)
            {
                case WebSitesListViewModelMode.Default:
                    return true;

                case WebSitesListViewModelMode.Selection:
                case WebSitesListViewModelMode.SelectSortKey:
                    return CurrentMode == WebSitesListViewModelMode.Default;

                case WebSitesListViewModelMode.EmptyList:

                default:
                    throw new NotSupportedException(string.Format("Switching to mode '{0}' is not supported, yet", requestedMode));
            }
        }

        /// <summary>
        /// Called whenever a site's status changes, so that every command re-checks its predicates
        /// against the new status and mode.
        /// </summary>
        public override void RaiseCommandsHaveChanged()
        {
            SortCommand.RaiseHasChanged();
            RefreshCommand.RaiseHasChanged();
            SelectAllCommand.RaiseHasChanged();
            SelectGroupCommand.RaiseHasChanged();
            StopWebSitesCommand.RaiseHasChanged();
            StartWebSitesCommand.RaiseHasChanged();
            StartOrStopWebSiteCommand.RaiseHasChanged();
            ShowDetailsCommand.RaiseCanExecuteChanged();
            SwitchToSelectionModeCommand.RaiseHasChanged();
            DisableSelectionModeCommand.RaiseHasChanged();
            SwitchToSelectSortKeyModeCommand.RaiseHasChanged();
            SwitchToSelectionModeAndSelectGroupCommand.RaiseHasChanged();
            SwitchToSelectionModeAndSelectWebSiteCommand.RaiseHasChanged();
            DeleteWebSitesCommand.RaiseHasChanged();
            DeleteWebSiteCommand.RaiseHasChanged();
        }

        public override void RaiseModePropertiesHaveChanged()
        {
            // The handler is detached before clearing so that emptying the selection on exit does
            // not itself call SwitchToBaseMode again.
            if (PreviousMode == WebSitesListViewModelMode.Selection)
            {
                SelectedWebSites.CollectionChanged -= OnSelectedWebSitesCollectionChanged;
                SelectedWebSites.Clear();
                SyncStateWithSelectedWebSites();
            }

            // On entry the selection starts empty and group flags are reset before the handler is
            // attached, so later additions are tracked from a clean state.
            if (CurrentMode == WebSitesListViewModelMode.Selection)
            {
                SelectedWebSites.Clear();
                SyncStateWithSelectedWebSites();
                SelectedWebSites.CollectionChanged += OnSelectedWebSitesCollectionChanged;
            }

            RaisePropertyChanged(() => IsInSelectionMode);
            RaisePropertyChanged(() => IsInEmptyListMode);
            RaisePropertyChanged(() => IsInSelectSortKeyMode);
        }

        protected override async Task CloseAsync()
        {
            // Any selection or sort-key mode is left first, so the view model closes in its base
            // mode.
            if (!IsInDefaultMode)
                SwitchToBaseMode();

            await base.CloseAsync();
        }
    }
}
