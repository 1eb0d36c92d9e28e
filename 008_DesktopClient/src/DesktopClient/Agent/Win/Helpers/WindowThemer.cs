/*
 * Applies a Mica backdrop to a window, falling back to desktop acrylic where Mica is unsupported,
 * and keeps the backdrop configuration in step with focus and theme. Apply needs the window's
 * Content to already be a FrameworkElement, because both paths cast it to read ActualTheme. Each
 * path ensures a system dispatcher queue, creates the SystemBackdropConfiguration and subscribes
 * to Closed and ActualThemeChanged. The constructor adds the Activated handler.
 */
using Microsoft.UI.Composition.SystemBackdrops;
using Microsoft.UI.Xaml;
using WinRT;

namespace DesktopClient.Agent.Win.Helpers;

internal class WindowThemer : IDisposable
{
   private MicaController? m_micaController;
   private DesktopAcrylicController? m_acrylicController;
   private SystemBackdropConfiguration? m_configurationSource;

   private bool disposedValue;

   private readonly Window _window;

   public WindowThemer(Window window)
   {
      _window = window;
      _window.Activated += OnWindowActivated;
   }

   private void OnWindowActivated(object sender, WindowActivatedEventArgs args)
   {
      if (m_configurationSource != null)
      {
         // Every activation state except Deactivated counts as active input for the backdrop.
         m_configurationSource.IsInputActive = args.WindowActivationState != WindowActivationState.Deactivated;
      }
   }

   public void Apply()
   {
      // Acrylic is tried only after Mica reports no support. If neither is supported, nothing is
      // applied and the configuration stays null.
      if (!TrySetMicaBackdrop())
      {
         TrySetAcrylicBackdrop();
      }
   }

   private void SetConfigurationSourceTheme()
   {
      // The null-forgiving operators assume the caller has already created m_configurationSource.
      // Both Try methods do that before calling this.
      switch (((FrameworkElement)_window.Content).ActualTheme)
      {
         case ElementTheme.Dark: m_configurationSource!.Theme = SystemBackdropTheme.Dark; break;
         case ElementTheme.Light: m_configurationSource!.Theme = SystemBackdropTheme.Light; break;
         case ElementTheme.Default: m_configurationSource!.Theme = SystemBackdropTheme.Default; break;
      }
   }
   private bool TrySetMicaBackdrop()
   {
      if (MicaController.IsSupported())
      {
         // Hooking up the policy object
         WindowsSystemDispatcherQueueHelper wsdqHelper = new WindowsSystemDispatcherQueueHelper();
         // The backdrop controllers need a DispatcherQueue on this thread, so one is created when
         // the thread has none.
         wsdqHelper.EnsureWindowsSystemDispatcherQueueController();
         m_configurationSource = new SystemBackdropConfiguration();
         _window.Closed += OnWindowClosed;
         ((FrameworkElement)_window.Content).ActualThemeChanged += OnThemeChanged;

         m_configurationSource.IsInputActive = true;
         SetConfigurationSourceTheme();

         m_micaController = new MicaController();
         // As<> is the WinRT interop cast to the interface that AddSystemBackdropTarget accepts.
         m_micaController.AddSystemBackdropTarget(_window.As<Microsoft.UI.Composition.ICompositionSupportsSystemBackdrop>());
         m_micaController.SetSystemBackdropConfiguration(m_configurationSource);
         return true; // Succeeded.
      }

      return false; // Mica is not supported on this system.
   }

   private void TrySetAcrylicBackdrop()
   {
      if (DesktopAcrylicController.IsSupported())
      {
         // Hooking up the policy object
         WindowsSystemDispatcherQueueHelper wsdqHelper = new WindowsSystemDispatcherQueueHelper();
         wsdqHelper.EnsureWindowsSystemDispatcherQueueController();
         m_configurationSource = new SystemBackdropConfiguration();
         _window.Closed += OnWindowClosed;
         ((FrameworkElement)_window.Content).ActualThemeChanged += OnThemeChanged;

         m_configurationSource.IsInputActive = true;
         SetConfigurationSourceTheme();

         m_acrylicController = new DesktopAcrylicController();

         // Enable the system backdrop.
         if (Application.Current.RequestedTheme == ApplicationTheme.Light)
         {
            // Backdrop for light theme
            m_acrylicController.LuminosityOpacity = 0.9f;
            m_acrylicController.TintOpacity = 0.35f;
         }

         // This replaces the theme just set by SetConfigurationSourceTheme with Default. On the
         // acrylic path, the content's theme is applied only after the next ActualThemeChanged.
         m_configurationSource.Theme = SystemBackdropTheme.Default; ;

         m_acrylicController.AddSystemBackdropTarget(_window.As<Microsoft.UI.Composition.ICompositionSupportsSystemBackdrop>());
         m_acrylicController.SetSystemBackdropConfiguration(m_configurationSource);
      }
   }

   private void OnThemeChanged(FrameworkElement sender, object args)
   {
      if (m_configurationSource != null)
      {
         SetConfigurationSourceTheme();
      }
   }

   private void OnWindowClosed(object sender, WindowEventArgs args)
   {
      // Make sure any Mica/Acrylic controller is disposed
      // so it doesn't try to use this closed window.
      if (m_micaController != null)
      {
         m_micaController.Dispose();
         m_micaController = null;
      }

      if (m_acrylicController != null)
      {
         m_acrylicController.Dispose();
         m_acrylicController = null;
      }

      // With the configuration cleared, later activation and theme events do nothing.
      m_configurationSource = null;
   }

   protected virtual void Dispose(bool disposing)
   {
      if (!disposedValue)
      {
         if (disposing)
         {
            // Dispose only detaches handlers. The controllers are disposed solely in
            // OnWindowClosed.
            _window.Activated -= OnWindowActivated;
            _window.Closed -= OnWindowClosed;
            ((FrameworkElement)_window.Content).ActualThemeChanged -= OnThemeChanged;
         }

         disposedValue = true;
      }
   }

   public void Dispose()
   {
      Dispose(disposing: true);
      GC.SuppressFinalize(this);
   }
}
