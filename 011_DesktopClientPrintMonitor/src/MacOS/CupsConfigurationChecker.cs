/*
 * Checks the CUPS daemon configuration file against two expected texts from embedded resources,
 * with the web interface on or off. When the file matches neither, it is overwritten with the
 * web-interface-off text. The write sits between a launchctl stop and a launchctl start of the
 * CUPS service, with pauses after each step. If the file is missing or cannot be read, the check
 * ends without any change.
 */
using Microsoft.Extensions.Logging;

namespace DesktopClient.PrintMonitor.MacOS;

internal class CupsConfigurationChecker
{
    private const string CupsConfigurationFileLocation = @"/etc/cups/cupsd.conf";
    private const string CupsIdentifier = "org.cups.cupsd";
    private readonly ILogger _logger;

    public CupsConfigurationChecker(ILogger logger)
    {
        this._logger = logger;
    }

    public async Task CheckCorrectCupsConfigurationAsync()
    {
        this._logger.LogDebug("Checking cups configuration...");

        var cupsExpectedWebInterfaceOff = Properties.Resources.cupsdWebInterfaceOff;
        var cupsExpectedWebInterfaceOn = Properties.Resources.cupsdWebInterfaceOn;

        if (!this.TryToLoadCupsOriginal(out var cupsOriginal))
        {
            return;
        }

        // The comparison is an exact string match, so any difference in whitespace or line endings
        // counts as a mismatch and leads to a rewrite.
        if (cupsExpectedWebInterfaceOn == cupsOriginal || cupsExpectedWebInterfaceOff == cupsOriginal)
        {
            this._logger.LogDebug("Cups configuration checked.");
            return;
        }

        this._logger.LogDebug("Cups configuration is not correct. Trying to fix it...");
        if (!await this.ExecuteCommandAsync("stop").ConfigureAwait(false))
        {
            return;
        }

        try
        {
            await File.WriteAllTextAsync(CupsConfigurationFileLocation, cupsExpectedWebInterfaceOff)
                .ConfigureAwait(false);
            this._logger.LogDebug("Cups file changed sucessfully");
            // Gives the file system a second to settle before the service is started again.
            await Task.Delay(1000);
        }
        catch (Exception exc)
        {
            this._logger.LogError("Rewriting cups configuration file failed. | Error={Message}", exc.Message);
        }

        // Start runs whether or not the write succeeded, so a stopped daemon is brought back up
        // either way.
        await this.ExecuteCommandAsync("start").ConfigureAwait(false);
    }

    /// <summary>
    /// Runs "launchctl &lt;action&gt; org.cups.cupsd" with a 5 second timeout. A failed result is
    /// only logged as a warning. The method then waits 1.5 seconds and returns true in every case.
    /// </summary>
    private async Task<bool> ExecuteCommandAsync(string action)
    {
        this._logger.LogDebug("Executing launchctl {LoadUnload} {CupsIdentifier}.", action, CupsIdentifier);
        var launchctlResult = await Sellerex.Utils.CommandExecutor.ExecuteAsync(
                "launchctl",
                TimeSpan.FromSeconds(5),
                action, CupsIdentifier)
            .ConfigureAwait(false);

        try
        {
            launchctlResult.EnsureSuccessResult();
        }
        catch (Exception exc)
        {
            this._logger.LogWarning(exc, "Executing launchctl failed.");
        }

        await Task.Delay(1500).ConfigureAwait(false);
        return true;
    }

    /// <summary>
    /// Sets original to empty first, so callers get a defined value on both failure paths. Returns
    /// false when the file is absent or reading it throws.
    /// </summary>
    private bool TryToLoadCupsOriginal(out string original)
    {
        original = string.Empty;
        if (!File.Exists(CupsConfigurationFileLocation))
        {
            this._logger.LogWarning(
                "Cups configuration file not found. | ExpectedLocation={ExpectedLocation}",
                CupsConfigurationFileLocation);
            return false;
        }

        try
        {
            original = File.ReadAllText(CupsConfigurationFileLocation);
            return true;
        }
        catch (Exception exc)
        {
            this._logger.LogError(
                exc,
                "Error while reading cups conf file. | File={CupsConfigurationFile}",
                CupsConfigurationFileLocation);
            return false;
        }
    }
}
