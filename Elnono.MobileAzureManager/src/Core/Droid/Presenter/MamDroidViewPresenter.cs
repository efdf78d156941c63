/*
 * Android presenter for MvvmCross that keeps its own list of live activities and a stack of shown
 * view model requests, and uses them to handle presentation hints specific to this app. Lifetime
 * events subscribed in the constructor add and remove activities in creation order. Show pushes
 * each request, and Close pops the top request when it matches the closed view model's type.
 * ChangePresentation uses both collections to return home, to finish back past an earlier
 * duplicate screen, or to finish every activity. Any hint it does not handle, or cannot act on,
 * goes to the base presenter.
 */
using Android.App;
using Cirrious.CrossCore;
using Cirrious.MvvmCross.Droid.Views;
using Cirrious.MvvmCross.ViewModels;
using Cirrious.MvvmCross.Views;
using System.Collections.Generic;
using Elnono.MobileAzureManager.Core.Droid.Activities;
using Elnono.MobileAzureManager.Core.Droid.LifeTimeMonitoring;
using Elnono.MobileAzureManager.Core.PresentationHints;
using Elnono.MobileAzureManager.Core.ViewModels;
using System.Linq;
using MvxViewModelRequest = Cirrious.MvvmCross.ViewModels.MvxViewModelRequest;

namespace Elnono.MobileAzureManager.Core.Droid.Presenter
{
    public class MamDroidViewPresenter : MvxAndroidViewPresenter
    {
        public MamDroidViewPresenter()
        {
            // The lifetime service is resolved from the container, so it must be registered before
            // this presenter is built; its events keep _activityList in step with running
            // activities.
            var lifeTimeMonitoringService = Mvx.Resolve<ILifeTimeChanged>();
            lifeTimeMonitoringService.OnActivityCreated += OnActivityCreated;
            lifeTimeMonitoringService.OnActivityDestroyed += OnActivityDestroyed;
        }

        /// <summary>
        /// Activities in the order they were created; index 0 is treated as the root that home
        /// navigation returns to.
        /// </summary>
        private readonly IList<Activity> _activityList = new List<Activity>();
        private readonly Stack<MvxViewModelRequest> _requestStack = new Stack<MvxViewModelRequest>();

        public IMvxViewModel CurrentViewModel
        {
            get
            {
                // Null when there is no current activity or it is not an MvxActionBarActivity.
                var xamarinFormAndroidActivity = Activity as MvxActionBarActivity;

                return xamarinFormAndroidActivity != null ? xamarinFormAndroidActivity.ViewModel : null;
            }
        }

        private void OnActivityDestroyed(object sender, ActivityEventArgs e)
        {
            if (!_activityList.Contains(e.Activity))
                return;

            _activityList.Remove(e.Activity);
        }

        private void OnActivityCreated(object sender, ActivityEventArgs e)
        {
            _activityList.Add(e.Activity);
        }

        public override void Show(MvxViewModelRequest request)
        {
            base.Show(request);

            _requestStack.Push(request);
        }

        public override void Close(IMvxViewModel viewModel)
        {
            base.Close(viewModel);

            var request = _requestStack.Count > 0 ? _requestStack.Peek() : null;

            // The stack is popped only when the closed view model's type matches the top request,
            // so closing a view model that was not the latest shown leaves the stack unchanged.
            if (request != null && request.ViewModelType == viewModel.GetType())
            {
                _requestStack.Pop();
            }
        }

        public override void ChangePresentation(MvxPresentationHint hint)
        {
            if (hint is NavigateHomePresentationHint)
            {
                // If NavigateHome cannot act, because there is no current or root activity,
                // control falls through to the base presenter.
                if (NavigateHome())
                {
                    return;
                }
            }
            else if (hint is RemoveDoubleEntriesPresentationHint)
            {
                var viewModel = (hint as RemoveDoubleEntriesPresentationHint).Sender;
                // Only these two detail screens are checked for an earlier duplicate.
                if (viewModel is VirtualMachineDetailsViewModel || viewModel is GroupDetailsViewModel)
                {
                    if (ClearBackstackFromSpecificEntries(viewModel))
                    {
                        return;
                    }
                }
            }
            else if (hint is CloseApplicationNavigationHint)
            {
                // Finishes every open activity, the top one first, so the app is left.
                for (int i = _activityList.Count - 1; i >= 0; --i)
                {
                    _activityList[i].Finish();
                }
                return;
            }
            base.ChangePresentation(hint);
        }

        private bool NavigateHome()
        {
            if (Activity == null)
                return false;

            var first = _activityList.FirstOrDefault();

            if (first == null || first.Intent == null)
                return false;

            // A stack enumerates from its top, so this is the most recently shown request, and it
            // is the only one kept after the reset.
            var lastEntry = _requestStack.FirstOrDefault();

            _requestStack.Clear();
            _requestStack.Push(lastEntry);

            Activity.NavigateUpTo(first.Intent);
            return true;
        }

        private bool ClearBackstackFromSpecificEntries(MamViewModel viewModel)
        {
            // The oldest activity showing the same view model type with the same first bundle
            // data.
            var firstActivityOfSameViewModel = _activityList.FirstOrDefault(a => IsSameViewModel(viewModel, a));

            if (firstActivityOfSameViewModel == null)
            {
                return false;
            }

            var firstSameActivityIndex = _activityList.IndexOf(firstActivityOfSameViewModel);

            // Index 0 is the root activity, which is never finished here.
            if (firstSameActivityIndex < 1)
            {
                return false;
            }

            // Example: with activities [A,B,C,D] and a match at index 2, requests are popped until
            // one remains, then D and C are finished, top first, so the matching activity itself
            // also closes.
            while (_requestStack.Count > (firstSameActivityIndex - 1))
            {
                _requestStack.Pop();
            }

            for (int i = _activityList.Count - 1; i >= firstSameActivityIndex; --i)
            {
                _activityList[i].Finish();
            }

            return true;
        }

        private static bool IsSameViewModel(MamViewModel viewModel, Activity activity)
        {
            // The types must match exactly, and activities that are not MvvmCross views never
            // match.
            if (!(activity is IMvxView) || (activity as IMvxView).ViewModel.GetType() != viewModel.GetType())
                return false;

            var viewModelOfActivity = (activity as IMvxView).ViewModel as MamViewModel;
            if (viewModelOfActivity == null)
                return false;

            var originBundles = viewModelOfActivity.GetBundleParameter();
            var parameterBundles = viewModel.GetBundleParameter();


            // Only the first bundle on each side is compared; a missing bundle gives null data,
            // which CompareStringDicts treats as a mismatch.
            var originBundle = originBundles != null && originBundles.Length >= 1 ? originBundles[0] : null;
            var parameterBundle = parameterBundles != null && parameterBundles.Length >= 1 ? parameterBundles[0] : null;

            var bundle1 = originBundle == null ? null : originBundle.Data;
            var bundle2 = parameterBundle == null ? null : parameterBundle.Data;

            return CompareStringDicts(bundle1, bundle2);
        }

        private static bool CompareStringDicts(IDictionary<string, string> bundle1, IDictionary<string, string> bundle2)
        {
            // Two null dictionaries also count as different.
            if (bundle1 == null || bundle2 == null)
                return false;

            if (bundle1.Count != bundle2.Count)
                return false;

            foreach (var entry in bundle1)
            {
                string x;
                if (!bundle2.TryGetValue(entry.Key, out x))
                    return false;

                // The static object.Equals treats two null values as equal.
                if (!Equals(entry.Value, x))
                    return false;
            }

            return true;
        }
    }
}
