/*
 * Lists two purchase failure reasons: product not found or a common failure.
 */
using Elnono.AppFactory.Framework.Core.Provider;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    public enum PurchaseFailure
    {
        ProductNotFound,

        Common
    }
}
