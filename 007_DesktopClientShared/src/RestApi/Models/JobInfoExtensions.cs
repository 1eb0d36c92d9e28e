/*
 * Turns a processed print job's counts into two forms: statistics counters, and a flat integer
 * array indexed by the Counter enum that is used for payment pricing. ToStatisticsCounters records
 * A4-equivalent impressions and a per-sheet breakdown. It fills a template SheetList with media
 * type, format and duplex, then hands it to AddSheets, AddRemainderSheet and AddSheetIfNonZero,
 * which append entries to the result's sheet list only for non-zero counts. ToPaymentCounters
 * stores color and mono impressions, then writes the physical sheet count into the slot for the
 * job's paper size. Both multiply per-copy counts by Copies, which defaults to 1.
 */
using DesktopClient.Service.JobProcessor.Models;
using DesktopClient.Shared.RestApi.Models.Payments;
using Sellerex.Extensions;
using Format = DesktopClient.Shared.RestApi.Models.StatisticsModels.Format;
using ImpressionClassification = DesktopClient.Shared.RestApi.Models.StatisticsModels.ImpressionClassification;

namespace DesktopClient.Shared.RestApi.Models;

/// <summary>
/// Static helpers, extending job-processor <see cref="JobInfo"/> to convert to client-common representations.
/// </summary>
public static class JobInfoExtensions
{
    /// <summary>
    /// Returns an empty Counters object when the job is null or its counts are unavailable;
    /// otherwise fills impression totals and sheet entries. Example: an A3 job with 3 color pages
    /// and 2 copies gives colorImpressions 6 and A4Color 12.
    /// </summary>
    public static StatisticsModels.Counters ToStatisticsCounters(this JobInfo? jobInfo)
    {
        var result = new StatisticsModels.Counters();
        var sheetListTemplate = new StatisticsModels.SheetList();

        if (jobInfo is null)
        {
            return result;
        }

        // The numeric Paper value is cast directly to the statistics Format enum; a missing value
        // becomes 0.
        Format format = (Format)jobInfo.Paper.GetValueOrDefault();
        int color = jobInfo.ColorCount.GetValueOrDefault();
        int mono = jobInfo.MonoCount.GetValueOrDefault();
        // Only a Duplex value of exactly 1 counts as double-sided here, whereas ToPaymentCounters
        // treats any value of 1 or more as duplex.
        bool doubleSided = jobInfo.Duplex.GetValueOrDefault() == 1;
        bool isA3 = format == Format.A3;

        sheetListTemplate.MediaType = "Plain";
        sheetListTemplate.Format = format;
        sheetListTemplate.Duplex = doubleSided;

        if (!jobInfo.CountsAvailable)
        {
            return result;
        }

        // A missing copy count is treated as one copy.
        int copies = jobInfo.Copies.GetValueOrDefault(1);

        int colorImpressions = color * copies;
        int monoImpressions = mono * copies;
        int totalImpressions = colorImpressions + monoImpressions;

        // An A3 impression covers twice the area of A4, so A3 counts are doubled; 5 mono A3
        // impressions give A4Mono 10.
        result.Prints.ImpressionInfo.A4Color = isA3 ? colorImpressions * 2 : colorImpressions;
        result.Prints.ImpressionInfo.A4Mono = isA3 ? monoImpressions * 2 : monoImpressions;
        result.Prints.ImpressionInfo.A4Total = isA3 ? totalImpressions * 2 : totalImpressions;

        if (doubleSided)
        {
            // Professional printers can easily print an amount of sheets with mixed mono and color on both sides.
            // Therefore, we separate this into three categories: color only, mono only, and mixed sheets. 
            AddSheets(sheetListTemplate, result.Prints.SheetInfo.Sheets, monoImpressions, colorImpressions);
            // Example: duplex with 5 mono and 3 color impressions gives 2 mono sheets and 1 color
            // sheet, and the remainders of 1 and 1 form one extra sheet with mono on the back and
            // color on the front.
            int trailingMono = monoImpressions % 2;
            int trailingColor = colorImpressions % 2;
            AddRemainderSheet(sheetListTemplate, result.Prints.SheetInfo.Sheets, trailingMono, trailingColor);
        }
        else
        {
            // Single-sided printing does not need to distinguish between mixed color and monochrome sheets.
            AddSheetIfNonZero(sheetListTemplate, result.Prints.SheetInfo.Sheets, monoImpressions, ImpressionClassification.Mono);
            AddSheetIfNonZero(sheetListTemplate, result.Prints.SheetInfo.Sheets, colorImpressions, ImpressionClassification.Color);
        }

        return result;
    }

