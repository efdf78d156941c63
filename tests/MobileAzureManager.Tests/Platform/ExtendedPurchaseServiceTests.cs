/*
 * Checks how ExtendedPurchaseService decides the license: an owned pro product wins over an owned
 * voucher product, which wins over the trial, and without either the status is Free once the trial
 * has ended. The trial runs seven days from a stored start date, restarted once when the second
 * start key is absent, and each change is announced as a LicenseChangedMessage. Owned products are
 * set statically on the billing connection, so Dispose clears them.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Threading.Tasks;
using Android.App;
using Cirrious.CrossCore;
using Elnono.MobileAzureManager.Core.Droid.Activities;
using Elnono.MobileAzureManager.Core.Droid.Common;
using Elnono.MobileAzureManager.Core.Droid.Provider;
using Elnono.MobileAzureManager.Core.Messages;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.MobileAzureManager.Services;
using Xamarin.InAppBilling;
using Xunit;

namespace MobileAzureManager.Tests.Platform
{
    [Collection("Mvx")]
    public class ExtendedPurchaseServiceTests : IDisposable
    {
        /// <summary>
        /// Minimal purchase screen: a bare activity whose result event is never raised here.
        /// </summary>
        private sealed class Screen : ICanPurchase
        {
            public Activity MyActivity { get; } = new Activity();
            public event EventHandler<OnActivityResultEventArgs> OnActivityResultReceived;
        }

        private const string Start = "TrialVersionStartDate", SecondStart = "SecondTrialVersionStartDate";
        private readonly PlatformScope _scope = new PlatformScope();
        private readonly InAppBillingProvider _billing;
        private readonly ExtendedPurchaseService _service;
        private readonly List<LicenseChangedMessageType> _messages = new List<LicenseChangedMessageType>();
        private readonly object _token;

        public ExtendedPurchaseServiceTests()
        {
            _billing = new InAppBillingProvider(_scope.Messenger);
            _service = new ExtendedPurchaseService(_scope.Messenger, new VoucherService(), _billing);
            Mvx.RegisterSingleton<IExtendedPurchaseService>(_service);
            // Collects every license message type in order, to compare with the expected sequence.
            _token = _scope.Messenger.Subscribe<LicenseChangedMessage>(m => _messages.Add(m.Type));
        }

        public void Dispose()
        {
            InAppBillingServiceConnection.SetOwnedForTest("proversion", false);
            InAppBillingServiceConnection.SetOwnedForTest("proversionvoucher", false);
            _scope.Dispose();
        }

        private static string DaysAgo(double days) => DateTime.UtcNow.AddDays(-days).ToString(CultureInfo.InvariantCulture);

        /// <summary>
        /// Reconnects billing on a new screen so changed owned products are picked up before the
        /// status is read.
        /// </summary>
        private async Task<PurchaseStatus> StatusOnNewScreenAsync(Screen previous)
        {
            await _billing.CloseConnectionAsync(previous);
            await _billing.OpenConnectionAsync(new Screen());
            return await _service.GetPurchaseStatusAsync();
        }

        [Fact]
        public async Task Status_ProBeforeVoucherBeforeTrial_AndAnUnpaidPurchaseChangesNothing()
        {
            var screen = new Screen();
            await _billing.OpenConnectionAsync(screen);
            Assert.Equal(PurchaseStatus.Trial, await _service.GetPurchaseStatusAsync());

            // The purchase request is never paid here, so the product stays unlicensed and the
            // status stays Trial.
            await _service.RequestProductPurchaseAsync("proversion");
            Assert.False(await _service.IsLicensedAsync("proversion"));
            Assert.Equal(PurchaseStatus.Trial, await _service.GetPurchaseStatusAsync());

            InAppBillingServiceConnection.SetOwnedForTest("proversionvoucher", true);
            Assert.Equal(PurchaseStatus.ProVoucher, await StatusOnNewScreenAsync(screen));

            InAppBillingServiceConnection.SetOwnedForTest("proversion", true);
            Assert.Equal(PurchaseStatus.Pro, await StatusOnNewScreenAsync(screen));

            // Ending the trial does not affect Pro; only once both products are dropped does the
            // status fall to Free.
            _scope.Settings.Save(Start, "Ended");
            Assert.Equal(PurchaseStatus.Pro, await _service.GetPurchaseStatusAsync());
            InAppBillingServiceConnection.SetOwnedForTest("proversion", false);
            InAppBillingServiceConnection.SetOwnedForTest("proversionvoucher", false);
            Assert.Equal(PurchaseStatus.Free, await StatusOnNewScreenAsync(screen));
            Assert.False(_service.IsProStatus(PurchaseStatus.Free));
        }

        /// <summary>
        /// Rows: no start date starts a fresh 7-day trial; a start 3.5 days ago leaves 4 days with
        /// no message; 8 days ago with the second key present has ended; 8 days ago without it is
        /// restarted once for 7 more days.
        /// </summary>
        [Theory]
        [InlineData(null, false, 7, LicenseChangedMessageType.TrialStarted)]
        [InlineData(3.5, true, 4, null)]
        [InlineData(8.0, true, 0, LicenseChangedMessageType.TrialEnded)]
        [InlineData(8.0, false, 7, LicenseChangedMessageType.TrialRestarted)]
        public async Task TrialDaysLeft_SevenDaysFromFirstStart_RestartedOnceForEarlierInstalls(double? startedDaysAgo, bool secondTrialKnown, int expectedDays, LicenseChangedMessageType? expectedMessage)
        {
            if (startedDaysAgo.HasValue) _scope.Settings.Save(Start, DaysAgo(startedDaysAgo.Value));
            if (secondTrialKnown) _scope.Settings.Save(SecondStart, DaysAgo(1));

            Assert.Equal(expectedDays, await _service.TrialPeriodDaysLeftAsync());
            Assert.Equal(expectedMessage.HasValue ? new[] { expectedMessage.Value } : new LicenseChangedMessageType[0], _messages);
        }

        [Fact]
        public async Task Trial_AfterTheOneRestartEnds_StaysEnded()
        {
            // A first start 20 days back without the second key restarts the trial for 7 days.
            _scope.Settings.Save(Start, DaysAgo(20));
            Assert.Equal(7, await _service.TrialPeriodDaysLeftAsync());

            // Once the restarted trial is 8 days old it ends, the start key is overwritten with
            // Ended, and later calls keep returning 0 without new messages.
            _scope.Settings.Save(Start, DaysAgo(8));
            Assert.Equal(0, await _service.TrialPeriodDaysLeftAsync());
            Assert.Equal("Ended", _scope.Settings.Load(Start));
            Assert.Equal(0, await _service.TrialPeriodDaysLeftAsync());
            Assert.Equal(new[] { LicenseChangedMessageType.TrialRestarted, LicenseChangedMessageType.TrialEnded }, _messages);
        }
    }
}
