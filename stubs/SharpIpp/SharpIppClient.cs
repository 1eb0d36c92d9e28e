// Stands in for the SharpIpp NuGet package (not served here): the IPP/1.1 operations the print monitor
// (011) sends to CUPS, encoded as application/ipp and posted over HTTP to the printer's URI.
using System.Net.Http.Headers;
using SharpIpp.Models;
using SharpIpp.Models.Abstractions;
using SharpIpp.Protocol;
using SharpIpp.Protocol.Models;

namespace SharpIpp;

public class SharpIppClient : IDisposable
{
    private readonly HttpClient _httpClient = new();
    private int _requestId;

    public async Task<CUPSGetPrintersResponse> GetCUPSPrintersAsync(CUPSGetPrintersRequest request, CancellationToken cancellationToken = default)
    {
        var response = await SendAsync(request.PrinterUri, PrinterRequest(IppOperation.CupsGetPrinters, request, request.RequestedAttributes), cancellationToken);
        return new CUPSGetPrintersResponse { StatusCode = response.StatusCode, Sections = response.Sections };
    }

    public async Task<GetPrinterAttributesResponse> GetPrinterAttributesAsync(GetPrinterAttributesRequest request, CancellationToken cancellationToken = default)
    {
        var response = await SendAsync(request.PrinterUri, NewMessage(IppOperation.GetPrinterAttributes, request), cancellationToken);
        return new GetPrinterAttributesResponse { StatusCode = response.StatusCode, Sections = response.Sections };
    }

    public Task<IppResponseMessage> HoldJobAsync(HoldJobRequest request, CancellationToken cancellationToken = default) =>
        SendAsync(request.PrinterUri, JobRequest(IppOperation.HoldJob, request), cancellationToken);

    public Task<IppResponseMessage> ReleaseJobAsync(ReleaseJobRequest request, CancellationToken cancellationToken = default) =>
        SendAsync(request.PrinterUri, JobRequest(IppOperation.ReleaseJob, request), cancellationToken);

    public Task<IppResponseMessage> CancelJobAsync(CancelJobRequest request, CancellationToken cancellationToken = default) =>
        SendAsync(request.PrinterUri, JobRequest(IppOperation.CancelJob, request), cancellationToken);

    public async Task<GetJobAttributesResponse> GetJobAttributesAsync(GetJobAttributesRequest request, CancellationToken cancellationToken = default)
    {
        var response = await SendAsync(request.PrinterUri, JobRequest(IppOperation.GetJobAttributes, request), cancellationToken);
        var attributes = response.Sections.Where(x => x.Tag == SectionTag.JobAttributes).SelectMany(x => x.Attributes).ToList();
        return new GetJobAttributesResponse
        {
            StatusCode = response.StatusCode,
            Sections = response.Sections,
            JobAttributes = new JobAttributes
            {
                JobOriginatingUserName = attributes.FirstOrDefault(x => x.Name == "job-originating-user-name")?.Value as string,
                JobKOctets = attributes.FirstOrDefault(x => x.Name == "job-k-octets")?.Value as int?
            }
        };
    }

    public async Task<CupsGetDocumentResponse> CUPSGetDocument(CupsGetDocumentRequest request, CancellationToken cancellationToken = default)
    {
        var message = JobRequest(IppOperation.CupsGetDocument, request);
        message.Sections[0].Attributes.Add(new IppAttribute(Tag.Integer, "document-number", 1));
        var response = await SendAsync(request.PrinterUri, message, cancellationToken);
        return new CupsGetDocumentResponse { StatusCode = response.StatusCode, Sections = response.Sections, Stream = new MemoryStream(response.Data) };
    }

    /// <summary>
    /// Sends any request; a status outside the successful range throws <see cref="IppResponseException"/>.
    /// </summary>
    public async Task<IppResponseMessage> SendAsync(Uri printerUri, IppRequestMessage request, CancellationToken cancellationToken = default)
    {
        var httpUri = new UriBuilder(printerUri)
        {
            Scheme = printerUri.Scheme is "ipps" or "https" ? "https" : "http",
            Port = printerUri.Port == -1 ? 631 : printerUri.Port
        }.Uri;
        using var content = new ByteArrayContent(IppEncoder.Encode(request, Interlocked.Increment(ref _requestId)));
        content.Headers.ContentType = new MediaTypeHeaderValue("application/ipp");
        using var httpResponse = await _httpClient.PostAsync(httpUri, content, cancellationToken);
        httpResponse.EnsureSuccessStatusCode();
        var response = IppEncoder.Decode(await httpResponse.Content.ReadAsByteArrayAsync(cancellationToken));
        if ((int)response.StatusCode > 0xFF)
        {
            throw new IppResponseException($"IPP request {request.IppOperation} failed with status {response.StatusCode}");
        }

        return response;
    }

    private static IppRequestMessage PrinterRequest(IppOperation operation, IIppPrinterRequest request, string[]? requestedAttributes)
    {
        var message = NewMessage(operation, request);
        foreach (var attribute in requestedAttributes ?? [])
        {
            message.Sections[0].Attributes.Add(new IppAttribute(Tag.Keyword, "requested-attributes", attribute));
        }

        return message;
    }

    private static IppRequestMessage JobRequest(IppOperation operation, IIppJobRequest request)
    {
        var message = NewMessage(operation, request);
        message.Sections[0].Attributes.Insert(3, new IppAttribute(Tag.Integer, "job-id", request.JobId));
        return message;
    }

    private static IppRequestMessage NewMessage(IppOperation operation, IIppPrinterRequest request)
    {
        List<IppAttribute> attributes =
        [
            new(Tag.Charset, "attributes-charset", "utf-8"),
            new(Tag.NaturalLanguage, "attributes-natural-language", "en"),
            new(Tag.Uri, "printer-uri", request.PrinterUri.ToString())
        ];
        if (request.RequestingUserName is not null)
        {
            attributes.Add(new IppAttribute(Tag.NameWithoutLanguage, "requesting-user-name", request.RequestingUserName));
        }

        return new IppRequestMessage { IppOperation = operation, Sections = [new IppSection { Tag = SectionTag.OperationAttributes, Attributes = attributes }] };
    }

    public void Dispose()
    {
        _httpClient.Dispose();
        GC.SuppressFinalize(this);
    }
}
