/*
 * Extension methods that build an HttpRequestMessage from an absolute endpoint URL and an optional
 * object, which is sent as a UTF-8 JSON body. They send it through an HttpClient, check the
 * response status together with the body text, and deserialize the body with one shared set of
 * JSON settings. Each public verb method calls PrepareRequest and then one of the private
 * SendAsync overloads. One overload always parses the body into T, one can return default for an
 * empty body, and one drops the body after the status check. Get<T> and GetStreamAsync send on
 * their own: the first blocks, and the second hands back the raw response stream.
 */
using DesktopClient.Shared.Convertors;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.RestApi.Converters;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;
using Newtonsoft.Json.Serialization;
using System;
using System.Collections;
using System.Collections.Generic;
using System.IO;
using System.Net.Http;
using System.Text;
using System.Threading;
using System.Threading.Tasks;

namespace DesktopClient.Shared.RestApi
{
    internal static class HttpClientExtensions
    {
        /// <summary>
        /// Built once and reused by the async send paths, PrepareRequest and ToJsonContent. It
        /// writes property names in camel case and adds three custom converters for the model
        /// types.
        /// </summary>
        private static readonly JsonSerializerSettings _jsonSerializerSettings = new()
        {
            ContractResolver = new CamelCasePropertyNamesContractResolver(),
            Converters = new List<JsonConverter>
            {
                new FieldConverter(),
                new HashValueConvertor(),
                new AuthenticatorConverter()
            },
        };

        /// <summary>
        /// Reads the whole body as a string before the status check, so the check can be given that
        /// text. It then parses the body as a JSON array when T is any IEnumerable type, and as a
        /// JSON object otherwise, and deserializes that text into T. An empty body, or a body whose
        /// root is the other kind, makes the parse throw, so this overload fits only calls that
        /// always answer with a JSON body.
        /// </summary>
        internal static async Task<T> SendAsync<T>(this HttpClient client, HttpRequestMessage request, CancellationToken ct)
        {
            using (var response = await client.SendAsync(request, ct))
            {
                var content = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
                response.EnsureSuccessStatusCodeExtended(content);
                if (typeof(IEnumerable).IsAssignableFrom(typeof(T)))
                {
                    return JsonConvert.DeserializeObject<T>(JArray.Parse(content).ToString(), _jsonSerializerSettings);
                }

                return JsonConvert.DeserializeObject<T>(JObject.Parse(content).ToString(), _jsonSerializerSettings);
            }
        }
        /// <summary>
        /// Works like the overload above, except that an empty body yields default(T) when
        /// isReturnValueNullable is true. For example, a PATCH answered with an empty body returns
        /// null for a class type T. With the flag false, an empty body still throws in the parse.
        /// </summary>
        private static async Task<T> SendAsync<T>(this HttpClient client, HttpRequestMessage request, bool isReturnValueNullable, CancellationToken ct)
        {
            using (var response = await client.SendAsync(request, ct).ConfigureAwait(continueOnCapturedContext: false))
            {
                var result = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
                response.EnsureSuccessStatusCodeExtended(result);
                if (isReturnValueNullable && string.IsNullOrEmpty(result))
                {
                    return default;
                }

                if (typeof(IEnumerable).IsAssignableFrom(typeof(T)))
                {
                    return JsonConvert.DeserializeObject<T>(JArray.Parse(result).ToString(), _jsonSerializerSettings);
                }

                return JsonConvert.DeserializeObject<T>(JObject.Parse(result).ToString(), _jsonSerializerSettings);
            }
        }

        /// <summary>
        /// Used by the verbs that return nothing. The body is still read so it can be passed to the
        /// status check, and is then dropped.
        /// </summary>
        private static async Task SendAsync(this HttpClient client, HttpRequestMessage request, CancellationToken ct)
        {
            using (var response = await client.SendAsync(request, ct))
            {
                var result = await response.Content.ReadAsStringAsync(ct).ConfigureAwait(continueOnCapturedContext: false);
                response.EnsureSuccessStatusCodeExtended(result);
            }
        }

        /// <summary>
        /// When jsonData is not null it goes out as a JSON body, even on GET; pass null to send no
        /// body.
        /// </summary>
        public static Task<T> GetAsync<T>(this HttpClient client, string endpoint, object jsonData, CancellationToken ct)
        {
            var httpMessage = PrepareRequest(jsonData, endpoint, HttpMethod.Get);
            return SendAsync<T>(client, httpMessage, ct);
        }

        public static Task GetAsync(this HttpClient client, string endpoint, object jsonData, CancellationToken ct)
        {
            var httpMessage = PrepareRequest(jsonData, endpoint, HttpMethod.Get);
            return SendAsync(client, httpMessage, ct);
        }

        /// <summary>
        /// Blocking variant: it sends synchronously, reads the stream to the end, checks the status
        /// and parses the body as a JSON object, so T must map to an object rather than an array.
        /// </summary>
        public static T Get<T>(this HttpClient client, string endpoint, object jsonData, CancellationToken ct)
        {
            var httpMessage = PrepareRequest(jsonData, endpoint, HttpMethod.Get);

            using (var response = client.Send(httpMessage, ct))
            {
                using (var sr = new StreamReader(response.Content.ReadAsStream(ct)))
                {
                    var content = sr.ReadToEnd();
                    response.EnsureSuccessStatusCodeExtended(content);

                    return JsonConvert.DeserializeObject<T>(JObject.Parse(content).ToString());
                }
            }
        }

