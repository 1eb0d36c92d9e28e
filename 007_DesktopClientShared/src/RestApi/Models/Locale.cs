/*
 * Holds a language, a currency and its precision as a record with mutable properties.
 */
namespace DesktopClient.Shared.RestApi.Models;

public sealed record Locale(string Lang, string Currency, int CurrencyPrecision)
{
    /// <summary>
    /// Redeclaring with set replaces the init-only properties a positional record would generate.
    /// </summary>
    public string Lang { get; set; } = Lang;

    public string Currency { get; set; } = Currency;

    public int CurrencyPrecision { get; set; } = CurrencyPrecision;
}
