/*
 * Holds a key naming a custom dialog and a product's id, name and formatted price.
 */
namespace Elnono.AppFactory.Framework.Core.Services
{
    /// <summary>
    /// As a struct, a default CustomDialogKey has a null Key.
    /// </summary>
    public struct CustomDialogKey
    {
        public string Key
        {
            get;
            set;
        }
    }

    public class ProductInformation
    {
        public string Id
        {
            get;
            set;
        }
        public string Name
        {
            get;
            set;
        }
        public string FormattedPrice
        {
            get;
            set;
        }
    }
}
