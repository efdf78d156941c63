/*
 * Builds the exception for failed in-app purchases. Whatever PurchaseFailure reason is passed, the
 * constructor sets the message to the single Purchase_Common resource string.
 */
using Elnono.AppFactory.Framework.Core.Resources;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
    {
    /// <summary>
    /// Exception for in-app purchases
    /// </summary>
    public class PurchaseException : AppException<PurchaseFailure>
    {
        public PurchaseException(PurchaseFailure reason, string customMessage = null)
            : base(reason, customMessage)
        {
            ExceptionMessage = CoreErrorMessages.Purchase_Common;
        }

    }
    }
