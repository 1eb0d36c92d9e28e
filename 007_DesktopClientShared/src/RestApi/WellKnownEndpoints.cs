/*
 * Builds the HTTPS token and authorize URIs for a given server host and port.
 */
namespace DesktopClient.Shared.RestApi;

public static class WellKnownEndpoints
{
    public static Uri TokenEndpoint(string server, int port) => new UriBuilder("https", server, port, "api/auth/token").Uri;

    public static Uri AuthorizeEndpoint(string server, int port) => new UriBuilder("https", server, port, "auth").Uri;
}
