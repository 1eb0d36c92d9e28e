/*
 * Computes one price for a job from the price list and writes it to job.PriceRange, with the
 * minimum and maximum equal. Counter price index 0 is used for black and white pages and index 1
 * for color pages. The paper price is looked up with the Paper enum's numeric value as the index.
 */
using System.Linq;
using Microsoft.Extensions.Logging;
using DesktopClient.Service.JobProcessor.Models;
using DesktopClient.Shared.RestApi.Models;
using DesktopClient.Shared.RestApi.Models.Jobs;

namespace DesktopClient.Agent.Library.Jobs
{
    public static class PriceCalculator
    {
        public static void UpdateJobPrice(ILogger logger, Job job, PriceList priceList)
        {
            double[] counterPrice = priceList.CounterPrice.ToArray();
            var paper = job.Paper;

            int counterPriceMultiplier = GetCounterClicks(paper);

            // Zero copies is treated as one, and missing page counts as zero. Example: 10 pages
            // with 4 in color, 2 copies on A3 give 6*2*[0]*2 for black and white plus 4*2*[1]*2
            // for color.
            int copies = job.Copies == 0 ? 1 : job.Copies;
            int colorPageCount = job.ColorCount ?? 0;
            int pagesCount = job.PageCount ?? 0;
            int bwPageCount = (pagesCount - colorPageCount);

            double bwCounterPrice = bwPageCount * counterPriceMultiplier * counterPrice[0] * copies;
            double colorCounterPrice = colorPageCount * counterPriceMultiplier * counterPrice[1] * copies;

            if (job.Duplex != null && job.Duplex == true)
            {
                // Duplex halves the sheet count, rounding up, so 5 pages become 3
                // sheets. Copies are not applied to the paper price.
                pagesCount = (pagesCount + 1) / 2;
            }

            // This uses the sheet count after duplex halving and ignores copies. The numeric value
            // of paper must fall inside CounterPrice, or indexing throws.
            double paperPrice = counterPrice[(int)paper] * pagesCount;

            double jobPrice = colorCounterPrice + bwCounterPrice + paperPrice;
            job.PriceRange = new PriceRange() { Min = jobPrice, Max = jobPrice };
            logger.LogInformation("Updated job price to {Price}.", jobPrice);
        }

        private static int GetCounterClicks(Paper paper)
        {
            // A3 and Ledger count two counter clicks per page; every other size counts one.
            return paper switch
            {
                Paper.A3 or Paper.Ledger => 2,
                _ => 1
            };
        }
    }
}
