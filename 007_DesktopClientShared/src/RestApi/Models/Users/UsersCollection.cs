/*
 * Holds a possibly null list of User entries alongside its own Count, which is set independently
 * of the list.
 */
namespace DesktopClient.Shared.RestApi.Models.Users;

using DesktopClient.Shared.Models;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

public class UsersCollection
{
    [AllowNull]
    public List<User> Users { get; set; }

    public int Count { get; set; }
}
