/*
 * Picks the concrete Authenticator subtype from the object's type property: EntraID and IWA get
 * their own classes, and anything else deserializes as the base Authenticator.
 */
using DesktopClient.Shared.RestApi.Models.Authenticators;
using Newtonsoft.Json;
using Newtonsoft.Json.Linq;

namespace DesktopClient.Shared.Convertors;

public class AuthenticatorConverter : JsonCreationConverter<Authenticator>
{
    protected override Authenticator Create(Type objectType, JObject jObject, JsonSerializer serializer)
    {
        var type = jObject["type"];
        // A missing type property is an error, unlike an unreadable one, which is handled below.
        if (type == null)
        {
            throw new JsonSerializationException("Missing 'type' property in Authenticator JSON.");
        }
        AuthenticatorType authenticatorType;
        // A type value that does not convert to the enum, such as an unrecognized name, becomes
        // Unknown and falls through to the base class.
        try
        {
            authenticatorType = type.ToObject<AuthenticatorType>();
        }
        catch
        {
            authenticatorType = AuthenticatorType.Unknown;
        }
        return authenticatorType switch
        {
            AuthenticatorType.EntraID => jObject.ToObject<EntraIdAuthenticator>(serializer),
            AuthenticatorType.IWA => jObject.ToObject<WindowsIntegratedAuthenticator>(serializer),
            _ => jObject.ToObject<Authenticator>(serializer)
        };

    }
}
