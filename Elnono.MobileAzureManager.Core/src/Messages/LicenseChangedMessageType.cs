using Cirrious.MvvmCross.Plugins.Messenger;

namespace Elnono.MobileAzureManager.Core.Messages
{

    /// <summary>
    /// Kinds of licence change sent through the messenger.
    /// </summary>
    public enum LicenseChangedMessageType
    {
      /// <summary>
      /// The trial period of the application has begun.
      /// </summary>
      TrialStarted
      /// <summary>
      /// The trial period of the application has ended.
      /// </summary>
      , TrialEnded
      /// <summary>
      /// The trial period of the application has been restarted.
      /// </summary>
      , TrialRestarted
      /// <summary>
      /// A pro version of the application has been bought.
      /// </summary>
      , ProVersionBought
      /// <summary>
      /// A voucher has been redeemed.
      /// </summary>
      , VoucherRedeemed
      // Other names the callers use for the members above.
      , FreeFirstStart = TrialStarted
      , TightExpired = TrialEnded
      , FreeRestart = TrialRestarted
      , Bought = ProVersionBought
      , ProVersion = ProVersionBought
      , ProVersionVoucher = VoucherRedeemed
      , RefundedOrCanceled = VoucherRedeemed
    }
}
