/*
 * Starts the macOS agent. When launching finishes, it builds the service provider, claims the
 * single-instance lock and starts the core service, in that order. It stops the core service when
 * the app terminates. Later steps read their dependencies from the static ServiceProvider, which
 * the bootstrapper fills once. AppName and Localizations raise key-value change notifications, so
 * Cocoa bindings in the interface see new values. A startup failure shows a modal critical alert
 * and then ends the process at once.
 */
using System;
using AppKit;
using Autofac.Extensions.DependencyInjection;
using DesktopClient.Agent.Library;
using DesktopClient.Agent.Library.Providers;
using DesktopClient.Agent.Mac.Startup;
using DesktopClient.Agent.Mac.ViewModels.LocalizationsModels;
using DesktopClient.Shared.Configuration.Options;
using DesktopClient.Shared.Events;
using DesktopClient.Shared.Helpers;
using DesktopClient.Shared.Providers;
using Foundation;
using Microsoft.Extensions.DependencyInjection;
using Microsoft.Extensions.DependencyInjection.Extensions;
using Microsoft.Extensions.Options;

namespace DesktopClient.Agent.Mac
{
    /// <summary>
    /// Registered under this name so Objective-C, and the main nib, can create the delegate by
    /// class name.
    /// </summary>
    [Register("AppDelegate")]
    public class AppDelegate : NSApplicationDelegate
    {
        /// <summary>
        /// Set by InitializeServices; StartCoreServiceAsync and WillTerminate use it without a null
        /// check, so they rely on it being set.
        /// </summary>
        private CoreService? _coreService;
        /// <summary>
        /// Keeps the single-instance object referenced after the check has passed.
        /// </summary>
        private SingleInstanceApp? _singleAppInstance;

        private string _appName;
        [ExportExtended("AppName")]
        public string AppName
        {
            get => _appName;
            set
            {
                // The Will/Did pair around the assignment is what lets bound interface elements
                // observe the change; assigning only the field would leave them showing the old
                // value.
                WillChangeValue("AppName");
                _appName = value;
                DidChangeValue("AppName");
            }
        }

        private LocalizationsSystemContextMenu _localizations;
        [ExportExtended("Localizations")]
        public LocalizationsSystemContextMenu Localizations
        {
            get => _localizations;
            set
            {
                // Same notification pattern as AppName, so the context menu bound to Localizations
                // picks up the resolved translations.
                WillChangeValue("Localizations");
                _localizations = value;
                DidChangeValue("Localizations");
            }
        }

        /// <summary>
        /// Assigned once in InitializeServices; null until DidFinishLaunching has run.
        /// </summary>
        public static IServiceProvider ServiceProvider { get; private set; }

        public AppDelegate()
        {
            // Initialize the value transformers as early as possible (e.g. in the constructor)
            ValueTranformers.IsStringEmptyTransformer.Initialize();
            ValueTranformers.IsNonStringEmptyTransformer.Initialize();
            ValueTranformers.UpperStringTransformer.Initialize();
            ValueTranformers.IsEmptyAttributedStringTransformer.Initialize();
        }

        /// <summary>
        /// async void because it overrides a Cocoa callback; each step is awaited, so the next one
        /// starts only after the previous one completes.
        /// </summary>
        public override async void DidFinishLaunching(NSNotification notification)
        {
            // FIRST: Init services (must happen first as singleapp relys on messageservice to start)
            InitializeServices();

            // SECOND: on a duplicate launch this exits the process before the core service is
            // started.
            await EnsureSingleAppInstanceAsync();

            // THIRD: Init core (must happen last)
            await StartCoreServiceAsync();
        }

        private void InitializeServices()
        {
            try
            {
                ServiceProvider = BootStrapper.Start();
                AppName = ServiceProvider.GetRequiredService<IOptions<AppOptions>>().Value.BrandedAppName;
                _coreService = ServiceProvider.GetRequiredService<CoreService>();
                Localizations = ServiceProvider.GetRequiredService<LocalizationsSystemContextMenu>();
            }
            catch (Exception e)
            {
                ShowCriticalAlert(e);

                // FailFast runs only after the modal alert is dismissed, so the user sees the
                // message before the process ends.
                Environment.FailFast("Starting bootstrapper failed", e);
                return;
            }
        }

        private async Task EnsureSingleAppInstanceAsync()
        {
            try
            {
                // Any exception from this constructor is treated as another instance already
                // running.
                _singleAppInstance = new SingleInstanceApp("31a99166-0545-4466-862b-62778eb0ab37");
            }
            catch (Exception)
            {
                // Resolved from the provider built in InitializeServices, which is why services
                // must be initialized before this check.
                IDialogBoxProvider dialogBoxProvider = ServiceProvider.GetService<IDialogBoxProvider>();
                ITranslationProvider translationProvider = ServiceProvider.GetService<ITranslationProvider>()!;

                string content = translationProvider.GetTranslation("Errors.AppIsAlreadyRunning");
                await dialogBoxProvider.ShowMessageDialogAsync(content, "", DialogBoxType.Info);

                // Exit code -1 ends this second instance without starting the core service.
                Environment.Exit(-1);
            }
        }

        private async Task StartCoreServiceAsync()
        {
            try
            {
                // _coreService is non-null here, because a failed InitializeServices has already
                // ended the process.
                await _coreService!.StartAsync(CancellationToken.None);
            }
            catch (Exception ex)
            {
                ShowCriticalAlert(ex);

                Environment.FailFast("Starting application failed", ex);
                return;
            }
        }

        private static void ShowCriticalAlert(Exception ex)
        {
            NSAlert alert = new NSAlert()
            {
                MessageText = "Fatal error occured",
                InformativeText = ex.Message,
                AlertStyle = NSAlertStyle.Critical
            };
            // RunModal blocks until the user dismisses the alert.
            alert.RunModal();
        }

        /// <summary>
        /// Because the override is async void, it returns to Cocoa at the first unfinished await,
        /// so termination does not wait for StopAsync to complete.
        /// </summary>
        public override async void WillTerminate(NSNotification notification)
        {
            await _coreService!.StopAsync();
        }

        void ReleaseDesignerOutlets()
        {
        }
    }

    /// <summary>
    /// Export attribute whose selector name defaults to the calling member's name through
    /// CallerMemberName, so a property can be exported without repeating its name.
    /// </summary>
    class ExportExtendedAttribute : ExportAttribute
    {
        public ExportExtendedAttribute([System.Runtime.CompilerServices.CallerMemberName] string propertyName = null) :
                base(propertyName)
        {
        }
    }
}
