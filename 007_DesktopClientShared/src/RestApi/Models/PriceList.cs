/*
 * Holds a versioned price per counter and prices a counter array as the sum of each count times
 * its price.
 */
namespace DesktopClient.Shared.RestApi.Models;

using Newtonsoft.Json;

public class PriceList
{
    [JsonProperty("counterPrice")]
    public double[] CounterPrice { get; set; }
    [JsonProperty("version")]
    public int Version { get; set; }

    /// <summary>
    /// The loop follows counters, so CounterPrice needs at least as many entries; prices [0.1, 0.5]
    /// with counters [10, 2] give 2.0.
    /// </summary>
    public double CalculatePrice(int[] counters)
    {
        double price = 0.0;
        for (int i = 0; i < counters.Length; i++)
        {
            price += CounterPrice[i] * counters[i];
        }
        return price;
    }
}
