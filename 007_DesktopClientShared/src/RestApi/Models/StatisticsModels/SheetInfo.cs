/*
 * Collects per-sheet entries and sends them grouped by paper format. Only the raw list
 * ("sheetsList") and the computed per-format map ("sheets") appear in the JSON. The integer totals
 * are kept in memory only.
 */
using DesktopClient.Service.JobProcessor.Models;
using Microsoft.Extensions.Logging;
using Newtonsoft.Json;
using System;
using System.Collections.Generic;
using System.Linq;

namespace DesktopClient.Shared.RestApi.Models.StatisticsModels
{
    public class SheetInfo
    {
        [JsonProperty("sheetsList")]
        public List<SheetList> Sheets { get; set; } = [];

        /// <summary>
        /// These totals are never written to JSON, and nothing shown here fills them from Sheets.
        /// </summary>
        [JsonIgnore]
        public int Total { get; set; }

        [JsonIgnore]
        public int Blank { get; set; }

        [JsonIgnore]
        public int Color { get; set; }

        [JsonIgnore]
        public int Mono { get; set; }

        [JsonIgnore]
        public int Single { get; set; }

        [JsonIgnore]
        public int Duplex { get; set; }

        [JsonIgnore]
        public int Simplex { get; set; }

        /// <summary>
        /// Rebuilt from Sheets on every read and has no setter, so changes to the returned
        /// dictionary are lost.
        /// </summary>
        [JsonProperty("sheets")]
        public Dictionary<Format, Sheet> SheetsMap
        {
            get
            {
                // For example, the entries A4 duplex 2, A4 simplex 3 and A3 simplex 1 give A4
                // {Count 5, DuplexCount 2, SimplexCount 3} and A3 {Count 1, DuplexCount 0,
                // SimplexCount 1}.
                return Sheets
                    .GroupBy(sheet => sheet.Format)
                    .Select(sheetGroup =>
                    {
                        // Copies the group into a list because it is read twice, once for the
                        // duplex sum and once for the simplex sum.
                        var listSheetsValues = sheetGroup.Select(sheetValues => sheetValues).ToList();
                        var duplexCount = listSheetsValues.Where(sheet => sheet.Duplex).Sum(sheet => sheet.Count);
                        var simplexCount = listSheetsValues.Where(sheet => !sheet.Duplex).Sum(sheet => sheet.Count);

                        return new Sheet()
                                {
                                    Format = sheetGroup.Key,
                                    Count = duplexCount + simplexCount,
                                    DuplexCount = duplexCount,
                                    SimplexCount = simplexCount,
                                };
                    })
                    .ToDictionary(key => key.Format, value => value);
            }
        }

        public override string ToString()
        {
            // Joins the SheetList.ToString text of each entry with commas.
            return "Sheets: " + string.Join(",", Sheets);
        }
    }
}
