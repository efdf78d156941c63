using System;
using Elnono.AppFactory.Framework.Mvvm;

namespace Elnono.MobileAzureManager.Core.ViewModels
{
    // Shows the full-screen loading state for the lifetime of a using block. On dispose the
    // previous status comes back, or None when hideOnDispose is set.
    public class UseFullScreenLoading : IDisposable
    {
        private readonly BaseViewModel _viewModel;
        private readonly ViewModelStatus _previousStatus;
        private readonly bool _hideOnDispose;

        public UseFullScreenLoading(BaseViewModel viewModel, bool hideOnDispose = false)
        {
            _viewModel = viewModel;
            _previousStatus = viewModel.Status;
            _hideOnDispose = hideOnDispose;
            viewModel.Status = ViewModelStatus.FullScreenLoading;
        }

        public void Dispose()
        {
            _viewModel.Status = _hideOnDispose ? ViewModelStatus.None : _previousStatus;
        }
    }
}
