/*
 * Holds the class GUID text that LoadInfFiles looks for to pick printer driver inf files.
 */
namespace PrinterDriverCore.Windows
{
    static class WellKnownInfClassGuid
    {
        public static readonly string PrinterGuid = "{4D36E979-E325-11CE-BFC1-08002BE10318}";
    }
}
