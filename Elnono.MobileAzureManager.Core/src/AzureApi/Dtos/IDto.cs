/*
 * Contract for transfer objects that expose a string UniqueId.
 */
namespace Elnono.MobileAzureManager.Core.AzureApi.Dtos
{
    public interface IDto
    {
        string UniqueId { get; }
    }
}
