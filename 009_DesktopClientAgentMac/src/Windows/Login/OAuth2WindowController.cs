/*
 * Controller for the login window, which runs an OAuth2 sign-in inside a WKWebView. Before each
 * load it wipes cached responses and website data, then loads the view model's OAuth2 URL. URL
 * changes, observed through key-value observing, go to the view model, which can stop a
 * navigation. Navigation completion and load errors are reported through a navigation delegate
 * that takes the certificate validator. The view model's close and refresh events are marshalled
 * onto the main thread.
 */
using System;
using System.Runtime.InteropServices;
using AppKit;
using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Agent.Mac.ViewModels;
using DesktopClient.Shared.Providers;
using DesktopClient.Shared.Security;
using Foundation;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using WebKit;
using IWindow = DesktopClient.Agent.Library.Window.IWindow;

namespace DesktopClient.Agent.Mac.Windows.Login
{
    [Register(nameof(OAuth2WindowController))]
    internal partial class OAuth2WindowController : WindowController<OAuth2ViewModel>
    {
        private readonly ILogger _logger;
        private readonly ITranslationProvider _translationProvider;
        /// <summary>
        /// Created in the constructor but only attached to the web view and subscribed in
        /// WindowDidLoad.
        /// </summary>
        private readonly NavigationDelegate _webViewNavigationDeleagate;
        /// <summary>
        /// Handle of the key-value observation on the web view's URL, disposed in Dispose.
        /// </summary>
        private IDisposable _urlObservation;
        private readonly IDialogBoxProvider _dialogBoxProvider;

        public override string WindowTitle => _translationProvider.GetTranslation("Login.WindowTitle");

        #region Designer

        public OAuth2WindowController(IntPtr handle) : base(handle)
        {
        }

        [Export("initWithCoder:")]
        public OAuth2WindowController(NSCoder coder) : base(coder)
        {
        }

        public OAuth2WindowController(ILogger<OAuth2WindowController> logger,
            IOptionsSnapshot<LoginWindowOptions> options,
            ITranslationProvider translationProvider,
            IDialogBoxProvider dialogBoxProvider,
            OAuth2ViewModel oAuth2ViewModel,
            CertificateValidator certificateValidator)
            : base("OAuth2Window", oAuth2ViewModel)
        {
            _logger = logger;
            _translationProvider = translationProvider;
            _webViewNavigationDeleagate = new NavigationDelegate(certificateValidator);
            _dialogBoxProvider = dialogBoxProvider;

            // Model events are hooked in the constructor, before the window loads, and unhooked in
            // Dispose.
            Model.Window = this;
            Model.CloseRequested += OnCloseRequested;
            Model.RefreshRequested += OnRefreshRequested;
        }

        private void OnRefreshRequested(object sender, EventArgs e)
        {
            // Refresh and close requests may come from any thread, so both are run on the main
            // thread.
            InvokeOnMainThread(ReloadWebView);
        }

        private void OnCloseRequested(object sender, EventArgs e)
        {
            InvokeOnMainThread(Close);
        }

        public new OAuth2Window Window => (OAuth2Window)base.Window;

        public override void WindowDidLoad()
        {
            base.WindowDidLoad();

            WebView.NavigationDelegate = _webViewNavigationDeleagate;
            // Shows page content at 80 percent zoom.
            WebView.PageZoom = new NFloat(0.8);

            _webViewNavigationDeleagate.ErrorOccured += OnWebViewUrlLoadingError;
            _webViewNavigationDeleagate.NavigationFinished += OnWebViewNavigationFinished;

            // Turns off the web view's own background drawing through key-value coding.
            WebView.SetValueForKey(FromObject(false), new NSString("drawsBackground"));

            // Asks for old and new values, but OnUrlChanged reads only the new URL.
            _urlObservation = WebView.AddObserver("URL", NSKeyValueObservingOptions.New | NSKeyValueObservingOptions.Old, OnUrlChanged);

            ReloadWebView();
        }

        private void OnWebViewNavigationFinished(object sender, EventArgs e)
        {
            Model.OnNavigationCompleted();
        }

        /// <summary>
        /// Async void event handler that shows the error text under the translated login-failed
        /// title.
        /// </summary>
        private async void OnWebViewUrlLoadingError(object sender, string error)
        {
            await _dialogBoxProvider.ShowMessageDialogAsync(this, _translationProvider.GetTranslation("Errors.Login.LoginFailed"), error, DialogBoxType.Error);
        }

        /// <summary>
        /// Load failures are logged and swallowed, so a failed reload from the refresh button or
        /// the model does not throw out of the handler.
        /// </summary>
        private void ReloadWebView()
        {
            try
            {
                LoadRequest();
            }
            catch (Exception e)
            {
                _logger.LogError(e, "LoadRequest failed");
            }
        }

        partial void RefreshButtonClicked(NSButton sender)
        {
            ReloadWebView();
        }

        private void OnUrlChanged(NSObservedChange change)
        {
            if (change.NewValue is NSUrl url)
            {
                var urlString = url.ToString();
                // When the view model returns true for the new URL, the web view stops loading it.
                if (Model.OnNavigationStarted(urlString))
                {
                    WebView.StopLoading();
                }
            }
        }

        private void LoadRequest()
        {
            // Bypasses the local cache and times out after 5 seconds.
            var request = new NSUrlRequest(new NSUrl(Model.OAuth2Url.AbsoluteUri), NSUrlRequestCachePolicy.ReloadIgnoringLocalCacheData, 5);

            // Clears the URL-session and shared caches, then the web view's cookies and storage,
            // so each load starts without state from an earlier session.
            NSUrlSession.SharedSession.Configuration.URLCache.RemoveAllCachedResponses();
            NSUrlCache.SharedCache.RemoveAllCachedResponses();

            var dataTypes = new NSSet<NSString>(WKWebsiteDataType.DiskCache,
                WKWebsiteDataType.OfflineWebApplicationCache,
                WKWebsiteDataType.MemoryCache,
                WKWebsiteDataType.LocalStorage,
                WKWebsiteDataType.Cookies,
                WKWebsiteDataType.SessionStorage,
                WKWebsiteDataType.IndexedDBDatabases,
                WKWebsiteDataType.WebSQLDatabases,
                WKWebsiteDataType.FetchCache,
                WKWebsiteDataType.ServiceWorkerRegistrations);

            // A start date of zero seconds since 1970 covers all stored data of these types. The
            // request is sent only in the completion callback, after the removal has finished.
            WKWebsiteDataStore.DefaultDataStore.RemoveDataOfTypes(dataTypes, NSDate.FromTimeIntervalSince1970(0), () =>
            {
                WebView.LoadRequest(request);
            });
        }

        protected override void OnWindowWillClose(object sender, EventArgs e)
        {
            base.OnWindowWillClose(sender, e);

            // Lets the view model react to the window closing, after the base handling.
            Model.OnClose();
        }

        protected override void Dispose(bool disposing)
        {
            // Stops the URL observation and removes every subscription made on the delegate and
            // the model before the base disposal.
            _urlObservation?.Dispose();

            _webViewNavigationDeleagate.NavigationFinished -= OnWebViewNavigationFinished;
            _webViewNavigationDeleagate.ErrorOccured -= OnWebViewUrlLoadingError;

            Model.CloseRequested -= OnCloseRequested;
            Model.RefreshRequested -= OnRefreshRequested;

            base.Dispose(disposing);
        }
        #endregion
    }
}