        /// <summary>
        /// Returns the live response content stream, which the caller then owns and must dispose. A
        /// non-success status throws HttpRequestException before any stream is returned.
        /// </summary>
        public static async Task<Stream> GetStreamAsync(this HttpClient client, string endpoint, CancellationToken ct)
        {
            // The cast selects the HttpContent overload of PrepareRequest, so the request carries
            // no content.
            var httpMessage = PrepareRequest((HttpContent)null, endpoint, HttpMethod.Get);

            var response = await client.SendAsync(httpMessage, ct);
            response.EnsureSuccessStatusCode();

            return await response.Content.ReadAsStreamAsync(ct);
        }

        public static Task PostAsync(this HttpClient client, string endpoint, object jsonData, CancellationToken ct)
        {
            var httpMessage = PrepareRequest(jsonData, endpoint, HttpMethod.Post);
            return SendAsync(client, httpMessage, ct);
        }

        /// <summary>
        /// isReturnValueNullable defaults to false, so an empty reply throws unless the caller opts
        /// in.
        /// </summary>
        public static Task<T> PostAsync<T>(this HttpClient client, string endpoint, object jsonData, CancellationToken ct, bool isReturnValueNullable = false)
        {
            var httpMessage = PrepareRequest(jsonData, endpoint, HttpMethod.Post);
            return SendAsync<T>(client, httpMessage, isReturnValueNullable, ct);
        }

        /// <summary>
        /// Sends content the caller has already built, unchanged, instead of serializing an object.
        /// </summary>
        public static Task PostAsync(this HttpClient client, string endpoint, HttpContent httpContent, CancellationToken ct)
        {
            var httpMessage = PrepareRequest(httpContent, endpoint, HttpMethod.Post);
            return SendAsync(client, httpMessage, ct);
        }

        /// <summary>
        /// PUT accepts only prepared content; ToJsonContent builds a JSON body with the shared
        /// settings if one is needed.
        /// </summary>
        public static Task PutAsync(this HttpClient client, string endpoint, HttpContent httpContent, CancellationToken ct)
        {
            var httpMessage = PrepareRequest(httpContent, endpoint, HttpMethod.Put);
            return SendAsync(client, httpMessage, ct);
        }

        public static Task<T> PatchAsync<T>(this HttpClient client, string endpoint, object jsonData, CancellationToken ct, bool isReturnValueNullable = false)
        {
            var httpMessage = PrepareRequest(jsonData, endpoint, HttpMethod.Patch);
            return SendAsync<T>(client, httpMessage, isReturnValueNullable, ct);
        }
        public static Task PatchAsync(this HttpClient client, string endpoint, object jsonData, CancellationToken ct)
        {
            var httpMessage = PrepareRequest(jsonData, endpoint, HttpMethod.Patch);
            return SendAsync(client, httpMessage, ct);
        }

        public static Task DeleteAsync(this HttpClient client, string endpoint, object jsonData, CancellationToken ct)
        {
            var httpMessage = PrepareRequest(jsonData, endpoint, HttpMethod.Delete);
            return SendAsync(client, httpMessage, ct);
        }

        /// <summary>
        /// Goes through the overload that always parses, so a DELETE answered with an empty body
        /// throws here; the non-generic DeleteAsync expects no reply.
        /// </summary>
        public static Task<T> DeleteAsync<T>(this HttpClient client, string endpoint, object jsonData, CancellationToken ct)
        {
            var httpMessage = PrepareRequest(jsonData, endpoint, HttpMethod.Delete);
            return SendAsync<T>(client, httpMessage, ct);
        }

        /// <summary>
        /// JSON body written with the same settings as the requests, e.g. for a multipart part.
        /// </summary>
        public static HttpContent ToJsonContent(object jsonData)
        {
            return new StringContent(JsonConvert.SerializeObject(jsonData, _jsonSerializerSettings), Encoding.UTF8, "application/json");
        }

        /// <summary>
        /// The endpoint must be an absolute URI, because a relative path makes the Uri constructor
        /// throw UriFormatException. A null jsonData leaves Content null, and any other value, even
        /// an empty object, is serialized with the shared settings.
        /// </summary>
        private static HttpRequestMessage PrepareRequest(object jsonData, string endpoint, HttpMethod method)
        {
            return new()
            {
                Method = method,
                Content = jsonData == null ? null : new StringContent(JsonConvert.SerializeObject(jsonData, _jsonSerializerSettings), Encoding.UTF8, "application/json"),
                RequestUri = new Uri(endpoint, UriKind.Absolute),
            };
        }

        /// <summary>
        /// Attaches the given content as it is, null included.
        /// </summary>
        private static HttpRequestMessage PrepareRequest(HttpContent content, string endpoint, HttpMethod method)
        {
            return new()
            {
                Method = method,
                Content = content,
                RequestUri = new Uri(endpoint, UriKind.Absolute),
            };
        }
    }
}
