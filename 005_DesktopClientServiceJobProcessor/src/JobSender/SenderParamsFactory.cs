/*
 * Builds JobSenderParams for each printing protocol from a job file, printer address and port plus
 * protocol-specific metadata. Every builder starts from CreateBasicParams, which copies the
 * timeouts from the injected BaseOptions and stores the admin credentials. Protocol extras are
 * layered on afterwards: the LPR builders replace AdditionalParams with host, job, user and queue
 * data, the IPP builders set the IPP URL and operation attributes, and Lprs and Ipps add TLS
 * options built from the same options. Create maps a protocol value to one of these builders.
 */
using DesktopClient.Service.JobProcessor.Models;
using Microsoft.Extensions.Options;

namespace DesktopClient.Service.JobProcessor.JobSender;

internal class SenderParamsFactory : ISenderParamsFactory
{
    private readonly BaseOptions _options;

    public SenderParamsFactory(IOptions<BaseOptions> options)
    {
        // Read once at construction, so every builder uses this same snapshot of timeouts and TLS
        // settings.
        _options = options.Value;
    }

    public JobSenderParams Lpr(string file, string address, int port, string senderHostName, string queue,
        string userName, string jobName, AdminCredentials adminCredentials = null)
    {
        // Credentials go in here and again in the replacement AdditionalParams below, since that
        // replacement would otherwise drop them.
        JobSenderParams senderParams = CreateBasicParams(file, address, port, PrintingProtocol.LPR, adminCredentials);

        // Replaces the AdditionalParams from CreateBasicParams; ClientVersion and IPP attributes
        // stay null and are omitted from the JSON.
        senderParams.AdditionalParams = new AdditionalParams(senderHostName, jobName, userName, queue, adminCredentials: adminCredentials);

        return senderParams;
    }

    public JobSenderParams Lprs(string file, string address, int port, bool verifyPeer, string senderHostName,
        string queue, string userName, string jobName, AdminCredentials adminCredentials = null)
    {
        JobSenderParams senderParams = CreateBasicParams(file, address, port, PrintingProtocol.LPR, adminCredentials);

        senderParams.AdditionalParams = new AdditionalParams(senderHostName, jobName, userName, queue, adminCredentials: adminCredentials);
        
        // CreateBasicParams leaves TlsOptions null, so it has to be added after the basic params
        // are built.
        senderParams.Config.ConnectionConfig.TlsOptions = CreateTlsOptions(verifyPeer);

        return senderParams;
    }
    
    /// <summary>
    /// AdditionalParams carries only the credentials, so host name, job name, user name and queue
    /// are serialized as null.
    /// </summary>
    public JobSenderParams Raw(string file, string address, int port, AdminCredentials adminCredentials = null)
        => CreateBasicParams(file, address, port, PrintingProtocol.RAW, adminCredentials);

    public JobSenderParams Ipp(string file, string address, int port, string ippAddress, string clientVersion,
        object[] ippOperationalAttributes, AdminCredentials adminCredentials = null)
    {
        JobSenderParams senderParams = CreateBasicParams(file, address, port, PrintingProtocol.IPP, adminCredentials);

        // PrinterInfo always exists here because CreateBasicParams creates it.
        senderParams.Config.ConnectionConfig.PrinterInfo.IppUrl = ippAddress;

        senderParams.AdditionalParams.IppOperationAttributes = ippOperationalAttributes;

        senderParams.AdditionalParams.ClientVersion = clientVersion;

        return senderParams;
    }

