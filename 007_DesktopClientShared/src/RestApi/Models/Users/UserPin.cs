/*
 * Immutable record wrapping a single PIN string, so two instances with the same PIN compare equal.
 */
using System.Diagnostics.CodeAnalysis;

namespace DesktopClient.Shared.RestApi.Models.Users;

public record UserPin(string Pin);
