/*
 * Request record whose only option, DeleteOld, is false unless set.
 */
namespace DesktopClient.Shared.RestApi.Models.Users;

public record UserPinRequest(bool DeleteOld = false);
