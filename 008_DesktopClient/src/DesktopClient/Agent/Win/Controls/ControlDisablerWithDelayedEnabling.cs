/*
 * Keeps a control disabled for at least a minimum time. The constructor starts a stopwatch and
 * creates a ControlDisabler with the same arguments. DisposeAsync waits out whatever part of the
 * minimum is left, then disposes that ControlDisabler.
 */
using System.Diagnostics;
using Microsoft.UI.Xaml;

namespace DesktopClient.Agent.Win.Controls;

internal class ControlDisablerWithDelayedEnabling : IAsyncDisposable
{
   private readonly TimeSpan _disabledAtLeastFor;
   private readonly Stopwatch _startedAt;
   private readonly ControlDisabler _controlDisabler;

   public ControlDisablerWithDelayedEnabling(
      FrameworkElement control,
      bool disableWholeWindow,
      TimeSpan disabledForAtLeast,
      Action? onWindowDisabling = null,
      Action? onWindowEnabled = null,
      double disabledOpacity = 0.7)
   {
      _disabledAtLeastFor = disabledForAtLeast;
      _startedAt = Stopwatch.StartNew();
      _controlDisabler = new ControlDisabler(control, disableWholeWindow, onWindowDisabling, onWindowEnabled, disabledOpacity);
   }

   public async ValueTask DisposeAsync()
   {
      _startedAt.Stop();
      // Example: with a 500 ms minimum, disposing after 200 ms gives a 300 ms delay. Disposing
      // after 600 ms gives a negative remainder, so there is no delay.
      var remainingTime = _disabledAtLeastFor - _startedAt.Elapsed;
      if (remainingTime.TotalMilliseconds > 0)
      {
         await Task.Delay(remainingTime);
      }

      await _controlDisabler.DisposeAsync();
   }
}
