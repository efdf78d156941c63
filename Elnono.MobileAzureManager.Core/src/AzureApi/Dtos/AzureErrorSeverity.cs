/*
 * Bit flags for how far an Azure error reaches; Unknown is 16|4|2 = 22, so it also tests true for
 * ThisSubscription and ThisRequestType.
 */
using System;

namespace Elnono.MobileAzureManager.Core.AzureApi.Dtos
{
    // from http://msdn.microsoft.com/en-us/library/azure/dd179438.aspx (column Error code)
    [Flags]
    public enum AzureErrorSeverity
    {
        None = 0,
        ThisRequest = 1,
        ThisRequestType = 2,
        ThisSubscription = 4,
        AllRequests = 8,
        Unknown = 16 | ThisSubscription | ThisRequestType,
    }
}
