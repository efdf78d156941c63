namespace Elnono.AppFactory.Framework.Mvvm 
{
    /// <summary>
    /// Describes what a screen is doing; None means idle.
    /// </summary>
    public enum ViewModelStatus
    {
        None = 0,
        Loading = 1,
        /// <summary>
        /// Loading that covers the whole screen.
        /// </summary>
        FullScreenLoading = 2,
        Invalid = 3
    }
}
