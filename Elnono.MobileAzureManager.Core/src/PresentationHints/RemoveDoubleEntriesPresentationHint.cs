/*
 * Presentation hint that carries the view model it was created for. Sender is set only through the
 * constructor.
 */
namespace Elnono.MobileAzureManager.Core.PresentationHints
{
    #region Using Directives


    using Cirrious.MvvmCross.ViewModels;

    using Elnono.MobileAzureManager.Core.ViewModels;

    #endregion

    public class RemoveDoubleEntriesPresentationHint : MvxPresentationHint
    {

        #region Properties

        /// <summary>
        ///   The message sender
        /// </summary>
        public MamViewModel Sender { get; private set; }

        #endregion

        #region Constructors and Destructors

        /// <summary>
        /// The sender is stored as given, with no null check.
        /// </summary>
        public RemoveDoubleEntriesPresentationHint(MamViewModel sender)
        {
            Sender = sender;
        }

        #endregion
    }
}
