/*
 * Models a printer whose Id, Name and IpAddress have JSON presence rules, and which has value
 * equality over every exposed property. Equals, GetHashCode and the == and != operators all work
 * from the same fifteen properties. Two Printer instances with identical fields therefore compare
 * equal and hash alike, for example in a HashSet or as dictionary keys.
 */
namespace DesktopClient.Shared.RestApi.Models;

using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using DesktopClient.Shared.RestApi.Models.DesktopClientConfiguration;

public sealed class Printer : IEquatable<Printer>
{
    /// <summary>
    /// Newtonsoft requires the id key to be present in the JSON but accepts null as its value.
    /// </summary>
    [JsonProperty(Required = Required.AllowNull)]
    public int? Id { get; set; }

    /// <summary>
    /// The name key must be present and non-null, or deserialization fails.
    /// </summary>
    [JsonProperty(Required = Required.DisallowNull)]
    public string Name { get; set; }

    [JsonProperty(Required = Required.AllowNull)]
    public string IpAddress { get; set; }

    public string Notes { get; set; }

    /// <summary>
    /// Type is computed rather than stored: it is always the lower-cased string of
    /// Models.Type.Local, the same for every instance, and it has no setter for deserialization to
    /// fill.
    /// </summary>
    public string Type => Models.Type.Local.ToString().ToLowerInvariant();

    public string Model { get; set; }

    public string Brand { get; set; }

    public int OriginalBrand { get; set; }

    public string Mac { get; set; }

    public string SerialNumber { get; set; }

    public string Location { get; set; }

    public bool? Color { get; set; }

    public bool? Large { get; set; }

    public Ipp? Ipp { get; set; }

    public FallbackConfiguration Fallback { get; set; }

    public override bool Equals(object obj)
    {
        // A null obj or one of another type becomes null through as, and the typed Equals then
        // returns false.
        return this.Equals(obj as Printer);
    }

    public bool Equals(Printer? other)
    {
        // Ipp and Fallback go through the default comparer, so their own equality is used and
        // nulls on both sides compare equal.
        return other is not null &&
               this.Id == other.Id &&
               this.Name == other.Name &&
               this.IpAddress == other.IpAddress &&
               this.Notes == other.Notes &&
               this.Type == other.Type &&
               this.Model == other.Model &&
               this.Brand == other.Brand &&
               this.OriginalBrand == other.OriginalBrand &&
               this.Mac == other.Mac &&
               this.SerialNumber == other.SerialNumber &&
               this.Location == other.Location &&
               this.Color == other.Color &&
               this.Large == other.Large &&
               EqualityComparer<Ipp?>.Default.Equals(this.Ipp, other.Ipp) &&
               EqualityComparer<FallbackConfiguration>.Default.Equals(this.Fallback, other.Fallback);
    }

    public override int GetHashCode()
    {
        // The hash combines exactly the properties Equals compares, so equal printers hash alike;
        // a property added to one method must be added to the other.
        var hashCode = new HashCode();
        hashCode.Add(this.Id);
        hashCode.Add(this.Name);
        hashCode.Add(this.IpAddress);
        hashCode.Add(this.Notes);
        hashCode.Add(this.Type);
        hashCode.Add(this.Model);
        hashCode.Add(this.Brand);
        hashCode.Add(this.OriginalBrand);
        hashCode.Add(this.Mac);
        hashCode.Add(this.SerialNumber);
        hashCode.Add(this.Location);
        hashCode.Add(this.Color);
        hashCode.Add(this.Large);
        hashCode.Add(this.Ipp);
        hashCode.Add(this.Fallback);
        return hashCode.ToHashCode();
    }

    /// <summary>
    /// EqualityComparer handles null operands before calling Equals(Printer), so two null Printers
    /// are equal and a null against a non-null one is not.
    /// </summary>
    public static bool operator ==(Printer left, Printer right) => EqualityComparer<Printer>.Default.Equals(left, right);

    public static bool operator !=(Printer left, Printer right) => !(left == right);
}
