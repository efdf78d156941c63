using Android.Util;
using Cirrious.CrossCore.Platform;

namespace Elnono.MobileAzureManager.Droid
{
    // MvvmCross trace that writes to the Android log, the trace level as the log priority.
    public class DebugTrace : IMvxTrace
    {
        public void Trace(MvxTraceLevel level, string tag, string message, params object[] args)
        {
            var text = args == null || args.Length == 0 ? message : string.Format(message, args);
            if (level == MvxTraceLevel.Error) Log.Error(tag, text);
            else if (level == MvxTraceLevel.Warning) Log.Warn(tag, text);
            else Log.Debug(tag, text);
        }
    }
}
