/*
 * Runs an about screen with an optional voucher form: one command shows the form, one hides it,
 * and one redeems the typed mail and code through the purchase service. The form's visibility
 * lives in one flag that all three commands set. Redeeming awaits the service and hides the form
 * only after that call returns. Certificate import and removal messages from the base class are
 * deliberately ignored here.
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
    public class AboutViewModel : MamViewModel
    {
        /// <summary>
        /// The voucher form starts hidden until ShowVoucherInputCommand sets this to true.
        /// </summary>
        private bool _showVoucherInput = false;
        private string _voucherMail;
        private string _voucherCode;
        /// <summary>
        /// Kept as the extended interface because RedeemVoucherAsync is called on it, even though
        /// the base constructor also receives it.
        /// </summary>
        private readonly IExtendedPurchaseService _purchaseService;


        public AboutViewModel(IDataService dataService, IExtendedPurchaseService purchaseService, IMvxMessenger messenger)
            : base(dataService, purchaseService, messenger)
        {
            _purchaseService = purchaseService;
            ShowVoucherInputCommand = new InvokerCommand(() => ShowVoucherInput = true);
            RedeemVoucherCommand = new InvokerCommandAsync(RedeemVoucherAsync);
            CancelRedeemVoucherCommand = new InvokerCommand(() => ShowVoucherInput = false);
        }


        private async Task RedeemVoucherAsync()
        {
            // The current mail and code are passed unchecked, so null or empty values reach the
            // service. If this call throws, the next line is skipped and the form stays visible.
            await _purchaseService.RedeemVoucherAsync(_voucherMail, _voucherCode);
            ShowVoucherInput = false;
        }

        public bool ShowVoucherInput
        {
            get { return _showVoucherInput; }
            set
            {
                // Change notification is raised on every assignment, even when the value is
                // unchanged.
                _showVoucherInput = value;
                RaisePropertyChanged(() => ShowVoucherInput);
            }
        }

        public InvokerCommand ShowVoucherInputCommand { get; set; }
        public InvokerCommandAsync RedeemVoucherCommand { get; set; }
        public InvokerCommand CancelRedeemVoucherCommand { get; set; }


        public string VoucherMail
        {
            get { return _voucherMail; }
            set
            {
                _voucherMail = value;
                RaisePropertyChanged(() => VoucherMail);
            }
        }

        public string VoucherCode
        {
            get { return _voucherCode; }
            set
            {
                _voucherCode = value;
                RaisePropertyChanged(() => VoucherCode);
            }
        }


        /// <summary>
        /// Overridden so certificate messages have no effect on this screen.
        /// </summary>
        protected override void OnNewCertificateImportedMessageReceived(NewCertificateImportedMessage message)
        {
            //**Do nothing at the moment.
        }

        protected override void OnCertificateGotRemovedMessageReceived(CertificateGotRemovedMessage message)
        {
            //**Do nothing at the moment.
        }
    }
}
