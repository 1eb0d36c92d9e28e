/*
 * Rewrites a Windows INI configuration: it loads the file at the given path with PeanutButter's
 * INIFile, assigns each configuration value as a string to its section and key, and returns the
 * text produced by INIFile.ToString without saving it. Keys not set here keep the values loaded
 * from the file. Because INI has no nesting, the fallback device port values go into the
 * FallbackPrinting section under the colon-separated DevicePortWin keys instead of a sub-section.
 */
using DesktopClient.Shared.RestApi.Models.DesktopClientConfiguration;
using PeanutButter.INI;
using System.Runtime.Versioning;

namespace DesktopClient.Service.Configuration.Serializers
{
    [SupportedOSPlatform("windows")]
    internal class WindowsConfigurationSerializer : IConfigurationSerializer
    {
        public string Serialize(string originalConfigurationFile, ClientConfiguration configuration)
        {
            var iniParser = new INIFile(originalConfigurationFile);

            // Section helpers run in the same order as in the macOS serializer and write the same
            // set of keys, differing only in how DevicePort is laid out.
            SerializeLocalPrintMonitoringSection(configuration, iniParser);
            SerializeJobsSection(configuration, iniParser);
            SerializeGeneralSection(configuration, iniParser);
            SerializeAuthenticationSection(configuration, iniParser);
            SerializeFallbackPrintingSection(configuration, iniParser);
            SerializePrinterProvisioningSection(configuration, iniParser);

            return iniParser.ToString(); 
        }

        private static void SerializeLocalPrintMonitoringSection(ClientConfiguration configuration, INIFile iniParser)
        {
            iniParser[ConfigurationKeys.LocalPrintMonitoring.SectionName][ConfigurationKeys.LocalPrintMonitoring.ReleaseConditions] = configuration.LocalPrintMonitoring.ReleaseConditions.ToString();
            // bool.ToString writes the capitalized words True and False, e.g. Enabled=True.
            iniParser[ConfigurationKeys.LocalPrintMonitoring.SectionName][ConfigurationKeys.LocalPrintMonitoring.Enabled] = configuration.LocalPrintMonitoring.Enabled.ToString();
            iniParser[ConfigurationKeys.LocalPrintMonitoring.SectionName][ConfigurationKeys.LocalPrintMonitoring.MonitoredPorts] = configuration.LocalPrintMonitoring.MonitoredPorts;
        }

        private static void SerializeJobsSection(ClientConfiguration configuration, INIFile iniParser)
        {
            iniParser[ConfigurationKeys.Jobs.SectionName][ConfigurationKeys.Jobs.AppendDomain] = configuration.Jobs.AppendDomain.ToString();
            // Numeric values are written as their plain ToString text, e.g. DeleteJobsAfterDays=30
            // for a value of 30.
            iniParser[ConfigurationKeys.Jobs.SectionName][ConfigurationKeys.Jobs.DeleteJobsAfterDays] = configuration.Jobs.DeleteJobsAfterDays.ToString();
            iniParser[ConfigurationKeys.Jobs.SectionName][ConfigurationKeys.Jobs.MaxSizeOfJobsInMb] = configuration.Jobs.MaxSizeOfJobsInMb.ToString();
            iniParser[ConfigurationKeys.Jobs.SectionName][ConfigurationKeys.Jobs.Mode] = configuration.Jobs.Mode.ToString();
        }

        private static void SerializeGeneralSection(ClientConfiguration configuration, INIFile iniParser)
        {
            iniParser[ConfigurationKeys.General.SectionName][ConfigurationKeys.General.ClientMode] = configuration.General.ClientMode.ToString();
        }

        private static void SerializeFallbackPrintingSection(ClientConfiguration configuration, INIFile iniParser)
        {
            iniParser[ConfigurationKeys.FallbackPrinting.SectionName][ConfigurationKeys.FallbackPrinting.ReleaseConditions] = configuration.FallbackPrinting.ReleaseConditions.ToString();
            iniParser[ConfigurationKeys.FallbackPrinting.SectionName][ConfigurationKeys.FallbackPrinting.Enabled] = configuration.FallbackPrinting.Enabled.ToString();
            // Produces a line of the form DevicePort:Port=<value> inside the [FallbackPrinting]
            // section rather than in a separate [DevicePort] section.
            iniParser[ConfigurationKeys.FallbackPrinting.SectionName][ConfigurationKeys.FallbackPrinting.DevicePortWin.Port] = configuration.FallbackPrinting.DevicePort.Port.ToString();
            iniParser[ConfigurationKeys.FallbackPrinting.SectionName][ConfigurationKeys.FallbackPrinting.DevicePortWin.Protocol] = configuration.FallbackPrinting.DevicePort.Protocol.ToString();
            // A null Queue writes nothing, so a queue already present in the file is kept.
            if (configuration.FallbackPrinting.DevicePort.Queue != null)
            {
                iniParser[ConfigurationKeys.FallbackPrinting.SectionName][ConfigurationKeys.FallbackPrinting.DevicePortWin.Queue] = configuration.FallbackPrinting.DevicePort.Queue;
            }
        }

        private static void SerializeAuthenticationSection(ClientConfiguration configuration, INIFile iniParser)
        {
            iniParser[ConfigurationKeys.Authentication.SectionName][ConfigurationKeys.Authentication.LoginMethods] = configuration.Authentication.LoginMethods.ToString();

            // When Browser is null, the existing Browser entry, if any, is left unchanged.
            if (configuration.Authentication.Browser is not null)
            {
                iniParser[ConfigurationKeys.Authentication.SectionName][ConfigurationKeys.Authentication.Browser] = configuration.Authentication.Browser.ToString();
            }
        }

        private void SerializePrinterProvisioningSection(ClientConfiguration configuration, INIFile iniParser)
        {
            // Writes Enabled under [PrinterProvisioning] in the same True/False form as the other
            // booleans.
            iniParser[ConfigurationKeys.PrinterProvisioning.SectionName][ConfigurationKeys.PrinterProvisioning.Enabled] = configuration.PrinterProvisioning.Enabled.ToString();
        }
    }
}
