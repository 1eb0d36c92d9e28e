/*
 * Defines the JSON shape of a send request: a job file path, a config with the printing protocol
 * and connection settings (printer address, port, optional IPP URL, optional TLS options,
 * timeouts), and additional job metadata. JsonProperty attributes fix every key name. Members
 * marked NullValueHandling.Ignore are left out of the JSON when null. Other null members are
 * written as explicit nulls.
 */
using DesktopClient.Service.JobProcessor.Models;
using Newtonsoft.Json;

namespace DesktopClient.Service.JobProcessor.JobSender;

public class AdditionalParams
{
    [JsonProperty("senderHostName")]
    public string SenderHostName { get; set; }
    
    [JsonProperty("jobName")]
    public string JobName { get; set; }
    
    [JsonProperty("userName")]
    public string UserName { get; set; }
    
    [JsonProperty("queue")]
    public string Queue { get; set; }
    
    /// <summary>
    /// From here on every field is dropped from the JSON when null, so protocols that never set
    /// them send no such keys.
    /// </summary>
    [JsonProperty("clientVersion", NullValueHandling = NullValueHandling.Ignore)]
    public string ClientVersion { get; set; }
    
    [JsonProperty("userAccessToken", NullValueHandling = NullValueHandling.Ignore)]
    public string UserAccessToken { get; set; }
    
    [JsonProperty("ippOperationAttributes", NullValueHandling = NullValueHandling.Ignore)]
    public object[] IppOperationAttributes { get; set; }
    
    [JsonProperty("releaseOptions", NullValueHandling = NullValueHandling.Ignore)]
    public ReleaseOptions ReleaseOptions { get; set; }
    
    [JsonProperty("adminCredentials", NullValueHandling = NullValueHandling.Ignore)]
    public AdminCredentials AdminCredentials { get; set; }

    /// <summary>
    /// Used by CreateBasicParams, which sets only AdminCredentials; the IPP builders then assign
    /// the remaining fields one by one.
    /// </summary>
    public AdditionalParams()
    {
    }

    /// <summary>
    /// UserAccessToken and ReleaseOptions are not set here, so they stay null and are omitted from
    /// the JSON.
    /// </summary>
    public AdditionalParams(string senderHostName, string jobName, string userName, string queue, string clientVersion = null,
        object[] ippOperationAttributes = null, AdminCredentials adminCredentials = null)
    {
        SenderHostName = senderHostName;
        JobName = jobName;
        UserName = userName;
        Queue = queue;
        IppOperationAttributes = ippOperationAttributes;
        AdminCredentials = adminCredentials;
        ClientVersion = clientVersion;
    }
}

public class PrinterInfo
{
    /// <summary>
    /// The address string is written under the "ip" key whatever form it takes.
    /// </summary>
    [JsonProperty("ip")] public string Address { get; set; }
    [JsonProperty("ippUrl")] public string IppUrl { get; set; }
    [JsonProperty("port")] public int Port { get; set; }

    /// <summary>
    /// IppUrl stays null here, and having no Ignore setting it is serialized as null unless an IPP
    /// builder fills it.
    /// </summary>
    public PrinterInfo(string address, int port)
    {
        Address = address;
        Port = port;
    }

    public PrinterInfo(string address, int port, string ippUrl)
    {
        Address = address;
        Port = port;
        IppUrl = ippUrl;
    }
}

public class TlsOptions
{
    [JsonProperty("verifyPeerCertificate")]
    public bool VerifiyPeerCertificate { get; set; }
    
    [JsonProperty("minProtocol")]
    public TlsProtocol MinProtocol { get; set; }
    
    [JsonProperty("excludedSslCiphers")]
    public string ExcludedSslCiphers { get; set; }
}

public class ConnectionConfig
{
    [JsonProperty("printerInfo")]
    public PrinterInfo PrinterInfo { get; set; }
    
    [JsonProperty("tlsOptions", NullValueHandling = NullValueHandling.Ignore)]
    public TlsOptions TlsOptions { get; set; }
    
    /// <summary>
    /// These defaults equal BaseOptions' defaults, but CreateBasicParams always overwrites both
    /// timeouts from the injected options.
    /// </summary>
    [JsonProperty("connectTimeout")] public int ConnectTimeout { get; set; } = 10_000;
    
    [JsonProperty("socketTimeout")] public int SocketTimeout { get; set; } = 30_000;
}

public class Config
{
    [JsonProperty("protocol")]
    public PrintingProtocol PrintingProtocol { get; set; }
    
    [JsonProperty("connectionConfig")]
    public ConnectionConfig ConnectionConfig { get; set; }
}

public class JobSenderParams
{
    [JsonProperty("jobFilePath")]
    public string JobFilePath { get; set; }
    
    [JsonProperty("config")]
    public Config Config { get; set; }
    
    /// <summary>
    /// Initialized so builders can assign into AdditionalParams without a null check; the LPR
    /// builders replace it entirely.
    /// </summary>
    [JsonProperty("additionalParams")]
    public AdditionalParams AdditionalParams { get; set; } = new AdditionalParams();
}
