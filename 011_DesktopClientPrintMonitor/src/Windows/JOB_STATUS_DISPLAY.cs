/*
 * Bit flags for a print job's status. Each member is a distinct bit, so several statuses can be
 * set at once and tested by masking.
 */
namespace DesktopClient.PrintMonitor.Windows;

[Flags]
public enum JOB_STATUS_DISPLAY : uint
{
    PAUSED = 1,
    ERROR = 2,
    DELETING = 4,
    SPOOLING = 8,
    PRINTING = 0x10,
    OFFLINE = 0x20,
    PAPEROUT = 0x40,
    PRINTED = 0x80,
    DELETED = 0x100,
    BLOCKED_DEVQ = 0x200,
    USER_INTERVENTION = 0x400,
    RESTART = 0x800,
    COMPLETE = 0x1000,
    RETAINED = 0x2000,
    RENDERING_LOCALLY = 0x4000
}
