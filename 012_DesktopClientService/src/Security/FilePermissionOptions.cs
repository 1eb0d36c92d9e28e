namespace DesktopClient.Service.Security
{
	internal class FilePermissionOptions
	{
		/// <summary>
		/// When false, FileFolderPermissionsManager
		/// leaves all access rights untouched.
		/// </summary>
		public bool EnablePermissionSetting { get; set; }
	}
}
