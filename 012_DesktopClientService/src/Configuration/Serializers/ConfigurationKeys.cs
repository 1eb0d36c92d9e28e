/*
 * Central table of section and key names used when writing the client configuration file, shared
 * by the plist and INI serializers so both platforms use identical names. Each nested class is one
 * section; its SectionName is the top-level dictionary key or INI section, and the other constants
 * are keys inside it.
 */
namespace DesktopClient.Service.Configuration.Serializers
{
    /// <summary>
    /// Renaming a value here makes the serializers write a new key, while the old key and its value
    /// stay in the file untouched.
    /// </summary>
    internal static class ConfigurationKeys
    {
        public static class Authentication
        {
            public const string SectionName = "Authentication";

            public const string LoginMethods = "LoginMethods";

            public const string Browser = "Browser";
        }

        public static class FallbackPrinting
        {
            public const string SectionName = "FallbackPrinting";

            public const string ReleaseConditions = "ReleaseConditions";

            public const string Enabled = "Enabled";

            /// <summary>
            /// The plist serializer stores these as a nested dictionary named DevicePort inside the
            /// FallbackPrinting dictionary.
            /// </summary>
            public static class DevicePort
            {
                public const string SubSectionName = "DevicePort";

                public const string Port = "Port";

                public const string Protocol = "Protocol";

                public const string Queue = "Queue";
            }

            /// <summary>
            /// INI has no nesting, so on Windows the same values live in the FallbackPrinting
            /// section under key names like "DevicePort:Port", which the INI source reads as nested.
            /// </summary>
            public static class DevicePortWin
            {
                public const string SubSectionName = "DevicePort";

                public const string Port = "DevicePort:Port";

                public const string Protocol = "DevicePort:Protocol";

                public const string Queue = "DevicePort:Queue";
            }
        }

        public static class General
        {
            public const string SectionName = "General";

            public const string ClientMode = "ClientMode";
        }

        public static class Jobs
        {
            public const string SectionName = "Jobs";

            /// <summary>
            /// The key actually written to the file is AppendDomainNameToUsername, not the shorter
            /// constant name.
            /// </summary>
            public const string AppendDomain = "AppendDomainNameToUsername";

            public const string DeleteJobsAfterDays = "DeleteJobsAfterDays";

            public const string LprPort = "LprPort";

            public const string MaxSizeOfJobsInMb = "MaxSizeOfJobsInMb";

            public const string Mode = "Mode";
        }

        public static class LocalPrintMonitoring
        {
            public const string SectionName = "LocalPrintMonitoring";

            /// <summary>
            /// Same ReleaseConditions and Enabled key names as FallbackPrinting; they stay distinct
            /// because they sit in a different section.
            /// </summary>
            public const string ReleaseConditions = "ReleaseConditions";

            public const string Enabled = "Enabled";

            public const string MonitoredPorts = "MonitoredPorts";
        }

        public static class PrinterProvisioning
        {
            public const string SectionName = "PrinterProvisioning";

            public const string Enabled = "Enabled";
        }
    }
}
