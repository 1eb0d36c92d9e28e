/*
 * Stores X509Certificate2 values as a JSON byte array, which Newtonsoft writes as base64: writing
 * exports PFX bytes, and reading rebuilds the certificate from those bytes.
 */
using System;
using System.Security.Cryptography.X509Certificates;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Shared.Convertors
{
    public class X509Certificate2Convertor : JsonCreationConverter<X509Certificate2>
    {
        public override bool CanRead => true;

        public override bool CanWrite => true;

        public override bool CanConvert(Type objectType)
        {
            return objectType == typeof(X509Certificate2);
        }

        public override object ReadJson(JsonReader reader, Type objectType, object existingValue, JsonSerializer serializer)
        {
            var rawData = serializer.Deserialize<byte[]>(reader);
            return new X509Certificate2(rawData);
        }

        public override void WriteJson(JsonWriter writer, object value, JsonSerializer serializer)
        {
            // The PFX export gives bytes in a format that the X509Certificate2 byte constructor on
            // the read side can load again.
            var bytes = ((X509Certificate2)value).Export(X509ContentType.Pfx);
            serializer.Serialize(writer, bytes);
        }

        /// <summary>
        /// Reading and writing use ReadJson and WriteJson directly, so this object-based hook only
        /// throws.
        /// </summary>
        protected override X509Certificate2 Create(Type objectType, JObject jObject, JsonSerializer serializer)
        {
            throw new NotSupportedException();
        }
    }
}
