/*
 * Holds a possibly null list of UserBasicInfo entries with a separately set Count that is not
 * derived from the list.
 */
namespace DesktopClient.Shared.RestApi.Models.Users;

using DesktopClient.Shared.Models;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

public class UsersBasicInfoCollection
{
    [AllowNull]
    public List<UserBasicInfo> Users { get; set; }

    public int Count { get; set; }
}
