/*
 * Creates a DispatcherQueueController for the calling thread through
 * CreateDispatcherQueueController in CoreMessaging.dll, when the thread has no DispatcherQueue
 * yet. The created controller is kept in a field so it stays referenced. Once the field holds one,
 * this instance does not create another.
 */
using System.Runtime.InteropServices;
using Windows.System;

namespace DesktopClient.Agent.Win.Helpers;

public class WindowsSystemDispatcherQueueHelper
{
   /// <summary>
   /// Field order matches the native options structure, since the struct is passed by value to the
   /// native call.
   /// </summary>
   private struct DispatcherQueueOptions
   {
      internal int dwSize;
      internal int threadType;
      internal int apartmentType;
   }

   [DllImport("CoreMessaging.dll")]
   private static extern int CreateDispatcherQueueController(
      [In] DispatcherQueueOptions options,
      [In, Out, MarshalAs(UnmanagedType.IUnknown)] ref object? dispatcherQueueController);

   private object? m_dispatcherQueueController = null;
   public void EnsureWindowsSystemDispatcherQueueController()
   {
      if (DispatcherQueue.GetForCurrentThread() != null)
      {
         // one already exists, so we'll just use it.
         return;
      }

      if (m_dispatcherQueueController == null)
      {
         DispatcherQueueOptions options;
         // The native API reads dwSize to check which structure size it received.
         options.dwSize = Marshal.SizeOf(typeof(DispatcherQueueOptions));
         options.threadType = 2;    // DQTYPE_THREAD_CURRENT
         options.apartmentType = 2; // DQTAT_COM_STA

         // The return code is not checked. If creation fails, the field stays null and a later
         // call tries again.
         CreateDispatcherQueueController(options, ref m_dispatcherQueueController);
      }
   }
}
