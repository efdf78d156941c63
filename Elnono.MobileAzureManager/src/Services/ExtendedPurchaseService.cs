/*
 * Decides what a user may do by combining store licenses, a voucher unlock that is always off and
 * a seven-day trial recorded in settings. GetPurchaseStatusAsync checks these in priority order,
 * and CanUseProFeaturesAsync reduces the result to yes or no. TrialPeriodDaysLeftAsync is reached
 * only when neither product is licensed, and it may start, restart or end the trial as a side
 * effect, announcing each change over the messenger. Two settings keys drive the trial: the trial
 * start date, later replaced by "Ended", and a second key whose absence marks a user who began a
 * trial before that key existed.
 */
using System;
using System.Globalization;
using System.Threading;
using System.Threading.Tasks;
using Cirrious.MvvmCross.Plugins.Messenger;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Services;
using Elnono.MobileAzureManager.Core;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.MobileAzureManager.Core.Droid.Services;
using Elnono.MobileAzureManager.Core.Droid.Provider;

namespace Elnono.MobileAzureManager.Services
{
    public class ExtendedPurchaseService : DroidStorePurchaseService, IExtendedPurchaseService, IRestorePurchaseService
    {
        /// <summary>
        /// Setting key holding the trial start as an invariant-culture UTC date string, or the
        /// marker "Ended" once the trial has run out.
        /// </summary>
        private const string TrialVersionStartDate = "TrialVersionStartDate";
        /// <summary>
        /// Setting key written on the first trial check; if it was absent at that check, the trial
        /// may be restarted once.
        /// </summary>
        private const string SecondTrialVersionStartDate = "SecondTrialVersionStartDate";
        private const int TrialPeriodDays = 7;
        private const string _proVersion = "proversion";
        private const string _proVersionVoucher = "proversionvoucher";

        private readonly IMvxMessenger _mvxMessenger;
        private readonly IVoucherService _voucherService;
        /// <summary>
        /// Serializes trial checks so that concurrent callers cannot both record a start date or
        /// both publish the same license message.
        /// </summary>
        private readonly SemaphoreSlim _trialPeriodDaysLeftSemaphore = new SemaphoreSlim(1);

        private readonly SemaphoreSlim _initSemaphore = new SemaphoreSlim(1, 1000);

        public ExtendedPurchaseService(IMvxMessenger messenger, IVoucherService voucherService, IInAppBillingProvider inAppBillingProvider)
            : base(inAppBillingProvider, messenger)
        {
            _mvxMessenger = messenger;
            _voucherService = voucherService;
        }

        #region "Implementation"

        public string ProVersion
        {
            get { return _proVersion; }
        }

        public string ProVersionVoucher
        {
            get { return _proVersionVoucher; }
        }

        public async Task<bool> IsTrialPeriodAsync()
        {
            Elnono.AppFactory.Framework.Core.Dalveno.Logger.LogVerbose("ExtendedPurchaseService.IsTrialPeriod()");
            int trialPeriodDaysLeft = await TrialPeriodDaysLeftAsync();
            return trialPeriodDaysLeft > 0;
        }

        public bool IsVoucherUnlocked()
        {
            return false; // some app may want unlock some feature pro by entering voucher code
        }

        /// <summary>
        /// Returns true only if the store reports the voucher product licensed after the purchase
        /// request; an invalid email and code pair shows a message and never reaches the store.
        /// </summary>
        public async Task<bool> RedeemVoucherAsync(string email, string code)
        {
            if (!_voucherService.VerifyVoucher(email, code))
            {
                await Elnono.AppFactory.Framework.Core.Dalveno.MessageDialog.ShowAsync(Core.Resources.CoreStrings.UserMessage_VoucherInvalidCode_Message);
                return false;
            }

            // Purchase voucher
            await RequestProductPurchaseAsync(MamProductKeys.ProVersionVoucher);
            bool purchased = await IsLicensedAsync(MamProductKeys.ProVersionVoucher);
            return purchased;
        }

        /// <summary>
        /// The order sets priority: a paid Pro license wins over a voucher license, and the trial
        /// is consulted last, so a licensed user never triggers the trial's settings writes or
        /// messages.
        /// </summary>
        public async Task<PurchaseStatus> GetPurchaseStatusAsync()
        {
            // Check Pro version purchase
            if (await IsLicensedAsync(MamProductKeys.ProVersion))
            {
                return PurchaseStatus.ProVersion;
            }

            // Check voucher version purchase
            if (await IsLicensedAsync(MamProductKeys.ProVersionVoucher))
            {
                return PurchaseStatus.ProVersionVoucher;
            }

            // Check voucher unlock version not paid
            if (IsVoucherUnlocked())
            {
                return PurchaseStatus.Voucher;
            }

            // Check trial period
            if (await IsTrialPeriodAsync())
            {
                return PurchaseStatus.TrialPeriod;
            }

            // Otherwise, free version
            return PurchaseStatus.FreeVersionEnded;
        }

