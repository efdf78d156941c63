/*
 * Sends log output to a debug channel and to a file channel named "Default". The file channel's
 * own level is set to Verbose, separate from the level passed to the constructor.
 */
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Services;
using Elnono.MobileAzureManager.Common;

namespace Elnono.MobileAzureManager.Services
{
    public class MamLoggingService : DefaultLoggingService
    {
        public MamLoggingService(LoggingLevel level = LoggingLevel.Information) : base(level)
        {
        }
        
        public override void SetupChannels()
        {
            Channels.Add(new DebugLoggingChannel());
            Channels.Add(new MamFileLoggingChannel("Default")
            {
                Enabled = true,
                Level = LoggingLevel.Verbose
            });
        }
    }
}
