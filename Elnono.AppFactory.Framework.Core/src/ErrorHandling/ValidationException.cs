/*
 * Exception for field-level validation problems. It carries no failure code, so GetFailure returns
 * null and the message is Validation_Unknown.
 */
using System.Collections.Generic;
using Elnono.AppFactory.Framework.Core.Resources;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    /// <summary>
    /// Exception for validation errors for data entries
    /// </summary>
    public class ValidationException : AppException
    {
        public ValidationException()
            : base(null)
        {
            ExceptionMessage = CoreErrorMessages.Validation_Unknown;
        }

        /// <summary>
        /// Not set by the constructor, so it stays null until a caller assigns it.
        /// </summary>
        public IList<ValidationError> Errors { get; set; }

        public override string GetFailure()
        {
            return null;
        }
    }

}
