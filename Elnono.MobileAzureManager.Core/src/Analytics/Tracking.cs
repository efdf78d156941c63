/*
 * Holds string constants in nested static classes for an analytics layer: an API key per
 * environment in ApiKeys, event names in Identifiers, and more labels in Keys and Values. Nothing
 * here runs; callers pass these constants on to a tracking client. Because they are const, the C#
 * compiler copies each value into every assembly that uses it, so those assemblies must be rebuilt
 * to see a changed value.
 */
namespace Elnono.MobileAzureManager.Core.Analytics
{
    public static class Tracking
    {
        public static class ApiKeys
        {
            public const string Deactivated = "";
            public const string Test = "YOUR_TEST_API_KEY";
            public const string Develop = "YOUR_DEVELOP_API_KEY";
            public const string Production = "YOUR_PRODUCTION_API_KEY";
        }

        public static class Identifiers
        {
            public const string UnknownAzureErrorCode = "UnknownAzureErrorCode";
            public const string AppStartupTime = "AppStartupTime";
            public const string AzureError = "AzureError";
            public const string DeploymentStarted = "DeploymentStarted";
            public const string DeploymentStopped = "DeploymentStopped";
            public const string GroupStarted = "GroupStarted";
            public const string GroupStopped = "GroupStopped";
            public const string LoadSubscriptions = "LoadSubscriptions";
            /// <summary>
            /// The value is "LoadVms", not the member's name, so the recorded text is "LoadVms";
            /// renaming the member changes nothing recorded, but editing the string does.
            /// </summary>
            public const string LoadVmList = "LoadVms";
            public const string LoadWebSites = "LoadWebSites";
            public const string Metrics = "Metrics";
            public const string ProgrammaticAppExit = "ProgrammaticAppExit";
            public const string PurchaseCanceled = "PurchaseCanceled";
            public const string PurchaseFailed = "PurchaseFailed";
            public const string PurchaseStarted = "PurchaseStarted";
            public const string PurchaseStatusChanged = "PurchaseStatusChanged";
            public const string PurchaseSucceeded = "PurchaseSucceeded";
            public const string ViewModelClosed = "ViewModelClosed";
            public const string ViewModelNavigation = "ViewModelNavigation";
            public const string VirtualMachineStarted = "VirtualMachineStarted";
            public const string VirtualMachineStopped = "VirtualMachineStopped";
            public const string WebSiteStarted = "WebSiteStarted";
            public const string WebSiteStopped = "WebSiteStopped";
        }

        public static class Keys
        {
            /// <summary>
            /// Values in Keys often differ from member names: these two are "Success" and "Fail",
            /// and others contain spaces, such as "VMs per Group"; code matching recorded text must
            /// use the values.
            /// </summary>
            public const string AzureErrorDeserializationSuccess = "Success";
            public const string AzureErrorDeserializationFailed = "Fail";
            public const string CloudServices = "Cloud Services";
            public const string Groups = "Groups";
            public const string Subscriptions = "Subscriptions";
            public const string VirtualMachines = "Virtual Machines";
            public const string VmsInGroup = "VMs per Group";
            public const string WebSites = "WebSites";
            public const string WebSpaces = "WebSpaces";
        }

        public static class Values
        {
            public const string AppBar = "AppBar";
            public const string ToggleButton = "ToggleButton";
            public const string SwipeButton = "SwipeButton";
        }
    }
}