        async Task<bool> IExtendedPurchaseService.CanUseProFeaturesAsync()
        {
            PurchaseStatus purchaseStatus = await GetPurchaseStatusAsync();
            return IsProStatus(purchaseStatus);
        }

        /// <summary>
        /// Every status except FreeVersionEnded counts as pro, including TrialPeriod and Voucher.
        /// </summary>
        public bool IsProStatus(PurchaseStatus purchaseStatus)
        {
            return purchaseStatus != PurchaseStatus.FreeVersionEnded;
        }

        /// <summary>
        /// On a fresh install both keys are empty, so both are written and 7 is returned. Suppose
        /// an older install has a start date nine days old and no second key. The second key is
        /// saved now, but the local copy is still empty, so the trial restarts and 7 is returned.
        /// After those seven days the start date becomes "Ended", and every later call returns 0.
        /// </summary>
        public async Task<int> TrialPeriodDaysLeftAsync()
        {
            Elnono.AppFactory.Framework.Core.Dalveno.Logger.LogVerbose("ExtendedPurchaseService.TrialPeriodDaysLeftAsync()");

            await _trialPeriodDaysLeftSemaphore.WaitAsync();
            try
            {
                // Read before the save below, so this local value still shows whether the key
                // existed before this call.
                string secondTrialVersionInitDate = Elnono.AppFactory.Framework.Core.Dalveno.Settings.Load(SecondTrialVersionStartDate);
                if (string.IsNullOrEmpty(secondTrialVersionInitDate))
                {
                    Elnono.AppFactory.Framework.Core.Dalveno.Settings.Save(SecondTrialVersionStartDate, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                }

                // Check if trial has been started previously
                // if not, set it as date today to record the start of this trial version
                string trialVersionInitDate = Elnono.AppFactory.Framework.Core.Dalveno.Settings.Load(TrialVersionStartDate);
                if (string.IsNullOrEmpty(trialVersionInitDate))
                {
                    Elnono.AppFactory.Framework.Core.Dalveno.Settings.Save(TrialVersionStartDate, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
                    Elnono.AppFactory.Framework.Core.Dalveno.Logger.LogInformation("Sending LicenseChangedMessage: LicenseChangedMessageType.TrialStarted");
                    _mvxMessenger.Publish(new LicenseChangedMessage(this, LicenseChangedMessageType.TrialStarted));
                    return TrialPeriodDays;
                }

                // If the trial is already ended, return 0 unless a second period can be started
                if (string.Equals(trialVersionInitDate, "Ended") || !DateTime.TryParse(trialVersionInitDate, CultureInfo.InvariantCulture, DateTimeStyles.None, out var initDate))
                {
                    return string.IsNullOrEmpty(secondTrialVersionInitDate) ? RestartTrial() : 0;
                }

                // If the 7 days trial is not ended, return the remaining days
                double remainingDays = initDate.Subtract(DateTime.UtcNow).TotalDays + TrialPeriodDays;
                remainingDays = Math.Ceiling(remainingDays);
                if (remainingDays > 0d)
                {
                    return (int) remainingDays;
                }

                // 1st free trial ended
                // if SecondTrialVersionStartDate was not recorded yet, meaning the user installed a previous version,
                // start a second period of 7 days
                if (string.IsNullOrEmpty(secondTrialVersionInitDate))
                {
                    return RestartTrial();
                }

                // On each app upgrade / Check of TrialPeriod, if the trial is already ended, then tag it "Ended"
                // to optimize next app startups
                Elnono.AppFactory.Framework.Core.Dalveno.Settings.Save(TrialVersionStartDate, "Ended");
                Elnono.AppFactory.Framework.Core.Dalveno.Logger.LogInformation("Sending LicenseChangedMessage: LicenseChangedMessageType.TrialEnded");
                _mvxMessenger.Publish(new LicenseChangedMessage(this, LicenseChangedMessageType.TrialEnded));
                return 0;
            }
            finally
            {
                _trialPeriodDaysLeftSemaphore.Release();
            }
        }

        /// <summary>
        /// Writes a fresh start date so the next seven days count from now, then returns the full
        /// period; its callers already hold the semaphore.
        /// </summary>
        private int RestartTrial()
        {
            Elnono.AppFactory.Framework.Core.Dalveno.Settings.Save(TrialVersionStartDate, DateTime.UtcNow.ToString(CultureInfo.InvariantCulture));
            Elnono.AppFactory.Framework.Core.Dalveno.Logger.LogInformation("Sending LicenseChangedMessage: LicenseChangedMessageType.TrialStarted");
            _mvxMessenger.Publish(new LicenseChangedMessage(this, LicenseChangedMessageType.TrialRestarted));
            return TrialPeriodDays;
        }

        public Task<bool> RestoreAsync()
        {
            // Android does not support Restore
            return Task.FromResult(false);
        }

        #endregion
    }
}
