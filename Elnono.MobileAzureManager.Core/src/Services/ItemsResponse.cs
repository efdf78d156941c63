/*
 * Result of a list query, holding the items and an Azure error exactly as given, with no checks;
 * HasError is true exactly when Error is non-null.
 */
using System.Collections.Generic;
using Elnono.MobileAzureManager.Core.AzureApi.Dtos;

namespace Elnono.MobileAzureManager.Core.Services
{
    public class ItemsResponse<TDto>
    {
        public ItemsResponse(IList<TDto> items, AzureError error)
        {
            Items = items;
            Error = error;
        }

        public IList<TDto> Items { get; private set; }

        public AzureError Error { get; private set; }

        public bool HasError
        {
            get { return Error != null; }
        }
    }
}