    /// <summary>
    /// All job metadata is optional; null-ignored fields left null are dropped from the JSON.
    /// </summary>
    public JobSenderParams Ipps(string file, string address, int port, string ippAddress, bool verifyPeer,
        string username = null, string jobName = null, string clientVersion = null, ReleaseOptions releaseOptions = null,  object[] ippOperationalAttributes = null, AdminCredentials adminCredentials = null)
    {
        JobSenderParams senderParams = CreateBasicParams(file, address, port, PrintingProtocol.IPPS, adminCredentials);

        senderParams.Config.ConnectionConfig.TlsOptions = CreateTlsOptions(verifyPeer);
        
        senderParams.Config.ConnectionConfig.PrinterInfo.IppUrl = ippAddress;

        senderParams.AdditionalParams.IppOperationAttributes = ippOperationalAttributes;

        senderParams.AdditionalParams.ReleaseOptions = releaseOptions;
        
        senderParams.AdditionalParams.UserName = username;

        senderParams.AdditionalParams.JobName = jobName;
        
        senderParams.AdditionalParams.ClientVersion = clientVersion;

        return senderParams;
    }

    public JobSenderParams Mpp(string file, string address, int port, AdminCredentials adminCredentials = null)
        => CreateBasicParams(file, address, port, PrintingProtocol.MPP, adminCredentials);

    /// <summary>
    /// Leaves TlsOptions and IppUrl null, so "tlsOptions" is absent from the JSON until a builder
    /// that adds TLS sets it.
    /// </summary>
    private JobSenderParams CreateBasicParams(string file, string address, int port, PrintingProtocol protocol, AdminCredentials adminCredentials = null) =>
        new()
        {
            JobFilePath = file,
            Config = new Config
            {
                ConnectionConfig = new ConnectionConfig
                {
                    ConnectTimeout = _options.ConnectTimeout,
                    SocketTimeout = _options.SocketTimeout,
                    PrinterInfo = new PrinterInfo(address, port)
                },
                PrintingProtocol = protocol
            },
            AdditionalParams = new AdditionalParams
            {
                AdminCredentials = adminCredentials
            }
        };

    /// <summary>
    /// Cipher exclusions and minimum protocol always come from options; only peer verification
    /// varies per call.
    /// </summary>
    private TlsOptions CreateTlsOptions(bool verifyPeer) =>
        new()
        {
            ExcludedSslCiphers = _options.ExcludedSslCiphers,
            MinProtocol = _options.TlsProtocol,
            VerifiyPeerCertificate = verifyPeer
        };
    /// <summary>
    /// Maps its arguments onto the builders: ippTemplate becomes the IPP URL, computerName the
    /// sender host name, printingQueue the queue and sender the user name. For example, LPR with
    /// sender "bob" yields AdditionalParams.UserName "bob". The IPPS path passes neither sender nor
    /// jobName, so both stay null, and peer verification is false.
    /// </summary>
    public JobSenderParams Create(
        PrintingProtocol printingProtocol, 
        string file,
        string printerAddress,
        int port,
        string ippTemplate,
        string computerName,
        string printingQueue,
        string sender,
        string jobName,
        string clientVersion,
        object[] ippOperationAttributes = null,
        AdminCredentials adminCredentials = null
        )
    {
        switch (printingProtocol)
        {
            case PrintingProtocol.RAW:
                return Raw(file, printerAddress, port, adminCredentials);
            case PrintingProtocol.IPP:
                return Ipp(file, printerAddress, port, ippTemplate, clientVersion, ippOperationAttributes, adminCredentials);
            case PrintingProtocol.IPPS:
            // Built by Ipps, so an MPPS request carries PrintingProtocol.IPPS in its config.
            case PrintingProtocol.MPPS:
                return Ipps(file, printerAddress, port, ippTemplate, false, clientVersion: clientVersion, ippOperationalAttributes: ippOperationAttributes,
                    adminCredentials: adminCredentials);
            case PrintingProtocol.MPP:
                return Mpp(file, printerAddress, port, adminCredentials);
            case PrintingProtocol.LPR:
                return Lpr(file, printerAddress, port, computerName, printingQueue, sender, jobName, adminCredentials);
            case PrintingProtocol.LPRS:
                return Lprs(file, printerAddress, port, false, computerName, printingQueue, sender, jobName, adminCredentials);
            default:
                // Any other protocol value yields null, which callers must handle.
                return null;
        }
    }

}
