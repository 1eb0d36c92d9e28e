/*
 * Creates the named pipes that carry one response per call: server ends for the side waiting for a
 * reply, client ends for the side sending it, and a fresh pipe name for each call. On Windows the
 * name is a plain pipe name, and the server end gets an access list built once in the constructor.
 * On macOS the name is a filesystem path, and access comes from file permissions instead. On other
 * platforms, client pipes and names can still be created, but CreateServerPipe throws.
 */
using System.IO.Pipes;
using System.Runtime.InteropServices;
using System.Security.AccessControl;
using System.Security.Principal;
using Mono.Unix;

namespace DesktopClient.Ipc.Common.Messaging;
public class NamedPipeFactory
{
    /// <summary>
    /// Built only on Windows and left null elsewhere; only the Windows branch of CreateServerPipe
    /// reads it.
    /// </summary>
    private readonly PipeSecurity _pipeSecurity;

    public NamedPipeFactory()
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            _pipeSecurity = new PipeSecurity();

            // The current process owner gets full control and any user may read and write.
            // Connections made under a network logon are denied.
            _pipeSecurity.AddAccessRule(new PipeAccessRule(WindowsIdentity.GetCurrent().Owner, PipeAccessRights.FullControl, AccessControlType.Allow));
            _pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.WorldSid, null), PipeAccessRights.ReadWrite, AccessControlType.Allow));
            _pipeSecurity.AddAccessRule(new PipeAccessRule(new SecurityIdentifier(WellKnownSidType.NetworkSid, null), PipeAccessRights.ReadWrite, AccessControlType.Deny));
        }
    }

    public NamedPipeClientStream CreateClientPipe(string pipeName, PipeDirection direction)
    {
        // Connects on the local machine ("."). The Anonymous impersonation level keeps the server
        // end from impersonating the connecting process.
        return new NamedPipeClientStream(".", pipeName, direction, PipeOptions.Asynchronous,
            TokenImpersonationLevel.Anonymous);
    }

    public NamedPipeServerStream CreateServerPipe(string pipeName, PipeDirection direction, int maxNumberOfServerInstances = 1)
    {
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            // Zero in and out buffer sizes and zero extra access rights leave those at system
            // defaults, and the handle is not inherited by child processes.
            return NamedPipeServerStreamAcl.Create(pipeName, direction, maxNumberOfServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0, _pipeSecurity,
                HandleInheritability.None, 0);
        }
        else if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
        {
            // Make sure pipe directory has correct permissions for clients to be able to access it
            var pipeFileInfo = new UnixFileInfo(pipeName);

            // The pipe's file lives in a directory that may not exist yet, so it is created with
            // all permissions to let other processes reach the pipe file.
            if (!pipeFileInfo.Directory.Exists)
            {
                pipeFileInfo.Directory.Create(FileAccessPermissions.AllPermissions);
            }

            // Opened InOut whatever direction was requested.
            var namedPipeServerStream = new NamedPipeServerStream(pipeName, PipeDirection.InOut, maxNumberOfServerInstances,
                PipeTransmissionMode.Byte, PipeOptions.Asynchronous, 0, 0);

            // Permissions are set only after construction because the file at this path exists
            // only once the server stream has been created.
            pipeFileInfo.FileAccessPermissions = FileAccessPermissions.AllPermissions;

            return namedPipeServerStream;
        }
        else
        {
            throw new PlatformNotSupportedException();
        }
    }

    public string CreatePipeName()
    {
        // On Windows this returns a plain pipe name with a random GUID, e.g. mdc.<guid>. Elsewhere
        // it returns a temporary file path, which CreateServerPipe uses as a filesystem location
        // on macOS.
        if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return "mdc." + Guid.NewGuid();
        }

        return Sellerex.Path.GetTemporarySafeFile();
    }
}
