/*
 * The three abstract string methods are the only members a platform must implement. Every
 * ResourceKey overload resolves its texts first and then awaits the matching string method, so the
 * platform dialog sees only final strings. The confirm callback is passed through unchanged, so
 * the platform decides when to call it and with which bool. The custom dialog methods throw
 * NotImplementedException unless a platform overrides them.
 */
using System;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Provider;
using Elnono.AppFactory.Framework.Core.Services;

namespace Elnono.AppFactory.Framework.Services
{
    /// <summary>
    /// Platforms supply the plain-string dialogs. The ResourceKey overloads look up their texts
    /// through Dalveno.Resources and then pass them on.
    /// </summary>
    public abstract class BaseMessageDialogService : IMessageDialogService
    {
        public abstract Task ShowAsync(string message);
        public abstract Task ShowAsync(string title, string message);
        abstract public Task ShowConfirmDialogAsync(string title, string message, string yesLabel, string noLabel, Func<bool, Task> action);

        /// <summary>
        /// This is the default for platforms without custom dialogs, so calling it without an
        /// override fails at runtime rather than at compile time.
        /// </summary>
        public virtual Task ShowCustomDialogAsync(CustomDialogKey key)
        {
            throw new NotImplementedException("To use custom dialogs => the platform needs a specific implementation");
        }

        public virtual Task ShowCustomConfirmDialogAsync(CustomDialogKey key, Func<bool, Task> action)
        {
            throw new NotImplementedException("To use custom dialogs => the platform needs a specific implementation");
        }

        public async Task ShowAsync(ResourceKey resourceKey)
        {
            await ShowAsync(Dalveno.Resources.GetString(resourceKey));
        }

        public async Task ShowConfirmDialogAsync(ResourceKey title, ResourceKey message, ResourceKey yesLabel, ResourceKey noLabel, Func<bool, Task> action)
        {
            // All four texts are looked up before the dialog is shown, in the order title,
            // message, yes label, no label.
            await ShowConfirmDialogAsync(Dalveno.Resources.GetString(title), Dalveno.Resources.GetString(message), Dalveno.Resources.GetString(yesLabel), Dalveno.Resources.GetString(noLabel), action);
        }

        /// <summary>
        /// Use this overload for message text built at runtime. Only the title and button labels
        /// come from resources, and the message is shown exactly as given.
        /// </summary>
        public async Task ShowConfirmDialogAsync(ResourceKey title, string message, ResourceKey yesLabel, ResourceKey noLabel, Func<bool, Task> action)
        {
            await ShowConfirmDialogAsync(Dalveno.Resources.GetString(title), message, Dalveno.Resources.GetString(yesLabel), Dalveno.Resources.GetString(noLabel), action);
        }
    }
}
