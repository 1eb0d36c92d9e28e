using Autofac;
using DesktopClient.Agent.Library.Providers.Authentication;
using DesktopClient.Agent.Library.Providers.AuthUrl;
using DesktopClient.Shared.Models;
using DesktopClient.Shared.RestApi;
using DesktopClient.Shared.RestApi.Exceptions;
using DesktopClient.Shared.Security;
using DesktopClient.Shared.Security.OAuth2;

namespace DesktopClient.Tests.PrintServer;

[Collection(PrintServerCollection.Name)]
public class SignInTests(PrintServerFixture f)
{
    [Fact]
    public async Task ClientRegisters_AndItsTokenCarriesCalls_RenewedWhenTheServerDropsIt()
    {
        var clients = f.Container.Resolve<IClientInfoProvider<RestClientApiV3PrintServer>>();
        var info = await clients.GetClientInfoAsync(f.Host);
        Assert.Same(info, await clients.GetClientInfoAsync(f.Host));
        Assert.NotEqual(info.ClientId, (await clients.RefreshClientInfoAsync(f.Host)).ClientId);

        var token = await f.Tokens.ForceRefreshTokenAsync(f.Host, TokenType.Client);
        Assert.Equal(WellKnownOAuthScope.ClientScope, token.Scope);
        Assert.Same(token, await f.Tokens.GetTokenAsync(f.Host, TokenType.Client));
        Assert.Equal(2, (await f.Api.GetQueues(default)).Count);

        await f.ControlAsync("tokens/expire", "{}");
        Assert.Equal(2, (await f.Api.GetQueues(default)).Count);
        Assert.NotEqual(token.AccessToken, (await f.Tokens.GetTokenAsync(f.Host, TokenType.Client)).AccessToken);
    }

    [Fact]
    public async Task ExpiredUserToken_IsRefreshed_AndTheCallRepeated()
    {
        var result = await f.SignInAsync();
        Assert.NotNull(result.UserToken.RefreshToken);

        await f.ControlAsync("tokens/expire", """{"username":"alice"}""");

        Assert.Equal("alice", (await f.Api.GetLoggedUser())!.Username);
        Assert.NotEqual(result.UserToken.AccessToken, (await f.Tokens.GetTokenAsync(f.Host, TokenType.User)).AccessToken);
    }

    [Theory]
    [InlineData("bob-pass", "bob")]
    [InlineData("wrong", null)]
    public async Task AuthorizationCode_FromTheSignInPage_SignsIn_Once(string password, string? expectedUser)
    {
        var urls = f.Container.Resolve<AuthUrlProvider>();
        using var handler = new SocketsHttpHandler { AllowAutoRedirect = false };
        handler.SslOptions.RemoteCertificateValidationCallback = f.Container.Resolve<CertificateValidator>().CertificateCallback;
        using var browser = new HttpClient(handler);

        var redirect = await browser.GetAsync($"{urls.GetUrl()}&username=bob&password={password}");

        Assert.True(urls.TryParseUrl(redirect.Headers.Location!.ToString(), out var parsed));
        Assert.Equal(expectedUser != null, parsed!.IsSuccess());
        if (expectedUser == null)
        {
            Assert.Equal("access_denied", parsed.Error);
            return;
        }
        // The sign-in window's code, as OAuth2ViewModel hands it on.
        var code = new AuthorizationCodeParams(parsed.Code!, parsed.RedirectUri, LoginMethods.OAuth2);
        var result = await f.Authentication.WithAuthorizationCodeAsync(code, default);
        Assert.Equal((expectedUser, LoginMethods.OAuth2), (result.User.Username, result.AuthenticationMethod));

        var reused = await Assert.ThrowsAsync<InvalidRefreshTokenException>(() => f.Authentication.WithAuthorizationCodeAsync(code, default));
        Assert.IsType<InvalidGrantException>(reused.InnerException);
    }}
