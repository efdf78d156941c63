/*
 * Reports the platform name as the fixed string "Android", which subclasses may override.
 */
using Elnono.AppFactory.Framework.Core.Services;

namespace Elnono.AppFactory.Framework.Droid.Services
{
	public class DroidPlatformService : IPlatformService
	{
		public virtual string Name
		{
			get
			{
				return "Android";
			}
		}
	}
}
