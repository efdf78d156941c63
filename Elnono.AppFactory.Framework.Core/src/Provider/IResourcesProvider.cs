/*
 * Declares string lookup by ResourceKey, with an overload taking extra arguments.
 */
namespace Elnono.AppFactory.Framework.Core.Provider
{
    public interface IResourcesProvider
    {
        string GetString(ResourceKey key);

        string GetString(ResourceKey key, params object[] args);
    }
}
