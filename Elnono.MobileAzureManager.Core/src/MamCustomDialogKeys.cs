namespace Elnono.MobileAzureManager.Core
{
    using Elnono.AppFactory.Framework.Core.Services;

    /// <summary>
    /// Holder for custom dialog keys.
    /// </summary>
    public static class MamCustomDialogKeys
    {
        /// <summary>
        /// The pro feature is coomingsoon.
        /// </summary>
        public static readonly CustomDialogKey ProFeatureIsCoomingSoon = new CustomDialogKey { Key = "ProFeatureIsCoomingSoon" };

        /// <summary>
        /// The buy pro version dialog.
        /// </summary>
        public static readonly CustomDialogKey BuyProVersion = new CustomDialogKey { Key = "BuyProVersion" };

        /// <summary>
        /// The azure conflict
        /// </summary>
        public static readonly CustomDialogKey AzureConflict = new CustomDialogKey { Key = "AzureConflict" };
        /// <summary>
        /// The Key strings act as identifiers that the dialog service looks up, so renaming a field
        /// is harmless but changing a Key string changes which dialog matches.
        /// </summary>
        public static readonly CustomDialogKey TrialVersionEnded = new CustomDialogKey { Key = "TrialVersionEnded" };
        public static readonly CustomDialogKey TrialVersionStarted = new CustomDialogKey { Key = "TrialVersionStarted" };
        public static readonly CustomDialogKey TrialVersionRestarted = new CustomDialogKey { Key = "TrialVersionRestarted" };
        public static readonly CustomDialogKey ProVersionBought = new CustomDialogKey { Key = "ProVersionBought" };

        /// <summary>
        /// The SpecialOfferChristmas 2014
        /// </summary>
        public static readonly CustomDialogKey SpecialOfferChristmas2014 = new CustomDialogKey { Key = "SpecialOfferChristmas2014" };
    }
}
