/*
 * Hosts a WebView2 page that shows the OAuth2 login URL held by an OAuth2ViewModel and lets the
 * model cancel any navigation it handles itself. When the window first loads, it subscribes to
 * Closed and loads the URL, and the model can later ask for a reload or a close through events. A
 * normal close is cancelled: the model and WorkFinished listeners are notified, browsing data is
 * cleared and the window is only hidden. Reinitialize then attaches a new model and reloads.
 * DisposeAsync sets a flag so the next close really tears down the WebView and the window.
 */
using System;
using System.ComponentModel;
using System.IO;
using System.Linq;
using System.Security.Cryptography.X509Certificates;
using System.Threading.Tasks;

using CommunityToolkit.WinUI;

using DesktopClient.Agent.Library.Configuration;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.Security;

using H.NotifyIcon;

using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using Microsoft.UI.Dispatching;
using Microsoft.UI.Xaml;
using Microsoft.UI.Xaml.Controls;
using Microsoft.Web.WebView2.Core;

using Newtonsoft.Json;

namespace DesktopClient.Agent.Win.UiWindows;

internal sealed partial class OAuth2DialogWindow : BaseWindow, IWindow, INotifyPropertyChanged, IReusableWindow
{
    /// <summary>
    /// Consulted only when the WebView reports an invalid certificate or a wrong common name.
    /// </summary>
    private readonly CertificateValidator _certificateValidator;

    private readonly ILogger<OAuth2DialogWindow> _logger;

    private OAuth2ViewModel _model;

    /// <summary>
    /// Set by DisposeAsync so OnWindowClosed lets the close go through instead of hiding the
    /// window.
    /// </summary>
    private bool _disposing;

    public OAuth2ViewModel Model
    {
        get
        {
            return _model;
        }

        set
        {
            _model = value;
            // Raised so bindings pick up the new model after Reinitialize swaps it.
            PropertyChanged?.Invoke(this, new PropertyChangedEventArgs(nameof(Model)));
        }
    }

    /// <summary>
    /// Raised on each close that is turned into a hide, after the model's ViewClosedCommand has
    /// run.
    /// </summary>
    public event EventHandler WorkFinished;

    public event PropertyChangedEventHandler PropertyChanged;

    public OAuth2DialogWindow(ILogger<OAuth2DialogWindow> logger, IOptionsSnapshot<LoginWindowOptions> options, OAuth2ViewModel oAuth2ViewModel, CertificateValidator certificateValidator)
    {
        _logger = logger;

        Model = oAuth2ViewModel;
        Model.Window = this;

        // See https://github.com/Microsoft/microsoft-ui-xaml/issues/8370
        string dataFolder = Path.Combine(options.Value.StorageOptions.UserApplicationFolder, "WebView");
        // Set before InitializeComponent so the WebView2 created from the markup keeps its profile
        // under the user application folder.
        Environment.SetEnvironmentVariable("WEBVIEW2_USER_DATA_FOLDER", dataFolder);

        InitializeComponent();
        Initialize(options.Value.AppOptions, prefferedLaunchSize: new(500, 500));

        _certificateValidator = certificateValidator;

        WindowLoaded += OnWindowLoaded;

        RegisterModelHandlers();
    }

    private void RegisterModelHandlers()
    {
        Model.RefreshRequested += OnRefreshRequested;
        Model.CloseRequested += OnCloseRequested;
    }

    private void UnregisterModelHandlers()
    {
        Model.RefreshRequested -= OnRefreshRequested;
        Model.CloseRequested -= OnCloseRequested;
    }

    private void UnregisterNavigationHandlers()
    {
        OAuthPage.NavigationCompleted -= OAuthPage_NavigationCompleted;
        OAuthPage.NavigationStarting -= OAuthPage_NavigationStarting;
    }

    private void RegisterNavigationHandlers()
    {
        OAuthPage.NavigationCompleted += OAuthPage_NavigationCompleted;
        OAuthPage.NavigationStarting += OAuthPage_NavigationStarting;
    }

    /// <summary>
    /// Closed is subscribed here and not in Reinitialize, so reusing the window does not add it
    /// twice.
    /// </summary>
    private void OnWindowLoaded(object sender, EventArgs e)
    {
        Closed += OnWindowClosed;
        LoadUrl();
    }

    /// <summary>
    /// Reuse path: data must be an OAuth2ViewModel or the cast throws. This restores the model and
    /// navigation handlers that OnWindowClosed removed, then reloads.
    /// </summary>
    public void Reinitialize(object data)
    {
        Model = (OAuth2ViewModel)data;
        Model.Window = this;

        RegisterModelHandlers();
        RegisterNavigationHandlers();

        LoadUrl();
    }

    private void OnWindowClosed(object sender, WindowEventArgs args)
    {
        // DisposeAsync sets OAuthPage to null, so after disposal there are no navigation handlers
        // left to remove.
        if (OAuthPage != null)
        {
            UnregisterNavigationHandlers();
        }
        UnregisterModelHandlers();

        if (_disposing)
        {
            return;
        }

        // Marking the event handled cancels the close, which keeps the window alive for reuse.
        args.Handled = true;

        Model.ViewClosedCommand.Execute(null);
        WorkFinished?.Invoke(this, EventArgs.Empty);

        // Task.Run followed by an enqueue defers the cleanup until after this handler returns,
        // while still running it on the UI thread that owns the WebView.
        _ = Task.Run(() =>
        {
            _ = DispatcherQueue.TryEnqueue(async () =>
            {
                // Clear browsing data to mitigate errors like:
                // ERROR:CONSOLE(1)] "The file is not available in the web app's zip file", source: chrome-untrusted://rewrite/
                await ClearWebViewDataAsync();

                // Don't destroy the window, just hide it so it can be reused
                this.Hide(true);
            });
        });
    }

