/*
 * Selects the exception message for data that is missing or expired from the CoreErrorMessages
 * resource strings. The choice follows the Failure set through the base constructor.
 */
using Elnono.AppFactory.Framework.Core.Resources;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    /// <summary>
    /// Exception, for data that is not available or valid
    /// </summary>
    public class DataException : AppException<DataFailure>
    {
        public DataException(DataFailure reason, string customMessage = null)
            : base(reason, customMessage)
        {
            switch (this.Failure)
            {
                case DataFailure.DataIsExpired:
                    ExceptionMessage = CoreErrorMessages.Data_DataIsExpired;
                    break;
                case DataFailure.DataNotFound:
                    ExceptionMessage = CoreErrorMessages.Data_DataNotFound;
                    break;
                // Every DataFailure value other than DataIsExpired and DataNotFound gets the
                // generic UnknownError message.
                default:
                    ExceptionMessage = CoreErrorMessages.UnknownError;
                    break;
            }
        }
    }
}
