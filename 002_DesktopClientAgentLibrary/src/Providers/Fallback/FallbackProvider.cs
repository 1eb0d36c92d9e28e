/*
 * Shows the fallback printer window and waits asynchronously until the user finishes with it. A
 * child lifetime scope registers the printer list and the local job, so FallbackViewModel is
 * resolved with them; the scope is disposed when the method returns. The view model's Result is
 * returned after its InteractionFinished event fires.
 */
using Autofac;
using DesktopClient.Agent.Library.ViewModels;
using DesktopClient.Agent.Library.Window;
using DesktopClient.Shared.Models.Services.LocalJob;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.Extensions;
using Nito.AsyncEx;
using System.Threading.Tasks;
using System;
using System.Collections.Generic;

namespace DesktopClient.Agent.Library.Providers.Fallback
{
    public class FallbackProvider : IFallbackProvider
    {
        private readonly Window.IWindowsFactory _windowsFactory;
        private readonly IUiThreadProvider _uiThreadProvider;

        private readonly ILifetimeScope _lifetimeScope;

        public FallbackProvider(Window.IWindowsFactory windowsFactory, IUiThreadProvider uiThreadProvider, ILifetimeScope lifetimeScope)
        {
            _windowsFactory = windowsFactory;
            _uiThreadProvider = uiThreadProvider;
            _lifetimeScope = lifetimeScope;
        }

        public async Task<GetFallbackPrinterResponse> GetFallbackPrinterAsync(LocalJob localJob,
            IEnumerable<Printer> printers)
        {
            using var scope = _lifetimeScope.BeginLifetimeScope(builder =>
            {
                builder.RegisterInstance(printers);
                builder.RegisterInstance(localJob);
            });

            var fallbackViewModel = scope.Resolve<FallbackViewModel>();
            
            // A manual-reset event stays set, so the wait still completes if the event fires
            // before WaitAsync is reached.
            var asyncManualResetEvent = new AsyncManualResetEvent();

            var window = await _windowsFactory.CreateFallbackWindow(fallbackViewModel);

            void OnInteractionFinished(object sender, EventArgs e)
            {
                asyncManualResetEvent.Set();
            }
            // The handler is attached before the window is shown, so a finish that happens during
            // Show is not missed.
            fallbackViewModel.InteractionFinished += OnInteractionFinished;

            // Show is marshalled to the UI thread because the window is a UI object.
            await _uiThreadProvider.InvokeAsync(window.Show);

            // There is no timeout or cancellation here; only InteractionFinished releases the
            // wait.
            await asyncManualResetEvent.WaitAsync();

            fallbackViewModel.InteractionFinished -= OnInteractionFinished;

            return fallbackViewModel.Result;
        }
    }
}