    /// <summary>
    /// Does nothing before the core WebView exists. Failures are only logged, so hiding and
    /// disposal still go ahead.
    /// </summary>
    private async Task ClearWebViewDataAsync()
    {
        if (OAuthPage.CoreWebView2 != null)
        {
            try
            {
                await OAuthPage.CoreWebView2.Profile.ClearBrowsingDataAsync();
            }
            catch (Exception ex)
            {
                _logger.LogWarning(ex, "Clearing WebView data failed. | Error={Message}", ex.Message);
            }
        }
    }

    private void LoadUrl()
    {
        // Cookies are deleted before every load so a previous login does not carry over. On the
        // first load CoreWebView2 may still be null, and then nothing is deleted.
        OAuthPage.CoreWebView2?.CookieManager.DeleteAllCookies();
        OAuthPage.Source = Model.OAuth2Url;
    }

    private void OAuthPage_CoreWebView2Initialized(WebView2 sender, CoreWebView2InitializedEventArgs args)
    {
        // On failure the method returns before disabling shortcuts and before hooking certificate
        // handling.
        if (args.Exception != null)
        {
            _logger.LogError(args.Exception, "WebView2 initialization failed.");
            return;
        }

        _logger.LogDebug("WebView2 initialized | Version={Version}", sender.CoreWebView2.Environment.BrowserVersionString);

        OAuthPage.CoreWebView2.Settings.AreBrowserAcceleratorKeysEnabled = false; // disable browser accelerator keys
        OAuthPage.CoreWebView2.Settings.AreDefaultContextMenusEnabled = false; // disable context menus

        OAuthPage.CoreWebView2.ServerCertificateErrorDetected += CoreWebView2_ServerCertificateErrorDetected;
    }

    private void CoreWebView2_ServerCertificateErrorDetected(CoreWebView2 sender, CoreWebView2ServerCertificateErrorDetectedEventArgs args)
    {
        // Only these two flags reach the custom validator. Any other certificate error is logged
        // with its serialized arguments and keeps the default action.
        if (args.ErrorStatus.HasFlag(CoreWebView2WebErrorStatus.CertificateIsInvalid) || args.ErrorStatus.HasFlag(CoreWebView2WebErrorStatus.CertificateCommonNameIsIncorrect))
        {
            using X509Certificate2 leaf = X509Certificate2.CreateFromPem(args.ServerCertificate.ToPemEncoding());
            X509Certificate2[] issuers = args.ServerCertificate.PemEncodedIssuerCertificateChain.Select(x => X509Certificate2.CreateFromPem(x))
                .ToArray();

            if (_certificateValidator.Validate(leaf, issuers))
            {
                // Accepts the certificate and lets the request continue.
                args.Action = CoreWebView2ServerCertificateErrorAction.AlwaysAllow;
            }
            else
            {
                _logger.LogWarning("Certificate is invalid. | Certificate={Certificate}", leaf);
            }

            // The leaf is disposed by its using declaration, and the issuer certificates are
            // disposed here.
            Array.ForEach(issuers, x => x.Dispose());
        }
        else
        {
            _logger.LogError("Certificate error detected. | ErrorArgs={ErrorArgs}", JsonConvert.SerializeObject(args));
        }
    }

    private void OAuthPage_NavigationStarting(WebView2 sender, CoreWebView2NavigationStartingEventArgs args)
    {
        // When the model reports that it handled the URI, the WebView stays on the current page.
        if (Model.OnNavigationStarted(args.Uri))
        {
            args.Cancel = true;
        }
    }

    /// <summary>
    /// The layout script runs only on success. Model notification and focus happen on both paths.
    /// </summary>
    private async void OAuthPage_NavigationCompleted(WebView2 sender, CoreWebView2NavigationCompletedEventArgs args)
    {
        if (args.IsSuccess)
        {
            // "Remove scrollbar"
            _ = await sender.ExecuteScriptAsync("document.querySelector('main').style.overflow='hidden'");
            _ = await sender.ExecuteScriptAsync("document.querySelector('main').style.zoom='80%'");
        }
        else
        {
            // OperationCanceled also covers navigations cancelled in OAuthPage_NavigationStarting.
            if (args.WebErrorStatus != CoreWebView2WebErrorStatus.OperationCanceled) // Disregard on user navigations (or the navigation that authorized this login request)
            {
                _logger.LogError("OAuthPage loading failed | HttpStatusCode={HttpStatusCode} | WebErrorStatus={WebErrorStatus}", args.HttpStatusCode, args.WebErrorStatus);
            }
        }

        Model.OnNavigationCompleted();
        OAuthPage.Focus(FocusState.Programmatic);
    }

    private void OnRefreshRequested(object sender, EventArgs e)
    {
        LoadUrl();
    }

    private void OnCloseRequested(object sender, EventArgs e)
    {
        // Close is queued onto the dispatcher so it runs on the UI thread whichever thread raised
        // the event. It then goes through OnWindowClosed.
        _ = DispatcherQueue.TryEnqueue(Close);
    }

    public async ValueTask DisposeAsync()
    {
        // Set before the queued Close runs, so OnWindowClosed skips the cancel-and-hide path.
        _disposing = true;

        await DispatcherQueue.EnqueueAsync(async () =>
        {
            await ClearWebViewDataAsync();
            UnregisterNavigationHandlers();

            OAuthPage.Close();
            OAuthPage.Source = null;
            // After this, OnWindowClosed skips removing the navigation handlers.
            OAuthPage = null;
            Close();
        }, DispatcherQueuePriority.Normal);
    }
}
