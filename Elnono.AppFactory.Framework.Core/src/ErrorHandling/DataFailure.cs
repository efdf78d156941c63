using Elnono.AppFactory.Framework.Core.Provider;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    /// <summary>
    /// DataIsExpired is 0, so a default value reads as expired data.
    /// </summary>
    public enum DataFailure
    {
        DataIsExpired,
        DataNotFound,
        // Another name the callers use for the member above.
        NotFound = DataNotFound
    }
}
