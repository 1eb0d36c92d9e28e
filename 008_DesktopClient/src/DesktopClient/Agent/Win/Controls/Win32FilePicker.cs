using System.Runtime.InteropServices;
using Windows.Win32;
using Windows.Win32.Foundation;
using Windows.Win32.System.Com;
using Windows.Win32.UI.Shell;
using Windows.Win32.UI.Shell.Common;

namespace DesktopClient.Agent.Win.Controls;

internal static class Win32FilePicker
{
    /// <summary>
    /// Shows the native save dialog owned by hWnd. It returns the chosen file system path, or null
    /// when the user cancels.
    /// </summary>
    public static unsafe string SaveFileDialog(string defaultFolder, nint hWnd, string defaultFileName, params KeyValuePair<string, string>[] filters)
    {
        var pinnedStrings = new List<GCHandle>();
        try
        {
            // The filter strings stay pinned until the dialog is done with them.
            var comDlgFilterSpecEnumerable = filters.Select(filter =>
            {
                var nameHandle = GCHandle.Alloc(filter.Key, GCHandleType.Pinned);
                pinnedStrings.Add(nameHandle);
                var specHandle = GCHandle.Alloc(filter.Value, GCHandleType.Pinned);
                pinnedStrings.Add(specHandle);
                return new COMDLG_FILTERSPEC { pszName = (char*)nameHandle.AddrOfPinnedObject(), pszSpec = (char*)specHandle.AddrOfPinnedObject() };
            });

            var fileSaveDialogClsid = typeof(FileSaveDialog).GUID;
            var hr = PInvoke.CoCreateInstance(in fileSaveDialogClsid, null, CLSCTX.CLSCTX_INPROC_SERVER, out IFileSaveDialog pfd);
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

            //Only allow file system items
            pfd.SetOptions(FILEOPENDIALOGOPTIONS.FOS_FORCEFILESYSTEM);

            // Load the container to get directory information from the container itself
            var siid = typeof(IShellItem).GUID;
            hr = PInvoke.SHCreateItemFromParsingName(defaultFolder, null, in siid, out var folderShellItem);
            // The cast happens before hr is checked, so a failed parse surfaces as whatever the
            // cast does with a null result.
            var oFolderShellItem = (IShellItem)folderShellItem;
            if (hr < 0)
            {
                Marshal.ThrowExceptionForHR(hr);
            }

            pfd.SetFolder(oFolderShellItem);
            pfd.SetDefaultFolder(oFolderShellItem);
            pfd.SetFileTypes(comDlgFilterSpecEnumerable.ToArray());

            //set file name
            pfd.SetFileName(defaultFileName);
            // The default extension keeps its leading dot, as taken from Path.GetExtension.
            if (Path.HasExtension(defaultFileName))
            {
                fixed (char* fileNameExtension = Path.GetExtension(defaultFileName))
                {
                    pfd.SetDefaultExtension(fileNameExtension);
                }
            }

            //Show the save file dialog
            pfd.Show(new HWND(hWnd));

            //Retrieve the filepath from the resulting IShellItem object
            pfd.GetResult(out var shellItem);

            PWSTR path;
            // Requires the chosen item to have a file system path, which FOS_FORCEFILESYSTEM
            // enforces.
            shellItem.GetDisplayName(SIGDN.SIGDN_FILESYSPATH, &path);
            return path.ToString();
        }
        catch (Exception ex)
        {
            // ERROR_CANCELLED: The operation was canceled by the user
            // Do not report it as exception in this case because the cancel action might have been
            // done by user to avoid the inapplicable default setting.
            if ((ex.HResult & 0x00FFFFFF) == 0x000704C7)
            {
                // ignore
                return null;
            }

            // Other failures, including a bad defaultFolder, propagate to the caller.
            throw;
        }
        finally
        {
            foreach (var handle in pinnedStrings)
            {
                handle.Free();
            }
        }
    }
}
