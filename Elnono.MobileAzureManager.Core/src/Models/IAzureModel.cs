/*
 * Contract for models identified by a string UniqueId.
 */
namespace Elnono.MobileAzureManager.Core.Models
{
    public interface IAzureModel
    {
        string UniqueId { get; }
    }
}
