/*
 * Turns a non-success HttpResponseMessage into a typed exception, using the response body the
 * caller has already read; a success status returns without looking at content. A 429 becomes
 * TooManyRequestsException before the body is parsed. Otherwise the body is parsed as an
 * ErrorResponse, whose OAuth error string or numeric code selects a specific exception, and
 * HttpRequestExtendedException is the fallback.
 */
using DesktopClient.Shared.RestApi.Exceptions;
using Newtonsoft.Json;
using System.Net;
using System.Net.Http;

namespace DesktopClient.Shared.Extensions
{
    public static class HttpResponseMessageExtensions
    {
        public static void EnsureSuccessStatusCodeExtended(this HttpResponseMessage response, string content)
        {
            if (response.IsSuccessStatusCode)
            {
                return;
            }

            // if there was too many failed request, the server start to respond by status 429 TooManyRequests
            if (response.StatusCode == HttpStatusCode.TooManyRequests)
            {
                throw new TooManyRequestsException(response);
            }

            // try read responce
            ErrorResponse responseContent = null;
            try
            {
                // A failed parse, such as an HTML error page, is swallowed and leaves
                // responseContent null, as does an empty body; then only the generic exception
                // with status code and reason phrase is thrown.
                responseContent = JsonConvert.DeserializeObject<ErrorResponse>(content);
            }
            catch { }

            var exMessage = responseContent != null ? $"{response.ReasonPhrase} | StatusCode={(int)response.StatusCode} | {responseContent}" : $"StatusCode={(int)response.StatusCode} | ReasonPhrase={response.ReasonPhrase}";
            if (responseContent != null)
            {
                // Error is matched case-insensitively. The code-based cases are tried only when
                // Error is none of the three strings, and a null Error reaches them too.
                switch (responseContent.Error?.ToLower())
                {
                    case "invalid_scope":
                        throw new InvalidScopeException(response.StatusCode, responseContent, exMessage);
                    case "unauthorized_client":
                        throw new UnauthorizedClientException(response.StatusCode, responseContent, exMessage);
                    // refresh token expired I cant refresh
                    case "invalid_grant":
                        throw new InvalidGrantException(response.StatusCode, responseContent, exMessage);
                    case var _ when responseContent.Code == 536870918:
                        throw new UserNotFoundException(response.StatusCode, responseContent, exMessage);
                    case var _ when responseContent.Code == 536870936:
                        throw new PrinterNotFoundException(response.StatusCode, responseContent, exMessage);
                }
            }
            // default exception
            throw new HttpRequestExtendedException(response.StatusCode, responseContent, exMessage);
        }
    }
}
