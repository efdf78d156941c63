using System;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

#if WINDOWS_PHONE || WINDOWS_UNIVERSAL || DROID || IOS 

using Debug = Elnono.AppFactory.Debugger;

#endif


namespace Elnono.AppFactory.Framework.Services
{
    public class DefaultLoggingService : ILoggingService
    {

		public LoggingLevel ApplicationLogLevel { get; set; }

		protected readonly IList<ILoggingChannel> Channels;

		public DefaultLoggingService(LoggingLevel level =  LoggingLevel.Information)
		{
			this.ApplicationLogLevel = level;
			this.Channels = new List<ILoggingChannel>();
            SetupChannels();
        }

		public virtual void SetupChannels()
		{
            Channels.Add(new DebugLoggingChannel());
            Channels.Add(new FileLoggingChannel("Default"){ Enabled = true, Level = LoggingLevel.Verbose });
		}
        #region ILoggingService Members

        public void LogVerbose(string eventString, params object[] args)
        {
            if (ApplicationLogLevel > LoggingLevel.Verbose) return;

            var channels = from c
                        in Channels
                           where c.Level <= LoggingLevel.Verbose
                           select c;

            foreach (var channel in channels)
            {
                channel.LogVerbose(eventString, args);
            }
        }

        public void LogInformation(string eventString, params object[] args)
        {
			if (ApplicationLogLevel > LoggingLevel.Information) return;

			var channels = from c
			                        in Channels
			               where c.Level <= LoggingLevel.Information
			                        select c;

			foreach (var channel in channels)
			{
				channel.LogInformation(eventString, args);
			}
        }

		public void LogWarning(Exception exception, string eventString, params object[] args)
		{
			if (ApplicationLogLevel > LoggingLevel.Warning) return;

			var channels = from c
			                        in Channels
			               where c.Level <= LoggingLevel.Warning
			                        select c;

			foreach (var channel in channels)
			{
				channel.LogWarning(eventString, args);
			}
		}

        public void LogWarning(string eventString, params object[] args)
        {
			if (ApplicationLogLevel > LoggingLevel.Warning) return;

			var channels = from c
			                        in Channels
			               where c.Level <= LoggingLevel.Warning
			                        select c;

			foreach (var channel in channels)
			{
				channel.LogWarning(eventString, args);	
			}
        }

        public void LogError(Exception exception, string eventString, params object[] args)
        {
			if (ApplicationLogLevel > LoggingLevel.Error) return;

			var channels = from c
			                        in Channels
			               where c.Level <= LoggingLevel.Error
			                        select c;

			foreach (var channel in channels)
			{
				channel.LogError(exception, eventString, args);
			}
        }

        public void LogError(string eventString, params object[] args)
        {
			if (ApplicationLogLevel > LoggingLevel.Error) return;

			var channels = from c
			                        in Channels
			               where c.Level <= LoggingLevel.Error
			                        select c;

			foreach (var channel in channels)
			{
				channel.LogError(eventString, args);
			}
        }

        public void LogCritical(Exception exception, string eventString, params object[] args)
        {
			if (ApplicationLogLevel > LoggingLevel.Critical) return;

			var channels = from c
			                        in Channels
			               where c.Level <= LoggingLevel.Critical
			                        select c;

			foreach (var channel in channels)
			{
				channel.LogCritical(exception, eventString, args);
			}
        }

        public void LogCritical(string eventString, params object[] args)
        {
			if (ApplicationLogLevel > LoggingLevel.Critical) return;

			var channels = from c
			                        in Channels
			               where c.Level <= LoggingLevel.Critical
			                        select c;

			foreach (var channel in channels)
			{
				channel.LogCritical(eventString, args);
			}
        }

        #endregion

    }
}
