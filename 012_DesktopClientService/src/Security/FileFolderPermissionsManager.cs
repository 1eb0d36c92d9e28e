/*
 * Locks down named files and folders in the application data folder by replacing their access
 * rules with fixed ones. Nothing happens unless the process runs as administrator and permission
 * setting is enabled. In that case the constructor starts a watcher for newly created entries and
 * applies the rules to entries already present. Each path is checked as a folder first, then as a
 * file. Its inherited rules are dropped, rules for Everyone are purged, and the listed allow rules
 * are added before the security descriptor is written back. Failures are logged per path, not
 * thrown.
 */
using System.IO;
using System.Runtime.Versioning;
using FileWatcherEx;
using Microsoft.Extensions.Logging;
using Microsoft.Extensions.Options;
using System.Collections.Generic;
using System.Security.AccessControl;
using System.Security.Principal;
using DesktopClient.Shared.Configuration.Options;
using System;

namespace DesktopClient.Service.Security
{
	[SupportedOSPlatform("windows")]
	internal class FileFolderPermissionsManager: IDisposable
	{
		/// <summary>
		/// One allow grant: every SID in Users receives the same Rights.
		/// </summary>
		private sealed record FileFolderPermission(WellKnownSidType[] Users, FileSystemRights Rights)
		{

		}


		/// <summary>
		/// Keys are paths relative to the data folder and are compared with a lowercased name in
		/// OnCreatedEvent, so they must stay lowercase. The entries with a BuiltinUsers rule also
		/// give ordinary users read access; the others allow only administrators and SYSTEM.
		/// </summary>
		private readonly Dictionary<string, FileFolderPermission[]> _permissions = new()
		{
			{"storage.dat", [new FileFolderPermission([WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid], FileSystemRights.FullControl)]},
			{"jobs", [new FileFolderPermission([WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid], FileSystemRights.FullControl)]},
			{"driverstore", [new FileFolderPermission([WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid], FileSystemRights.FullControl)]},
			{"cert.store", [new FileFolderPermission([WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid], FileSystemRights.FullControl),
							new FileFolderPermission([WellKnownSidType.BuiltinUsersSid], FileSystemRights.Read)]},
			{"config.ini", [new FileFolderPermission([WellKnownSidType.BuiltinAdministratorsSid, WellKnownSidType.LocalSystemSid] , FileSystemRights.FullControl),
				new FileFolderPermission([WellKnownSidType.BuiltinUsersSid], FileSystemRights.Read)]}
		};
		private readonly ILogger _logger;
		private readonly StorageOptions _storageOptions;
		private readonly FileSystemWatcherEx? _fileWatcher;
		private bool disposedValue;

		public FileFolderPermissionsManager(
			ILogger<FileFolderPermissionsManager> logger, 
			IOptions<StorageOptions> storageOptions,
			IOptions<FilePermissionOptions> options)
		{
			_logger = logger;

			if (!RunningAsAdmin())
			{
				logger.LogWarning("Application is not run as an admin. FileFolderPermissions manager will not be initialized.");
				// On either early return, _storageOptions and _fileWatcher stay null. Dispose
				// copes with the null watcher.
				return;
			}
			if (!options.Value.EnablePermissionSetting)
			{
				logger.LogInformation("FileFolderPermissions manager is disabled by configuration.");
				return;
			}
			
			_storageOptions = storageOptions.Value;


			_fileWatcher = new FileSystemWatcherEx(_storageOptions.DataApplicationFolder);
			_fileWatcher.OnCreated += OnCreatedEvent;
			_fileWatcher.Start();

			// Runs after the watcher has started, so an entry created in between is handled by the
			// created event instead of being missed.
			InitializeRights();
		}

		public static bool RunningAsAdmin()
		{
			WindowsPrincipal principal = new(WindowsIdentity.GetCurrent());
			return principal.IsInRole(WindowsBuiltInRole.Administrator);
		}


		private void InitializeRights()
        {
			foreach ((string item, FileFolderPermission[] permissions) in _permissions)
			{
				SetPermissions(Path.Combine(_storageOptions.DataApplicationFolder, item), permissions);
            }
        }


