/*
 * Holds a list of projects, which may be null, alongside a Count value that is set separately.
 */
namespace DesktopClient.Shared.RestApi.Models;

using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;

public class ProjectCollection
{
    [AllowNull]
    public List<Project> Projects { get; set; }

    public int Count { get; set; }
}
