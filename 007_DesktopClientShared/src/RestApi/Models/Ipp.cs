/*
 * Immutable record pairing an authentication-required flag with two URL strings, compared by
 * value.
 */
namespace DesktopClient.Shared.RestApi.Models;

public record Ipp(bool AuthRequired, string IppUrl, string IppsUrl);
