/*
 * Pairs a compatibility flag with a minimum required server version.
 */
using System;

namespace DesktopClient.Shared.Models;

public record CompatiblityCheckResult(bool Compatible, Version MinimumServerVersion);
