/*
 * Builds macOS driver information from a PPD file. The file is parsed into a PpdModel, and the
 * nickname, version and file path become the driver's model, version and setup file, tagged with
 * the current platform.
 */
using System;
using System.IO;
using PrinterDriverCore.Models;

namespace PrinterDriverCore.MacOs
{
    internal class PrinterDriverInfoMac : PrinterDriverInfo
    {
        public PpdModel PpdModel { get; set; }

        public static PrinterDriverInfoMac FromPpdFile(string filePath)
        {
            // An unparsable file throws instead of producing a partially filled driver entry.
            if (!PpdModel.TryParse(filePath, out var ppdModel))
            {
                throw new InvalidDataException("Cannot parse PPD file | FilePath=" + filePath);
            }

            return FromPpdModel(ppdModel);
        }

        private static PrinterDriverInfoMac FromPpdModel(PpdModel ppdModel)
        {
            return new PrinterDriverInfoMac
            {
                Model     = ppdModel.NickName,
                PpdModel  = ppdModel,
                Version   = ppdModel.Version,
                Platform  = WellKnownPlatforms.CurrentPlatform,
                SetupFile = ppdModel.PpdFile
            };
        }
    }
}
