/*
 * Gives static access to seven framework services resolved through the Mvx container from
 * Cirrious.CrossCore. The static constructor wraps each service in a Lazy, so while UseSingletons
 * is true the first read of a property calls Mvx.Resolve once and later reads return that cached
 * instance. With UseSingletons false, each read resolves again and the Lazy values are bypassed. A
 * service must be registered in Mvx before its property is first read.
 */
using System;
using Cirrious.CrossCore;
using Elnono.AppFactory.Framework.Core.Analytics;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Core.Provider;
using Elnono.AppFactory.Framework.Core.Services;

namespace Elnono.AppFactory.Framework.Core
{
    /// <summary>
    /// Quick access for some Framework infrastructure classes api.
    /// </summary>
    public class Dalveno
    {
        private static readonly Lazy<IMessageDialogService>         MessageDialogInstance;
        private static readonly Lazy<IExceptionHandler>             ExceptionHandlerInstance;
        private static readonly Lazy<ISettingsProvider>             SettingsInstance;
        private static readonly Lazy<ILoggingService>               LoggerInstance;
        private static readonly Lazy<IResourcesProvider>            ResourceInstance;
        private static readonly Lazy<ITrackingService>              TrackingServiceInstance;
        private static readonly Lazy<IPlatformService>              PlatformServiceInstance;

        /// <summary>
        /// Set to true by the static constructor; it can be changed at any time and takes effect on
        /// the next property read.
        /// </summary>
        public static bool UseSingletons { get; set; }

        /// <summary>
        /// Only Lazy wrappers are created here, so type initialization never calls Mvx.Resolve and
        /// cannot fail on a missing registration.
        /// </summary>
        static Dalveno()
        {
            MessageDialogInstance       = GetLazyInstance<IMessageDialogService>();
            ExceptionHandlerInstance    = GetLazyInstance<IExceptionHandler>();
            SettingsInstance            = GetLazyInstance<ISettingsProvider>();
            LoggerInstance              = GetLazyInstance<ILoggingService>();
            ResourceInstance            = GetLazyInstance<IResourcesProvider>();
            TrackingServiceInstance     = GetLazyInstance<ITrackingService>();
            PlatformServiceInstance     = GetLazyInstance<IPlatformService>();

            UseSingletons = true;
        }

        /// <summary>
        /// The method group is passed as the factory without being invoked; a Lazy built this way
        /// caches an exception thrown by Mvx.Resolve, so later singleton reads rethrow it even
        /// after the service is registered.
        /// </summary>
        private static Lazy<T> GetLazyInstance<T>() where T : class
        {
            return new Lazy<T>(Mvx.Resolve<T>);
        }
	    
        public static IMessageDialogService MessageDialog
        {
            get { return UseSingletons ? MessageDialogInstance.Value : Mvx.Resolve<IMessageDialogService>(); }
        }

        public static IExceptionHandler ExceptionHandler
        {
            get { return UseSingletons ? ExceptionHandlerInstance.Value : Mvx.Resolve<IExceptionHandler>(); }
        }

        public static ISettingsProvider Settings
        {
            get { return UseSingletons ? SettingsInstance.Value : Mvx.Resolve<ISettingsProvider>(); }
        }

        public static ILoggingService Logger
        {
            get { return UseSingletons ? LoggerInstance.Value : Mvx.Resolve<ILoggingService>(); }
        }

        public static IResourcesProvider Resources
        {
            get { return UseSingletons ? ResourceInstance.Value : Mvx.Resolve<IResourcesProvider>(); }
        }

        public static ITrackingService Tracker
        {
            get { return UseSingletons ? TrackingServiceInstance.Value : Mvx.Resolve<ITrackingService>(); }
        }

        public static IPlatformService Platform
        {
            get { return UseSingletons ? PlatformServiceInstance.Value : Mvx.Resolve<IPlatformService>(); }
        }
    }
} 
