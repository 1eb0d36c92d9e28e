/*
 * Arguments for the job receiver, filled positionally from a CreateJob in the manager's callback.
 */
using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.Service.JobProcessor;

public record ReceiveJobParams(
    string JobFile,
    string Name,
    string HostName,
    string Queue,
    string Username,
    long Size,
    ReleaseOptions ReleaseOptions);
