using Cirrious.MvvmCross.ViewModels;

namespace Elnono.MobileAzureManager.Core.Presenter
{
    /// <summary>
    /// Defines a presenter allowing Views and ViewModels to show the user what is currently rendered.
    /// </summary>
    public interface ICurrentViewModelPresenter
    {
        /// <summary>
        /// Gets the currently rendered viewModel.
        /// </summary>
        /// <value>The current viewModel.</value>
        IMvxViewModel CurrentViewModel { get; }
    }
}
