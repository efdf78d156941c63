/*
 * Test helpers that put a recording exception handler and a logging service that ignores every
 * call into the global Mvx container, so framework code can run without real logging.
 */
using System;
using System.Collections.Generic;
using System.Reflection;
using System.Threading.Tasks;
using Cirrious.CrossCore;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;

namespace MobileAzureManager.Tests.Framework
{
    public class NoopProxy : DispatchProxy
    {
        /// <summary>
        /// Every intercepted call returns null without doing anything.
        /// </summary>
        protected override object Invoke(MethodInfo targetMethod, object[] args) => null;
    }

    internal sealed class RecordingExceptionHandler : IExceptionHandler
    {
        /// <summary>
        /// Exceptions are kept in arrival order so tests can assert on exactly what was handed
        /// over.
        /// </summary>
        public readonly List<Exception> Handled = new List<Exception>();

        public Task HandleCommonExceptionsAsync(Exception exception)
        {
            Handled.Add(exception);
            return Task.CompletedTask;
        }
    }

    // Tests that register services in the global Mvx container share the "Mvx" collection, so they run one at a time.
    internal static class FrameworkServices
    {
        public static RecordingExceptionHandler Register()
        {
            var handler = new RecordingExceptionHandler();
            Mvx.RegisterSingleton<IExceptionHandler>(handler);
            Mvx.RegisterSingleton<ILoggingService>(DispatchProxy.Create<ILoggingService, NoopProxy>());
            Dalveno.UseSingletons = false;
            return handler;
        }
    }
}
