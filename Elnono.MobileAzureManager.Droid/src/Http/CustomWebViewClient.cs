/*
 * Links page loading in a WebView to the status of the hosting activity's view model. Page start
 * sets the status to loading, and both finish and error set it back to loaded. Errors are logged,
 * mapped to an app exception and passed to an exception handler resolved from the Mvx container.
 * Each intercepted request copies the WebView's cookies for its URL into the custom cookie store
 * on a background task. A request to the publish settings path also runs the view model's command
 * with that URI when the view model is an AddSubscriptionViewModel.
 */
using System;
using System.Threading.Tasks;
using Android.Graphics;
using Android.OS;
using Android.Webkit;
using Cirrious.CrossCore;
using Elnono.AppFactory.Framework.Core;
using Elnono.AppFactory.Framework.Core.ErrorHandling;
using Elnono.AppFactory.Framework.Mvvm;
using Elnono.MobileAzureManager.Core.Droid.Common;
using Elnono.MobileAzureManager.Core.ViewModels;
using Elnono.MobileAzureManager.Droid.Activities;

namespace Elnono.MobileAzureManager.Droid.Http
{
    public class CustomWebViewClient : WebViewClient
    {
        #region Fields

        /// <summary>
        /// Activity whose ViewModel gets the status updates and the publish settings command; it is
        /// dereferenced on every page event.
        /// </summary>
        private readonly MamActivity _addSubscriptionView;

        #endregion

        #region Constructor

        public CustomWebViewClient(MamActivity addSubscriptionView)
        {
            _addSubscriptionView = addSubscriptionView;
        }

        #endregion

        #region Public methods

        // For API level 21 and above
        public override WebResourceResponse ShouldInterceptRequest(WebView view, IWebResourceRequest request)
        {
            // This overload acts only from API 21 and the string overload only below it, so each
            // request is intercepted by at most one of them.
            if (Build.VERSION.SdkInt >= BuildVersionCodes.Lollipop)
            {
                InterceptRequest(request.Url.ToString());
            }
            return base.ShouldInterceptRequest(view, request);
        }

        // For API level below 21
        [Obsolete("deprecated")]
        public override WebResourceResponse ShouldInterceptRequest(WebView view, string url)
        {
            if (Build.VERSION.SdkInt < BuildVersionCodes.Lollipop)
            {
                InterceptRequest(url);
            }
            return base.ShouldInterceptRequest(view, url);
        }

        public override bool ShouldOverrideUrlLoading(WebView view, string url)
        {
            // Loading the URL in this same view and returning true keeps navigation inside this
            // WebView.
            view.LoadUrl(url);
            return true;
        }

        public override void OnPageStarted(WebView view, string url, Bitmap favicon)
        {
            _addSubscriptionView.ViewModel.Status = ViewModelStatus.IsLoading;
            base.OnPageStarted(view, url, favicon);
        }

        public override void OnPageFinished(WebView view, string url)
        {
            _addSubscriptionView.ViewModel.Status = ViewModelStatus.ViewModelLoaded;
            base.OnPageFinished(view, url);
        }

        public override async void OnReceivedError(WebView view, ClientError errorCode, string description, string failingUrl)
        {
            _addSubscriptionView.ViewModel.Status = ViewModelStatus.ViewModelLoaded;

            // Only the error code and description are logged, not the failing URL.
            Dalveno.Logger.LogVerbose("ErrorCode '{0}' while loading web page: {1}", errorCode, description);
            var exception = MapClientErrorToAppException(errorCode);
            // The handler is resolved again on every error. Because the method is async void, the
            // base call runs only after handling completes, and an exception from the handler is
            // not caught here.
            var exceptionHandler = Mvx.Resolve<IExceptionHandler>();
            await exceptionHandler.HandleCommonExceptionsAsync(exception);

            base.OnReceivedError(view, errorCode, description, failingUrl);
        }

        #endregion

        #region Private methods

        private void InterceptRequest(string url)
        {
            // The Uri is parsed on the calling thread, so a URL that is not absolute throws here
            // before the task starts.
            var uri = new Uri(url);

            // The work is not awaited, so the request goes on to the base implementation without
            // waiting for the cookie copy or the command.
            Task.Run(() =>
            {
                CustomCookieManager.AddToCookieSettings(url, CookieManager.Instance.GetCookie(url));

                // Only the path is compared, exactly and case-sensitively, so host and query are
                // ignored: a URL ending in /PublishSettings/GetPublishSettings?x=1 still matches.
                if (uri.AbsolutePath == "/PublishSettings/GetPublishSettings")
                {
                    // Any other view model type makes this a no-op.
                    var viewModel = _addSubscriptionView.ViewModel as AddSubscriptionViewModel;
                    if (viewModel != null)
                        viewModel.GetPublishSettingsCommand.Execute(uri);
                }
            });
        }

        /// <summary>
        /// Groups ClientError values into exception kinds. An unmapped value is logged as a warning
        /// and falls back to ConnectionFailed, the same result as BadUrl or Unknown.
        /// </summary>
        private AppException MapClientErrorToAppException(ClientError error)
        {
            switch (error)
            {
                case ClientError.TooManyRequests:
                case ClientError.BadUrl:
                case ClientError.UnsupportedScheme:
                case ClientError.Unknown:
                    return new CommunicationException(CommunicationFailure.ConnectionFailed);

                case ClientError.FileNotFound:
                case ClientError.File:
                    return new CommunicationException(CommunicationFailure.VpnCredentialsNotFound);

                case ClientError.FailedSslHandshake:
                case ClientError.Authentication:
                case ClientError.UnsupportedAuthScheme:
                    return new AuthenticationException(AuthenticationFailure.InvalidCredentials);

                case ClientError.RedirectLoop:
                    return new CommunicationException(CommunicationFailure.VpnNotSupportedBySimulator);

                case ClientError.Timeout:
                    return new CommunicationException(CommunicationFailure.NoConnectionToQbert);

                case ClientError.Connect:
                case ClientError.HostLookup:
                    return new CommunicationException(CommunicationFailure.NoInternetConnection);

                case ClientError.ProxyAuthentication:
                    return new AuthenticationException(AuthenticationFailure.InvalidUsername);
                default:
                    Dalveno.Logger.LogWarning(
                        @"Unmapped error code '{0}' in AddSubscriptionView.MapNSErrorToCommunicationFailure.",
                        error);
                    return new CommunicationException(CommunicationFailure.ConnectionFailed);
            }
        }

        #endregion
    }
}
