/*
 * Presentation hint with no data, so a presenter can act only on its type.
 */
namespace Elnono.MobileAzureManager.Core.PresentationHints
{
    #region Using Directives


    using Cirrious.MvvmCross.ViewModels;

    using Elnono.MobileAzureManager.Core.ViewModels;

    #endregion

    public class CloseApplicationNavigationHint : MvxPresentationHint
    {
    }
}
