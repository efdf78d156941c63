/*
 * Empty presentation hint, distinguished from other hints only by its type.
 */
namespace Elnono.MobileAzureManager.Core.PresentationHints
{
    #region Using Directives


    using Cirrious.MvvmCross.ViewModels;

    #endregion

    public class NavigateHomePresentationHint : MvxPresentationHint
    {
    }
}
