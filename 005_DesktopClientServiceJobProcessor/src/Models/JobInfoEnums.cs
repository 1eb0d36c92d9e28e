/*
 * Enumerations for job finishing and media attributes: stapling, hole punching, duplex mode, paper
 * size and colour mode.
 */
using Newtonsoft.Json.Linq;

namespace DesktopClient.Service.JobProcessor.Models
{
    public enum Staple
    {
        No = 0,
        TopLeft = 1,
        TopRight = 2,
        TwoStaples = 3,
        /// <summary>
        /// Unknown and Yes sit at 100 and 101, apart from the 0 to 3 range used for the specific
        /// positions.
        /// </summary>
        Unknown = 100,
        Yes = 101
    }

    public enum Punch
    {
        No = 0,
        TwoHoles = 1,
        ThreeHoles = 2,
        FourHoles = 3,
        /// <summary>
        /// Same layout as Staple: specific hole counts are 0 to 3, while Unknown and Yes are 100
        /// and 101.
        /// </summary>
        Unknown = 100,
        Yes = 101
    }

    public enum Duplex
    {
        Simplex = 0,
        LongEdge = 1,
        ShortEdge = 2,
    }

    public enum Paper
    {
        None = 0,
        /// <summary>
        /// Paper values are explicit and not contiguous, so casting a number such as 8 gives a
        /// value with no name.
        /// </summary>
        A4 = 5,
        A3 = 6,
        OtherSize = 7,
        OtherSize2 = 12,
        A5 = 14,
        B4 = 15,
        B5 = 16,
        Folio = 17,
        Ledger = 18,
        Legal = 19,
        Letter = 20,
        Statement = 21,
    }

    public enum Color
    {
        Color = 0,
        Monochrome = 1,
    }
}
