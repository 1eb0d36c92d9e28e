/*
 * Holds the IPP printer list that can change while the service runs, with value equality, so two
 * option sets holding the same printers in the same order count as equal.
 */
using DesktopClient.Service.JobProcessor.Models;

namespace DesktopClient.Service.JobProcessor;

public sealed class JobProcessorDynamicOptions : IEquatable<JobProcessorDynamicOptions>
{
    public IEnumerable<IppPrinter> IppPrinters { get; set; } = Enumerable.Empty<IppPrinter>();

    public override bool Equals(object? obj)
    {
        return obj is JobProcessorDynamicOptions other && IppPrinters.SequenceEqual(other.IppPrinters);
    }

    public bool Equals(JobProcessorDynamicOptions? other)
    {
        return other is not null && IppPrinters.SequenceEqual(other.IppPrinters);
    }

    /// <summary>
    /// Each printer is added to the hash in enumeration order, so sequences that SequenceEqual
    /// treats as equal give the same hash, while the same printers in another order usually do not.
    /// </summary>
    public override int GetHashCode()
    {
        var hash = new HashCode();
        if (IppPrinters != null)
        {
            foreach (var printer in IppPrinters)
            {
                hash.Add(printer);
            }
        }
        return hash.ToHashCode();
    }

    public static bool operator ==(JobProcessorDynamicOptions? left, JobProcessorDynamicOptions? right)
    {
        // The default comparer returns true for two nulls and false when only one side is null,
        // and calls Equals only when both are set.
        return EqualityComparer<JobProcessorDynamicOptions>.Default.Equals(left, right);
    }

    public static bool operator !=(JobProcessorDynamicOptions? left, JobProcessorDynamicOptions? right)
    {
        return !(left == right);
    }
}
