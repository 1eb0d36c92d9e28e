namespace DesktopClient.Service.Security
{
	internal class FilePermissionOptions
	{
		/// <summary>
		/// Only internal code or binding can set this; when false, FileFolderPermissionsManager
		/// leaves all access rights untouched.
		/// </summary>
		public bool EnablePermissionSetting { get; internal set; }
	}
}
