// Stands in for the SharpIpp NuGet package (not served here): the request and response models of the
// operations SharpIppClient sends.
using SharpIpp.Protocol.Models;

namespace SharpIpp.Models.Abstractions
{
    public interface IIppPrinterRequest
    {
        Uri PrinterUri { get; set; }
        string? RequestingUserName { get; set; }
    }

    public interface IIppJobRequest : IIppPrinterRequest
    {
        int JobId { get; set; }
    }
}

namespace SharpIpp.Models
{
    using SharpIpp.Models.Abstractions;

    public abstract class IppPrinterRequest : IIppPrinterRequest
    {
        public Uri PrinterUri { get; set; } = null!;
        public string? RequestingUserName { get; set; }
    }

    public abstract class IppJobRequest : IppPrinterRequest, IIppJobRequest
    {
        public int JobId { get; set; }
    }

    public class CUPSGetPrintersRequest : IppPrinterRequest
    {
        public string[]? RequestedAttributes { get; set; }
    }

    public class GetPrinterAttributesRequest : IppPrinterRequest;

    public class HoldJobRequest : IppJobRequest;

    public class ReleaseJobRequest : IppJobRequest;

    public class CancelJobRequest : IppJobRequest;

    public class GetJobAttributesRequest : IppJobRequest;

    public class CupsGetDocumentRequest : IppJobRequest;

    public class IppRequestMessage
    {
        public IppOperation IppOperation { get; set; }
        public List<IppSection> Sections { get; set; } = [];
    }

    public class IppResponseMessage
    {
        internal IppStatusCode StatusCode { get; set; }
        public List<IppSection> Sections { get; set; } = [];
        /// <summary>
        /// Bytes after the end-of-attributes tag (the document of CUPS-Get-Document).
        /// </summary>
        internal byte[] Data { get; set; } = [];
    }

    public class CUPSGetPrintersResponse : IppResponseMessage;

    public class GetPrinterAttributesResponse : IppResponseMessage;

    public class GetJobAttributesResponse : IppResponseMessage
    {
        public JobAttributes JobAttributes { get; set; } = new();
    }

    public class CupsGetDocumentResponse : IppResponseMessage
    {
        public Stream Stream { get; set; } = Stream.Null;
    }

    public class IppResponseException(string message) : Exception(message);
}

namespace SharpIpp.Protocol.Models
{
    public class JobAttributes
    {
        public string? JobOriginatingUserName { get; set; }
        public int? JobKOctets { get; set; }
    }

    public class IppSection
    {
        public SectionTag Tag { get; set; }
        public List<IppAttribute> Attributes { get; set; } = [];
    }

    /// <summary>
    /// One value; a multi-valued attribute is several of these with the same name in a row.
    /// </summary>
    public record IppAttribute(Tag Tag, string Name, object? Value);

    public enum SectionTag : byte
    {
        OperationAttributes = 0x01,
        JobAttributes = 0x02,
        EndOfAttributes = 0x03,
        PrinterAttributes = 0x04,
        SubscriptionAttributes = 0x06
    }

    public enum Tag : byte
    {
        Integer = 0x21,
        Boolean = 0x22,
        Enum = 0x23,
        OctetStringWithAnUnspecifiedFormat = 0x30,
        DateTime = 0x31,
        Resolution = 0x32,
        RangeOfInteger = 0x33,
        TextWithLanguage = 0x35,
        NameWithLanguage = 0x36,
        NameWithoutLanguage = 0x42,
        Keyword = 0x44,
        Uri = 0x45,
        Charset = 0x47,
        NaturalLanguage = 0x48
    }

    public enum IppOperation : short
    {
        CancelJob = 0x0008,
        GetJobAttributes = 0x0009,
        GetPrinterAttributes = 0x000B,
        HoldJob = 0x000C,
        ReleaseJob = 0x000D,
        CreatePrinterSubscriptions = 0x0016,
        CupsGetPrinters = 0x4002,
        CupsGetDocument = 0x4027
    }

    public enum IppStatusCode : short
    {
        SuccessfulOk = 0x0000,
        ClientErrorBadRequest = 0x0400,
        ClientErrorForbidden = 0x0401,
        ClientErrorNotAuthenticated = 0x0402,
        ClientErrorNotAuthorized = 0x0403,
        ClientErrorNotPossible = 0x0404,
        ClientErrorNotFound = 0x0406,
        ServerErrorInternalError = 0x0500
    }
}
