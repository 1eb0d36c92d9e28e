/*
 * Merges a configuration into the text of an existing platform configuration file.
 */
using DesktopClient.Shared.RestApi.Models.DesktopClientConfiguration;

namespace DesktopClient.Service.Configuration.Serializers
{
    internal interface IConfigurationSerializer
    {
        string Serialize(string originalConfigurationFile, ClientConfiguration configuration);
    }
}
