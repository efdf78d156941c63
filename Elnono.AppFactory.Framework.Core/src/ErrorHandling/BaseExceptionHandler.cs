using System;
using System.Threading.Tasks;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    /// <summary>
    /// Subclasses override the two hooks and return true to suppress the dialog.
    /// </summary>
    public class BaseExceptionHandler : IExceptionHandler
    {
        public virtual async Task HandleCommonExceptionsAsync(Exception exception)
        {
            // Only the first inner exception of an AggregateException is handled, and the others
            // are ignored.
            var aggregateException = exception as AggregateException;
            if (aggregateException != null)
            {
                exception = exception.InnerException;
            }

            var appException = exception as AppException;
            if (appException != null)
            {
                //check, if the exception has been handled by the app

                if (!await HandleAppExceptionsAsync(appException))
                {
                    //if not we will use the standard handling

                    Dalveno.Logger.LogVerbose("AppException '{0}' was not handled by viewmodel.", appException);

                    await Dalveno.MessageDialog.ShowAsync(appException.UserMessage);
                }
            }
                //check, if the exception has been handled by the app
            else if (!await HandleOtherExceptionsAsync(exception))
            {
                //if not we will use the standard handling
                Dalveno.Logger.LogCritical(exception, "Unknown exception was not handled by app.");

                // Wrapping the exception lets the dialog text come from AppException.UserMessage
                // like any other.
                appException = new UnhandledException();

                await Dalveno.MessageDialog.ShowAsync(appException.UserMessage);
            }
        }

        protected virtual Task<bool> HandleAppExceptionsAsync(AppException exception)
        {
            return Task.FromResult(false);
        }

        protected virtual Task<bool> HandleOtherExceptionsAsync(Exception exception)
        {
            return Task.FromResult(false);
        }
    }
}
