/*
 * Configurable defaults that SenderParamsFactory copies into each request: two timeouts, excluded
 * SSL ciphers and the minimum TLS protocol.
 */
using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.Service.JobProcessor.JobSender;

internal class BaseOptions
{
    public int ConnectTimeout { get; set; } = 10_000;
    public int SocketTimeout { get; set; } = 30_000;
    public string ExcludedSslCiphers { get; set; }
    public TlsProtocol TlsProtocol { get; set; } = TlsProtocol.TLS1;
}
