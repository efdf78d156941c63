/*
 * Builds a fixed side menu of three entries, each pairing a label, an icon file and a target view
 * model type. It exposes a command that navigates to the chosen entry. Navigation runs through
 * ShowViewModelAsync, and once it finishes a ToggleFlyoutMenuMessage is published through the
 * messenger so the flyout menu toggles.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading.Tasks;
using System.Windows.Input;
using Cirrious.MvvmCross.Plugins.Messenger;
using Cirrious.MvvmCross.ViewModels;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Models;
using Elnono.MobileAzureManager.Core.Resources;
using Elnono.MobileAzureManager.Core.Services;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public class MenuViewModel : MamViewModel
    {
        private readonly IMvxMessenger _messenger;
        private List<MenuItem> _menuItems;
        private MvxCommand<MenuItem> _selectMenuItemCommand;

        public ICommand SelectMenuItemCommand
        {
            // The command is created on first read and reused afterwards.
            get { return _selectMenuItemCommand ?? (_selectMenuItemCommand = new MvxCommand<MenuItem>(ExecuteSelectMenuItemCommand)); }
        }

        public MenuViewModel(IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger) : base(dataService, purchaseService, messenger)
        {
            _messenger = messenger;

            // The NameResourceKey fields receive the values of these CoreStrings properties, which
            // are read once when the view model is constructed.
            var overviewLabel = CoreStrings.Domain_Overview;
            var subscriptionsLabel = CoreStrings.Domain_Subscriptions;
            var aboutLabel = CoreStrings.Global_About;

            _menuItems = new List<MenuItem>
                             {
                                 new MenuItem {NameResourceKey = overviewLabel, ImageUrl = "OverviewMenu.png", ViewModelType = typeof(OverviewViewModel)},
                                 new MenuItem {NameResourceKey = subscriptionsLabel, ImageUrl = "SubscriptionsMenu.png", ViewModelType = typeof(SubscriptionsViewModel)},
                                 new MenuItem {NameResourceKey = aboutLabel, ImageUrl = "AboutMenu.png", ViewModelType = typeof(AboutViewModel)},
                             };
        }

        public List<MenuItem> MenuItems
        {
            get { return _menuItems; }
            set
            {
                _menuItems = value;
                RaisePropertyChanged(() => MenuItems);
            }
        }

        [DebuggerStepThrough]
        private async void ExecuteSelectMenuItemCommand(MenuItem item)
        {
            // Dispatch goes by the type's simple name, so only these three names navigate. An item
            // whose type has any other name skips navigation but still toggles the menu.
            switch (item.ViewModelType.Name)
            {
                case "SubscriptionsViewModel":
                    await NavigateTo<SubscriptionsViewModel>();
                    break;
                case "AboutViewModel":
                    await NavigateTo<AboutViewModel>();
                    break;
                case "OverviewViewModel":
                    await NavigateTo<OverviewViewModel>();
                    break;
            }

            // This is published only after the awaited navigation has completed.
            _messenger.Publish(new ToggleFlyoutMenuMessage(this));
        }

        [DebuggerStepThrough]
        private async Task NavigateTo<T>() where T : IMvxViewModel
        {
            // Show the selected view model.
            await ShowViewModelAsync<T>();
        }
    }
}
