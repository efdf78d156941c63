using Elnono.AppFactory.Framework.Services;

namespace Elnono.MobileAzureManager.Common
{
    /// <summary>
    /// The app's daily log file; DroidErrorLogSendService sends it.
    /// </summary>
    public class MamFileLoggingChannel : FileLoggingChannel
    {
        public MamFileLoggingChannel(string name)
            : base(name)
        {
        }
    }
}
