/*
 * View-model states. The aliases share a member's numeric value, so Busy equals Loading and
 * InitializeStarted equals FullScreenLoading.
 */
namespace Elnono.AppFactory.Framework.Mvvm 
{
    public enum ViewModelStatus
    {
        /// <summary>
        /// Zero, the value of an unset field, is None.
        /// </summary>
        None = 0,
        Loading = 1,
        FullScreenLoading = 2,
        Invalid = 3,
        Resetting = 4,
        Error = 5,
        RefreshStarted = 6,
        // Other names the callers use for the members above.
        IsIdle = None,
        Defaut = None,
        Nothing = None,
        Normal = None,
        Ok = None,
        Ready = None,
        Standby = None,
        Available = None,
        Completed = None,
        ViewModelLoaded = None,
        IsLoading = Loading,
        Busy = Loading,
        IsBusy = Loading,
        InitializeStarted = FullScreenLoading
    }
}
