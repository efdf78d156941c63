/*
 * Carries the request code, result code and returned Intent of an activity result, unchanged, as
 * event data. Android may pass a null Intent.
 */
using System;
using Android.App;
using Android.Content;

namespace Elnono.MobileAzureManager.Core.Droid.Common
{
    /// <summary>
    /// The result another activity returned to a purchasing screen.
    /// </summary>
    public class OnActivityResultEventArgs : EventArgs
    {
        public OnActivityResultEventArgs(int requestCode, Result resultCode, Intent data)
        {
            RequestCode = requestCode;
            ResultCode = resultCode;
            Data = data;
        }

        public int RequestCode { get; private set; }
        public Result ResultCode { get; private set; }
        public Intent Data { get; private set; }
    }
}