    /// <summary>
    /// Two impressions fit on one duplex sheet, so integer division drops an odd impression; the
    /// caller adds it back through AddRemainderSheet.
    /// </summary>
    private static void AddSheets(StatisticsModels.SheetList sheetListTemplate, List<StatisticsModels.SheetList> sheets, int mono, int color)
    {
        AddSheetIfNonZero(sheetListTemplate, sheets, mono / 2, ImpressionClassification.Mono);
        AddSheetIfNonZero(sheetListTemplate, sheets, color / 2, ImpressionClassification.Color);
    }

    /// <summary>
    /// Each remainder is 0 or 1, so this adds at most one sheet with Count 1, mono on the back and
    /// color on the front.
    /// </summary>
    private static void AddRemainderSheet(StatisticsModels.SheetList sheetListTemplate, List<StatisticsModels.SheetList> sheets, int monoRemainder, int colorRemainder)
    {
        if (monoRemainder > 0 || colorRemainder > 0)
        {
            StatisticsModels.SheetList remainderSheet = sheetListTemplate.CloneJson();
            remainderSheet.Count = 1;
            remainderSheet.Back = monoRemainder > 0 ? ImpressionClassification.Mono : ImpressionClassification.None;
            remainderSheet.Front = colorRemainder > 0 ? ImpressionClassification.Color : ImpressionClassification.None;
            sheets.Add(remainderSheet);
        }
    }

    /// <summary>
    /// Counts of zero or below add nothing; otherwise the classification is put on Front and Back
    /// is set to None.
    /// </summary>
    private static void AddSheetIfNonZero(StatisticsModels.SheetList sheetListTemplate, List<StatisticsModels.SheetList> sheets, int count, ImpressionClassification classification)
    {
        if (count > 0)
        {
            StatisticsModels.SheetList sheet = sheetListTemplate.CloneJson();
            sheet.Count = count;
            sheet.Back = ImpressionClassification.None;
            sheet.Front = classification;
            sheets.Add(sheet);
        }
    }

    /// <summary>
    /// Converts a <see cref="JobInfo"/> object to an array of counters used for payment calculations.
    /// The <see cref="Counter.Other"/> counter will include all sheets that did not fit into the other, known, counter types.
    /// </summary>
    /// <param name="jobInfo">The <see cref="JobInfo"/> object.</param>
    public static int[] ToPaymentCounters(this JobInfo jobInfo)
    {
        // There is one slot per Counter name, so every Counter value used as an index must lie
        // between 0 and the member count minus one.
        int[] result = new int[Enum.GetNames(typeof(Counter)).Length];
        int copies = jobInfo.Copies ?? 1;
        // Impressions go into the A4Color and A4 slots whatever the paper size.
        result[(int)Counter.A4Color] = (jobInfo.ColorCount ?? 0) * copies;
        result[(int)Counter.A4] = (jobInfo.MonoCount ?? 0) * copies;

        // Unknown or missing paper sizes are counted under Other.
        Counter mappedFormat = Counter.Other;
        // A missing or undefined Paper value, or a defined one with no case below, leaves the
        // sheets counted under Other.
        if (jobInfo.Paper.HasValue && Enum.IsDefined(typeof(Paper), jobInfo.Paper))
        {
            switch (jobInfo.Paper)
            {
                case Paper.A4: mappedFormat = Counter.A4; break;
                case Paper.A3: mappedFormat = Counter.A3; break;
                case Paper.A5: mappedFormat = Counter.A5; break;
                case Paper.B4: mappedFormat = Counter.B4; break;
                case Paper.B5: mappedFormat = Counter.B5; break;
                case Paper.Folio: mappedFormat = Counter.Folio; break;
                case Paper.Ledger: mappedFormat = Counter.Ledger; break;
                case Paper.Legal: mappedFormat = Counter.Legal; break;
                case Paper.Letter: mappedFormat = Counter.Letter; break;
                case Paper.Statement: mappedFormat = Counter.Statement; break;
            }
        }

        int total = result[(int)Counter.A4Color] + result[(int)Counter.A4];
        // Duplex rounds up, so 7 impressions give 4 sheets; simplex keeps 7.
        int sheets = jobInfo.Duplex >= 1 ? total / 2 + total % 2 : total;
        // For A4 paper this overwrites the mono impressions already in the A4 slot; mono 4, color
        // 2, one copy, simplex leaves A4Color 2 and A4 6.
        result[(int)mappedFormat] = sheets;

        return result;
    }
}
