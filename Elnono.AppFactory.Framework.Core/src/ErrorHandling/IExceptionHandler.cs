using System;
using System.Threading.Tasks;

namespace Elnono.AppFactory.Framework.Core.ErrorHandling
{
    /// <summary>
    /// <para id="exception-handling-concept">The <see cref="IExceptionHandler"/> service handles exceptions resolved from the IService locator. </para>
    /// </summary>
    public interface IExceptionHandler
    {
        /// <summary>
        /// Asynchronous, so callers must await it for the handling, which may show a dialog, to
        /// finish.
        /// </summary>
        Task HandleCommonExceptionsAsync(Exception exception);
    }
}
