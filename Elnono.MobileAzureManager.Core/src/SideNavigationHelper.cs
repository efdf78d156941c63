/*
 * Lets static callers request an MvvmCross presentation change through one private shared
 * instance, whose ChangePresentation passes the hint to the base navigating object and returns its
 * result.
 */
using Cirrious.MvvmCross.ViewModels;

namespace Elnono.MobileAzureManager.Core
{
    public class SideNavigationHelper : MvxNavigatingObject
    {
        private static readonly SideNavigationHelper Instance = new SideNavigationHelper();

        private SideNavigationHelper()
        {
        }

        public static bool PresentationChange(MvxPresentationHint hint)
        {
            return Instance.ChangePresentation(hint);
        }

        public bool ChangePresentation(MvxPresentationHint hint)
        {
            return base.ChangePresentation(hint);
        }
    }
}
