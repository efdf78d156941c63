using Cirrious.CrossCore.IoC;
using Cirrious.MvvmCross.ViewModels;
using Elnono.AppFactory.Framework.Core.Http;
using Elnono.MobileAzureManager.Core.ViewModels;

namespace Elnono.MobileAzureManager.Core
{
    /// <summary>
    /// To start the app.
    /// </summary>
    public class App : MvxApplication
    {
        #region Methods

        /// <summary>
        /// Initializes the application.
        /// </summary>
        public override void Initialize()
        {
            // register all services as lazy singletons
            this.CreatableTypes()
                .EndingWith("Service")
                .AsInterfaces()
                .RegisterAsLazySingleton();

            // register app start view model 'Overview'
            RegisterAppStart<OverviewViewModel>();
        }

        #endregion
    }
}
