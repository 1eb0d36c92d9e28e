/*
 * Supplies one JSON property of extra data and signals when it changes.
 */
using Newtonsoft.Json.Linq;

namespace DesktopClient.Service.Messaging.Client.HelloAdditionalDataProviders
{
    internal interface IHelloAdditionalDataProvider
    {
        JProperty Data { get; }

        public event EventHandler? DataChanged;
    }
}
