using Sellerex.Algorithm;

namespace DesktopClient.Shared.RestApi.Models.DriverStore;

/// <summary>
/// A captured printer configuration with the driver package it belongs to.
/// </summary>
public record Capture(
    string ProfileName,
    string DriverName,
    string Notes,
    HashValue Hash,
    string Queue,
    Package Package);
