/*
 * Contract for asynchronously showing a custom dialog selected by a CustomDialogKey.
 */
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Services;

namespace Elnono.MobileAzureManager.Core.Droid.Common
{
    public interface IMamDialog
    {
        Task Show(CustomDialogKey key);
    }
}
