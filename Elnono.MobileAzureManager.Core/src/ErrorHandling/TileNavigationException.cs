/*
 * Error carrying a message for the user, exposed as UserMessage; the base gets a null message and
 * GetFailure returns null.
 */
using Elnono.AppFactory.Framework.Core.ErrorHandling;

namespace Elnono.MobileAzureManager.Core.ErrorHandling
{
    public class TileNavigationException : AppException
    {
        private readonly string _userMessage;

        public TileNavigationException(string userMessage) : base(null)
        {
            _userMessage = userMessage;
        }
        
        public override string UserMessage { get { return _userMessage; } }

        public override string GetFailure()
        {
            return null;
        }
    }
}
