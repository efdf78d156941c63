/*
 * Raises events when an Android Activity is created or destroyed, for tracking activity lifetimes.
 */
using System;

namespace Elnono.MobileAzureManager.Core.Droid.LifeTimeMonitoring
{
    public interface ILifeTimeChanged
    {
        event EventHandler<ActivityEventArgs> OnActivityCreated;
        event EventHandler<ActivityEventArgs> OnActivityDestroyed;
    }
}
