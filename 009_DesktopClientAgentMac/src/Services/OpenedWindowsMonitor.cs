/*
 * Keeps the app's activation policy in step with its open windows. It records each non-panel
 * window that becomes key and switches from Accessory to Regular when one appears. When the last
 * recorded window closes, it switches back to Accessory. Both handlers run from NSWindow
 * notification observers registered in the constructor and share the _openedWindows list;
 * disposing the observer tokens stops the tracking.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using AppKit;
using Foundation;

namespace DesktopClient.Agent.Mac.Services
{
    public class OpenedWindowsMonitor : IDisposable
    {
        private readonly NSObject? _didBecomeKeyNotification;
        private readonly NSObject? _willCloseNotification;
        private bool _disposedValue;
        private readonly List<NSWindow> _openedWindows = new();

        public OpenedWindowsMonitor()
        {
            this._didBecomeKeyNotification = NSWindow.Notifications.ObserveDidBecomeKey(this.OnDidBecomeKey);
            this._willCloseNotification = NSWindow.Notifications.ObserveWillClose(this.OnWindowWillClose);
        }

        private void OnDidBecomeKey(object? sender, NSNotificationEventArgs e)
        {
            // Panels are skipped, so they never change the policy and are not in the list when
            // they close.
            if (e.Notification.Object is not NSPanel)
            {
                NSWindow window = (NSWindow)e.Notification.Object;
                // A window can become key many times; this check keeps it in the list once, so a
                // single close removes it.
                if (_openedWindows.Exists(x => x == window))
                {
                    return;
                }

                this._openedWindows.Add(window);

                if (NSApplication.SharedApplication.ActivationPolicy == NSApplicationActivationPolicy.Accessory && this._openedWindows.Any())
                {
                    NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Regular;
                }
            }
        }

        private void OnWindowWillClose(object? sender, NSNotificationEventArgs e)
        {
            NSWindow window = (NSWindow)e.Notification.Object;
            // Windows that were never recorded, such as panels, return here and leave the policy
            // unchanged.
            if (!_openedWindows.Exists(x => x == window))
            {
                return;
            }

            this._openedWindows.Remove(window);
            if (!this._openedWindows.Any())
            {
                NSApplication.SharedApplication.ActivationPolicy = NSApplicationActivationPolicy.Accessory;
            }
        }

        public void MoveWindowsToFront()
        {
            foreach (var item in this._openedWindows)
            {
                // OrderFrontRegardless raises each tracked window even while the app is not
                // active; the loop runs in list order, so the window recorded last ends up
                // frontmost.
                item.ResignKeyWindow();
                item.OrderFrontRegardless();
            }
        }

        protected virtual void Dispose(bool disposing)
        {
            if (!this._disposedValue)
            {
                if (disposing)
                {
                    // Disposing the observer tokens unregisters the notification handlers, so the
                    // list and the policy stop changing.
                    this._didBecomeKeyNotification?.Dispose();
                    this._willCloseNotification?.Dispose();
                }

                this._disposedValue = true;
            }
        }

        public void Dispose()
        {
            this.Dispose(disposing: true);
            GC.SuppressFinalize(this);
        }
    }
}
