/*
 * Declares string settings storage keyed by string: save, load and remove.
 */
namespace Elnono.AppFactory.Framework.Core.Provider
{
    public interface ISettingsProvider
    {
        void Save(string key, string value);

        string Load(string key);

        void Remove(string key);
    }
}
