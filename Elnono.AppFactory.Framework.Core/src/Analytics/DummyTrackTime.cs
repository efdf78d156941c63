/*
 * Time-measurement handle that measures nothing: Stop and Dispose do nothing, and Data always
 * returns null.
 */
using System.Collections.Generic;

namespace Elnono.AppFactory.Framework.Core.Analytics
{
    public class DummyTrackTime : ITrackTime
    {
        public void Dispose()
        {
        }

        public IDictionary<string, string> Data
        {
            get { return null; }
        }

        public void Stop()
        {
        }
    }
}
