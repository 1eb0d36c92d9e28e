using System.Net;
using DesktopClient.Shared.Extensions;
using DesktopClient.Shared.RestApi.Exceptions;

namespace DesktopClient.Tests.Shared;

public class RestErrorMappingTests
{
    [Theory]
    [InlineData(HttpStatusCode.BadRequest, """{"error":"invalid_scope"}""", typeof(InvalidScopeException))]
    [InlineData(HttpStatusCode.BadRequest, """{"error":"Unauthorized_Client"}""", typeof(UnauthorizedClientException))]
    [InlineData(HttpStatusCode.BadRequest, """{"error":"invalid_grant"}""", typeof(InvalidGrantException))]
    [InlineData(HttpStatusCode.NotFound, """{"error":"not_found","code":536870918}""", typeof(UserNotFoundException))]
    [InlineData(HttpStatusCode.NotFound, """{"code":536870936}""", typeof(PrinterNotFoundException))]
    [InlineData(HttpStatusCode.UnprocessableEntity, """{"error":"other","code":1}""", typeof(HttpRequestExtendedException))]
    [InlineData(HttpStatusCode.InternalServerError, "<html>not json</html>", typeof(HttpRequestExtendedException))]
    public void FailedResponse_ThrowsTheExceptionOfItsErrorCode(HttpStatusCode status, string body, Type expected)
    {
        using var response = new HttpResponseMessage(status);

        var ex = Assert.IsAssignableFrom<HttpRequestExtendedException>(Record.Exception(() => response.EnsureSuccessStatusCodeExtended(body)));

        Assert.Equal(expected, ex.GetType());
        Assert.Equal(status, ex.StatusCode);
        Assert.Equal(body.StartsWith('{'), ex.ErrorResponse is not null);
    }

    [Fact]
    public void TooManyRequests_CarriesTheRetryTime_AndSuccessDoesNotThrow()
    {
        using var response = new HttpResponseMessage(HttpStatusCode.TooManyRequests);
        response.Headers.RetryAfter = new System.Net.Http.Headers.RetryConditionHeaderValue(TimeSpan.FromMinutes(5));

        var ex = Assert.Throws<TooManyRequestsException>(() => response.EnsureSuccessStatusCodeExtended(""));

        Assert.InRange(ex.RetryAfter - DateTimeOffset.Now, TimeSpan.FromMinutes(4), TimeSpan.FromMinutes(5));
        new HttpResponseMessage(HttpStatusCode.OK).EnsureSuccessStatusCodeExtended("");
    }
}
