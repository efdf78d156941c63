using Elnono.AppFactory.Framework.Core.Resources;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    /// <summary>
    /// Exception for leaf nodes that are unhandled (a.k.a. not identified by ID).  Easier that creating a bunch of nested nodes with only one or a few codes.
    /// </summary>
    public class UnhandledException : AppException
    {
        /// <summary>
        /// Passes null to the base because this exception carries no failure reason.
        /// </summary>
        public UnhandledException()
            : base(null)
        {
            ExceptionMessage = CoreErrorMessages.UnknownError;
        }

        /// <summary>
        /// Returns null, since no reason is attached.
        /// </summary>
        public override string GetFailure()
        {
            return null;
        }
    }
}
