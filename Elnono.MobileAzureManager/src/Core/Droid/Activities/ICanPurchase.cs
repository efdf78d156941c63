/*
 * Lets billing code reach an Android Activity and hear its activity results through an event.
 */
using System;
using Android.App;
using Elnono.MobileAzureManager.Core.Droid.Common;

namespace Elnono.MobileAzureManager.Core.Droid.Activities
{
    public interface ICanPurchase
    {
        Activity MyActivity { get; }

        event EventHandler<OnActivityResultEventArgs> OnActivityResultReceived;
    }
}
