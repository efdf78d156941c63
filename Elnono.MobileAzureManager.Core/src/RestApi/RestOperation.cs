/*
 * The four CRUD operations; Create is 0 and so the default.
 */
namespace Elnono.MobileAzureManager.Core.RestApi
{
    public enum RestOperation
    {
        Create,
        Read,
        Update,
        Delete
    }
}
