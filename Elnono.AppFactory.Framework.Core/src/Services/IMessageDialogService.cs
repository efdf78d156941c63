/*
 * Declares the dialog service: plain messages given as text, a ResourceKey, or a title and text;
 * custom dialogs chosen by CustomDialogKey; and confirm dialogs that pass a bool result to an
 * async callback.
 */
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core.Provider;

namespace Elnono.AppFactory.Framework.Core.Services
{
    public interface IMessageDialogService
    {
        Task ShowAsync(string message);

        Task ShowAsync(ResourceKey resourceKey);

        Task ShowAsync(string title, string message);

        Task ShowCustomDialogAsync(CustomDialogKey key);

        Task ShowCustomConfirmDialogAsync(CustomDialogKey key, System.Func<bool, Task> action);

        Task ShowConfirmDialogAsync(string title, string message, string yesLabel, string noLabel, System.Func<bool, Task> action);

        /// <summary>
        /// These overloads take title and labels as ResourceKey values; the next one mixes a
        /// resource title with a literal message.
        /// </summary>
        Task ShowConfirmDialogAsync(ResourceKey title, ResourceKey message, ResourceKey yesLabel, ResourceKey noLabel, System.Func<bool, Task> action);

        Task ShowConfirmDialogAsync(ResourceKey title, string message, ResourceKey yesLabel, ResourceKey noLabel, System.Func<bool, Task> action);
    }
}
