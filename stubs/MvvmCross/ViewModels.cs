// Stand-in for MvvmCross 3 (Cirrious.MvvmCross.ViewModels / .Views): view models, bundles, navigation requests, commands, app start.
using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Linq.Expressions;
using System.Reflection;
using System.Windows.Input;
using Cirrious.CrossCore;
using Cirrious.CrossCore.Core;
using Cirrious.MvvmCross.Views;

namespace Cirrious.MvvmCross.ViewModels
{
    public class MvxNotifyPropertyChanged : MvxMainThreadDispatchingObject, INotifyPropertyChanged
    {
        public event PropertyChangedEventHandler PropertyChanged;

        protected void RaisePropertyChanged<T>(Expression<Func<T>> property)
        {
            var body = property.Body is UnaryExpression u ? u.Operand : property.Body;
            RaisePropertyChanged(((MemberExpression)body).Member.Name);
        }

        protected void RaisePropertyChanged(string propertyName)
            => InvokeOnMainThread(() => PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(propertyName)));
    }

    public abstract class MvxNavigatingObject : MvxNotifyPropertyChanged
    {
        /// <summary>
        /// This stub resolves the view dispatcher from IoC, and the navigation helpers return false
        /// when none is registered. MvvmCross 3 instead casts the main-thread dispatcher singleton.
        /// </summary>
        private static IMvxViewDispatcher ViewDispatcher => Mvx.TryResolve<IMvxViewDispatcher>(out var d) ? d : null;

        protected bool ShowViewModel<TViewModel>(object parameterValuesObject = null) where TViewModel : IMvxViewModel
            => ViewDispatcher?.ShowViewModel(new MvxViewModelRequest(typeof(TViewModel), new MvxBundle(MvxBundle.ToDictionary(parameterValuesObject)), null, this)) ?? false;

        protected bool Close(IMvxViewModel viewModel) => ChangePresentation(new MvxClosePresentationHint(viewModel));

        protected bool ChangePresentation(MvxPresentationHint hint) => ViewDispatcher?.ChangePresentation(hint) ?? false;
    }

    public interface IMvxViewModel
    {
        void Init(IMvxBundle parameters);
        void ReloadState(IMvxBundle state);
        void Start();
        void SaveState(IMvxBundle state);
    }

    public abstract class MvxViewModel : MvxNavigatingObject, IMvxViewModel
    {
        public void Init(IMvxBundle parameters) => InitFromBundle(parameters);
        public void ReloadState(IMvxBundle state) => ReloadFromBundle(state);
        public void SaveState(IMvxBundle state) => SaveStateToBundle(state);
        public virtual void Start() { }
        protected virtual void InitFromBundle(IMvxBundle parameters) { }
        protected virtual void ReloadFromBundle(IMvxBundle state) { }
        protected virtual void SaveStateToBundle(IMvxBundle bundle) { }
    }

    public interface IMvxBundle
    {
        IDictionary<string, string> Data { get; }
    }

    public class MvxBundle : IMvxBundle
    {
        public MvxBundle(IDictionary<string, string> data = null)
        {
            Data = data ?? new Dictionary<string, string>();
        }

        public IDictionary<string, string> Data { get; }

        // A navigation parameter object as a string dictionary: a string dictionary is copied, otherwise each public property.
        public static IDictionary<string, string> ToDictionary(object parameters)
        {
            if (parameters == null) return new Dictionary<string, string>();
            if (parameters is IDictionary<string, string> dict) return new Dictionary<string, string>(dict);
            return parameters.GetType().GetProperties(BindingFlags.Public | BindingFlags.Instance)
                .Where(p => p.CanRead && p.GetIndexParameters().Length == 0)
                .ToDictionary(p => p.Name, p => p.GetValue(parameters)?.ToString());
        }
    }

    public class MvxViewModelRequest
    {
        public MvxViewModelRequest(Type viewModelType, IMvxBundle parameterBundle, IMvxBundle presentationBundle, object requestedBy)
        {
            ViewModelType = viewModelType;
            ParameterValues = parameterBundle?.Data ?? new Dictionary<string, string>();
            PresentationValues = presentationBundle?.Data ?? new Dictionary<string, string>();
            RequestedBy = requestedBy;
        }

        public Type ViewModelType { get; set; }
        public IDictionary<string, string> ParameterValues { get; set; }
        public IDictionary<string, string> PresentationValues { get; set; }
        public object RequestedBy { get; set; }
    }

    public abstract class MvxPresentationHint { }

    public class MvxClosePresentationHint : MvxPresentationHint
    {
        public MvxClosePresentationHint(IMvxViewModel viewModelToClose)
        {
            ViewModelToClose = viewModelToClose;
        }

        public IMvxViewModel ViewModelToClose { get; }
    }

    public class MvxCommand : ICommand
    {
        private readonly Action _execute;
        private readonly Func<bool> _canExecute;

        public MvxCommand(Action execute, Func<bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute();
        public void Execute(object parameter) { if (CanExecute(parameter)) _execute(); }
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public class MvxCommand<T> : ICommand
    {
        private readonly Action<T> _execute;
        private readonly Func<T, bool> _canExecute;

        public MvxCommand(Action<T> execute, Func<T, bool> canExecute = null)
        {
            _execute = execute;
            _canExecute = canExecute;
        }

        public event EventHandler CanExecuteChanged;
        public bool CanExecute(object parameter) => _canExecute == null || _canExecute(parameter is T t ? t : default(T));
        public void Execute(object parameter) { if (CanExecute(parameter)) _execute(parameter is T t ? t : default(T)); }
        public void RaiseCanExecuteChanged() => CanExecuteChanged?.Invoke(this, EventArgs.Empty);
    }

    public interface IMvxApplication
    {
        void Initialize();
    }

    public class MvxApplication : IMvxApplication
    {
        public virtual void Initialize() { }

        protected void RegisterAppStart<TViewModel>() where TViewModel : IMvxViewModel
            => Mvx.RegisterSingleton<IMvxAppStart>(new MvxAppStart<TViewModel>());
    }

    public interface IMvxAppStart
    {
        void Start(object hint = null);
    }

    public class MvxAppStart<TViewModel> : MvxNavigatingObject, IMvxAppStart where TViewModel : IMvxViewModel
    {
        /// <summary>
        /// MvvmCross's default app start ignores the hint and shows the view model without
        /// parameters. This stub passes the hint on as navigation parameters.
        /// </summary>
        public void Start(object hint = null) => ShowViewModel<TViewModel>(hint);
    }

    public interface IMvxViewModelLocator
    {
        IMvxViewModel Load(Type viewModelType, IMvxBundle parameterValues, IMvxBundle savedState);
    }

    public class MvxDefaultViewModelLocator : IMvxViewModelLocator
    {
        public virtual IMvxViewModel Load(Type viewModelType, IMvxBundle parameterValues, IMvxBundle savedState)
        {
            var viewModel = (IMvxViewModel)Mvx.IocConstruct(viewModelType);
            // This stub calls only IMvxViewModel.Init and ReloadState. MvvmCross 3's locator also
            // calls a view model's own public Init and ReloadState methods by reflection, filling
            // their parameters from the bundles, which this stub never does.
            viewModel.Init(parameterValues ?? new MvxBundle());
            if (savedState != null) viewModel.ReloadState(savedState);
            viewModel.Start();
            return viewModel;
        }
    }
}

namespace Cirrious.MvvmCross.Views
{
    using Cirrious.MvvmCross.ViewModels;

    public interface IMvxView
    {
        IMvxViewModel ViewModel { get; }
    }

    public interface IMvxViewPresenter
    {
        void Show(MvxViewModelRequest request);
        void ChangePresentation(MvxPresentationHint hint);
    }

    public interface IMvxViewDispatcher : IMvxMainThreadDispatcher
    {
        bool ShowViewModel(MvxViewModelRequest request);
        bool ChangePresentation(MvxPresentationHint hint);
    }

    // Hands navigation to the presenter on the main thread; the platform setup registers one as IMvxViewDispatcher.
    public class MvxViewDispatcher : IMvxViewDispatcher
    {
        private readonly IMvxMainThreadDispatcher _mainThread;
        private readonly IMvxViewPresenter _presenter;

        public MvxViewDispatcher(IMvxMainThreadDispatcher mainThread, IMvxViewPresenter presenter)
        {
            _mainThread = mainThread;
            _presenter = presenter;
        }

        public bool RequestMainThreadAction(Action action) => _mainThread.RequestMainThreadAction(action);
        public bool ShowViewModel(MvxViewModelRequest request) => RequestMainThreadAction(() => _presenter.Show(request));
        public bool ChangePresentation(MvxPresentationHint hint) => RequestMainThreadAction(() => _presenter.ChangePresentation(hint));
    }
}
