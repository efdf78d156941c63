/*
 * Fetches a publish-settings document from a Uri and broadcasts its contents as an
 * OpenedWithNewCertificateMessage. When a NewCertificateImportedMessage comes back through the
 * messenger, the view model closes itself. Status reads Busy only while the fetch is running. An
 * empty result is logged and nothing is published.
 */
using System;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Mvvm;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Services;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    public class AddSubscriptionViewModel : MamViewModel
    {
        public AddSubscriptionViewModel(IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger) 
            : base(dataService, purchaseService, messenger)
        {
            GetPublishSettingsCommand = new InvokerCommandAsync<Uri>(GetPublishSettingsAsync);
        }

        public InvokerCommandAsync<Uri> GetPublishSettingsCommand { get; private set; }


        private async Task GetPublishSettingsAsync(Uri uri)
        {
            // A null Uri is ignored before Status changes, so the view never flashes Busy.
            if (uri == null)
                return;
            try
            {
                Status = ViewModelStatus.Busy;
                await GetPublishSettings(uri);
            }
            finally
            {
                // Runs even when the fetch throws, so the view never stays Busy; the exception
                // still propagates to the command.
                Status = ViewModelStatus.Ready;
            }
        }


        /// <summary>
        /// Declared async void because it overrides a void handler, so the caller cannot await the
        /// close.
        /// </summary>
        protected async override void OnNewCertificateImportedMessageReceived(NewCertificateImportedMessage message)
        {
            await CloseAsync();
        }

        private async Task GetPublishSettings(Uri uri)
        {
            string publishSettings = await DataService.GetPublishSettings(uri);
            // Null and "" are both treated as a failed download.
            if (string.IsNullOrEmpty(publishSettings))
            {
                Dalveno.Logger.LogWarning("AddSubscriptionViewModel: LoadPublishSettings - Unable to load publishsettings-file! Uri was {0}", uri.ToString());
                return;
            }

            Messenger.Publish(new OpenedWithNewCertificateMessage(this, publishSettings));
        }
	}
}
