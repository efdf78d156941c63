/*
 * Exposes only a file's path, which the logging channel appends to.
 */
namespace Elnono.AppFactory.Framework.Storage
{
    public interface IStorageFile
    {
        string Path { get; }
    }
}
