/*
 * Rewrites a macOS XML property list configuration: it parses the file at the given path,
 * overwrites the values of each known section from the configuration object and returns the
 * resulting XML as a string without saving it. Each section helper fetches or creates its
 * top-level dictionary through GetSectionDictionary and then sets keys, so keys and sections it
 * does not touch keep whatever the file already held. Enum-like values are stored as their
 * ToString text, while booleans and numbers go in as NSNumber.
 */
using Claunia.PropertyList;
using DesktopClient.Shared.RestApi.Models.DesktopClientConfiguration;
using System.Runtime.Versioning;

namespace DesktopClient.Service.Configuration.Serializers
{
    [SupportedOSPlatform("macos")]
    internal class MacConfigurationSerializer : IConfigurationSerializer
    {
        public string Serialize(string originalConfigurationFile, ClientConfiguration configuration)
        {
            var file = new FileInfo(originalConfigurationFile);

            // The direct cast throws InvalidCastException if the root of the plist is not a
            // dictionary.
            NSDictionary plist = (NSDictionary)XmlPropertyListParser.Parse(file);

            // Each helper writes only its own section, so their order does not change the values
            // written.
            SerializeLocalPrintMonitoringSection(configuration, plist);
            SerializeJobsSection(configuration, plist);
            SerializeGeneralSection(configuration, plist);
            SerializeAuthenticationSection(configuration, plist);
            SerializeFallbackPrintingSection(configuration, plist);
            SerializePrinterProvisioningSection(configuration, plist);

            return plist.ToXmlPropertyList();
        }

        /// <summary>
        /// Returns the dictionary stored under sectionName, adding an empty one first when the key
        /// is absent; used both for top-level sections and for the nested DevicePort dictionary. If
        /// the key exists but holds a value that is not a dictionary, the cast throws
        /// InvalidCastException.
        /// </summary>
        private static NSDictionary GetSectionDictionary(NSDictionary plist, string sectionName)
        {
            if (!plist.ContainsKey(sectionName))
            {
                plist.Add(sectionName, new NSDictionary());
            }
            return (NSDictionary)plist[sectionName];
        }

        private static void SerializeLocalPrintMonitoringSection(ClientConfiguration configuration, NSDictionary plist)
        {
            var section = GetSectionDictionary(plist, ConfigurationKeys.LocalPrintMonitoring.SectionName);
            // Existing values are replaced through the indexer, so running Serialize twice on the
            // same file yields the same keys holding the latest values.
            section[ConfigurationKeys.LocalPrintMonitoring.ReleaseConditions] = NSObject.Wrap(configuration.LocalPrintMonitoring.ReleaseConditions.ToString());
            section[ConfigurationKeys.LocalPrintMonitoring.Enabled] = new NSNumber(configuration.LocalPrintMonitoring.Enabled);
            section[ConfigurationKeys.LocalPrintMonitoring.MonitoredPorts] = NSObject.Wrap(configuration.LocalPrintMonitoring.MonitoredPorts);
        }

        private static void SerializeJobsSection(ClientConfiguration configuration, NSDictionary plist)
        {
            var section = GetSectionDictionary(plist, ConfigurationKeys.Jobs.SectionName);
            section[ConfigurationKeys.Jobs.AppendDomain] = new NSNumber(configuration.Jobs.AppendDomain);
            section[ConfigurationKeys.Jobs.DeleteJobsAfterDays] = new NSNumber(configuration.Jobs.DeleteJobsAfterDays);
            section[ConfigurationKeys.Jobs.MaxSizeOfJobsInMb] = new NSNumber(configuration.Jobs.MaxSizeOfJobsInMb);
            section[ConfigurationKeys.Jobs.Mode] = NSObject.Wrap(configuration.Jobs.Mode.ToString());
        }

        private static void SerializeGeneralSection(ClientConfiguration configuration, NSDictionary plist)
        {
            var section = GetSectionDictionary(plist, ConfigurationKeys.General.SectionName);
            section[ConfigurationKeys.General.ClientMode] = NSObject.Wrap(configuration.General.ClientMode.ToString());
        }

        private static void SerializeFallbackPrintingSection(ClientConfiguration configuration, NSDictionary plist)
        {
            var section = GetSectionDictionary(plist, ConfigurationKeys.FallbackPrinting.SectionName);
            section[ConfigurationKeys.FallbackPrinting.ReleaseConditions] = NSObject.Wrap(configuration.FallbackPrinting.ReleaseConditions.ToString());
            section[ConfigurationKeys.FallbackPrinting.Enabled] = new NSNumber(configuration.FallbackPrinting.Enabled);

            // Calling GetSectionDictionary on the section itself yields the path FallbackPrinting
            // > DevicePort > Port, Protocol and Queue in the plist.
            var devicePort = GetSectionDictionary(section, ConfigurationKeys.FallbackPrinting.DevicePort.SubSectionName);
            devicePort[ConfigurationKeys.FallbackPrinting.DevicePort.Port] = new NSNumber(configuration.FallbackPrinting.DevicePort.Port);
            devicePort[ConfigurationKeys.FallbackPrinting.DevicePort.Protocol] = NSObject.Wrap(configuration.FallbackPrinting.DevicePort.Protocol.ToString());
            // A null Queue leaves any Queue already in the file as it was rather than removing it.
            if (configuration.FallbackPrinting.DevicePort.Queue != null)
            {
                devicePort[ConfigurationKeys.FallbackPrinting.DevicePort.Queue] = NSObject.Wrap(configuration.FallbackPrinting.DevicePort.Queue);
            }
        }

        private static void SerializeAuthenticationSection(ClientConfiguration configuration, NSDictionary plist)
        {
            var section = GetSectionDictionary(plist, ConfigurationKeys.Authentication.SectionName);
            section[ConfigurationKeys.Authentication.LoginMethods] = NSObject.Wrap(configuration.Authentication.LoginMethods.ToString());
            // As with Queue, a null Browser keeps the file's existing Browser value.
            if (configuration.Authentication.Browser is not null)
            {
                section[ConfigurationKeys.Authentication.Browser] = NSObject.Wrap(configuration.Authentication.Browser.ToString());
            }
        }

        private void SerializePrinterProvisioningSection(ClientConfiguration configuration, NSDictionary plist)
        {
            var section = GetSectionDictionary(plist, ConfigurationKeys.PrinterProvisioning.SectionName);
            section[ConfigurationKeys.PrinterProvisioning.Enabled] = new NSNumber(configuration.PrinterProvisioning.Enabled);
        }
    }
}
