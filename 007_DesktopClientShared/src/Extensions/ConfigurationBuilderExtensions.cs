using System;
using System.IO;
using System.Runtime.InteropServices;
using DesktopClient.Shared.Configuration.Providers;
using Microsoft.Extensions.Configuration;
using Microsoft.Extensions.FileProviders;

namespace DesktopClient.Shared.Extensions;

public static class ConfigurationBuilderExtensions
{
	/// <summary>
	/// Adds settings configuration to Microsoft.Extensions.Configuration builder.
	/// </summary>
	/// <param name="dataPath">Client data path</param>
	/// <exception cref="PlatformNotSupportedException"></exception>
	public static IConfigurationBuilder AddSettingsConfiguration(this IConfigurationBuilder builder, string dataPath)
	{
		// On Windows, reads config.ini from dataPath. The file is required, and edits are reloaded
		// 500 ms after the last change.
		if (RuntimeInformation.IsOSPlatform(OSPlatform.Windows))
        {
            return builder.AddIniFileWithChangesLogger(source =>
            {
                source.Path = "config.ini";
                source.FileProvider = new PhysicalFileProvider(Path.Combine(dataPath));
                source.ReloadOnChange = true;
                source.Optional = false;
                
                // Reload delay time.
                source.ReloadDelay = 500;
            });
        }
		
		// On macOS, a dedicated source is used instead of the ini file.
		if (RuntimeInformation.IsOSPlatform(OSPlatform.OSX))
			return builder.Add(new SettingsConfigurationSourceMac());

		// Any other OS fails at startup.
		throw new PlatformNotSupportedException();
	}
}
