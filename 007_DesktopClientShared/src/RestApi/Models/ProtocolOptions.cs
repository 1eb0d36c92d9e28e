/*
 * Holds one protocol's settings, which consist of a Url held as a Uri.
 */
namespace DesktopClient.Shared.RestApi.Models;

using System;

public class ProtocolOptions
{
    public Uri Url { get; set; }
}
