using System;
using System.Threading.Tasks;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.Diagnostics;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Services;
using Elnono.MobileAzureManager.Core.Utils;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    /// <summary>
    /// This class provides base Model-View-ViewModel related methods. This is the top class in the hirearchy so any
    /// overriden methods shoud peform logic relating to the entire app as coding rules will not necessarily be respected
    /// in any other base classes.
    /// </summary>
    public abstract class MamBaseViewModel : BaseViewModel
    {
        protected readonly IWebAppsManager WebAppsManager;

        protected MamBaseViewModel(IWebAppsManager webAppsManager)
        {
            WebAppsManager = webAppsManager;
        }

        /// <summary>
        /// Hook for subclasses to refresh the enabled state of their commands; it does nothing
        /// here.
        /// </summary>
        public virtual void RaiseCommandsHaveChanged()
        {
        }

        protected override async Task CloseAsync()
        {
            Dalveno.Logger.LogInformation("Closing view model '{0}'.", GetType().Name);

            // The loading overlay stays up until the close finishes, even if it throws; disposing
            // the scope hides it again.
            using (new UseFullScreenLoading(this, true))
                await base.CloseAsync();
        }

        protected override async Task ShowViewModelAsync<TViewModel>(object parameter = null)
        {
            Dalveno.Logger.LogInformation("Showing view model '{0}'.", typeof(TViewModel).Name);

            // The overlay covers the whole navigation so the user cannot start a second one while
            // it runs.
            using (new UseFullScreenLoading(this, true))
                await base.ShowViewModelAsync<TViewModel>(parameter);
        }
    }
}