		private void OnCreatedEvent(object sender, FileChangedEvent e)
		{
			// Example: with data folder D:\Data and a created D:\Data\Jobs, the prefix is removed,
			// the leading backslash is trimmed and the name is lowercased to "jobs", which matches
			// a key. Nested paths keep their inner separators, so only names that equal a key
			// exactly match.
			var relativePath = e.FullPath.Replace(_storageOptions.DataApplicationFolder, "").TrimStart('\\').ToLower();
			if (_permissions.TryGetValue(relativePath, out var value))
			{
				SetPermissions(e.FullPath, value);
			}
		}

		private void SetPermissions(string fullPath, FileFolderPermission[] permissions)
		{
			try
			{
				DirectoryInfo directoryInfo = new DirectoryInfo(fullPath);
				// The folder check comes first. A path that is neither a folder nor a file, for
				// example one deleted in the meantime, is left untouched.
				if(directoryInfo.Exists)
				{
					SetFolderPermissions(directoryInfo, permissions);
					return;
				}
				

				FileInfo fileInfo = new FileInfo(fullPath);
				if(fileInfo.Exists)
				{
					SetFilePermissions(fileInfo, permissions);
					return;
				}
			}
			catch (Exception e)
			{
				_logger.LogError(e, "Changing permissions failed. | Path={Path} | Error={Message}", fullPath, e.Message);
			}
		}
		private static void SetFolderPermissions(DirectoryInfo directoryInfo, FileFolderPermission[] permissions)
		{
			DirectorySecurity security = directoryInfo.GetAccessControl();
			RemoveAllPermissionsAndInheritance(security);
			foreach (var item in permissions)
			{
				foreach (var user in item.Users)
				{
					SetPermissions(security, user, item.Rights);
				}
			}
			
			directoryInfo.SetAccessControl(security);
		}
		private static void SetFilePermissions(FileInfo fileInfo, FileFolderPermission[] permissions)
		{
			FileSecurity security = fileInfo.GetAccessControl();
			RemoveAllPermissionsAndInheritance(security);
			foreach (var item in permissions)
			{
				foreach (var user in item.Users)
				{
					SetPermissions(security, user, item.Rights);
				}
			}

			fileInfo.SetAccessControl(security);
		}

		private static void RemoveAllPermissionsAndInheritance(FileSystemSecurity security)
		{
			// Inherited rules are dropped instead of being copied in. Only explicit rules for
			// Everyone (World) are purged, so other explicit rules already on the entry remain
			// next to the added ones.
			security.SetAccessRuleProtection(isProtected: true, preserveInheritance: false);
			security.PurgeAccessRules(new SecurityIdentifier(WellKnownSidType.WorldSid, null));
		}


		private static void SetPermissions(DirectorySecurity security, WellKnownSidType sidType, FileSystemRights fileSystemRights)
		{
			// The container and object inherit flags make the folder rules flow down to the files
			// and subfolders inside it.
			var inheritanceFlags = InheritanceFlags.ContainerInherit | InheritanceFlags.ObjectInherit;
			var propagationFlags = PropagationFlags.None;
			var accessControlType = AccessControlType.Allow;

			security.AddAccessRule(new FileSystemAccessRule(
			   identity: new SecurityIdentifier(sidType, null),
			   fileSystemRights: fileSystemRights,
			   inheritanceFlags: inheritanceFlags,
			   propagationFlags: propagationFlags,
			   type: accessControlType
			));
		}
		/// <summary>
		/// File rules carry no inheritance flags because a file has no children to pass them to.
		/// </summary>
		private static void SetPermissions(FileSecurity security, WellKnownSidType sidType, FileSystemRights fileSystemRights)
		{
			var accessControlType = AccessControlType.Allow;

			security.AddAccessRule(new FileSystemAccessRule(
			   identity: new SecurityIdentifier(sidType, null),
			   fileSystemRights: fileSystemRights,
			   type: accessControlType
			));
		}

		/// <summary>
		/// Releases the watcher once; later calls do nothing.
		/// </summary>
		protected virtual void Dispose(bool disposing)
		{
			if (!disposedValue)
			{
				if (disposing)
				{
					_fileWatcher?.Dispose();
				}
				disposedValue = true;
			}
		}
        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }
    }
}
