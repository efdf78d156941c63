/*
 * Exposes a platform name as a string.
 */
namespace Elnono.AppFactory.Framework.Core.Services
{
    public interface IPlatformService
    {
        string Name { get; }
    }
}
