/*
 * Reads the text of a printer driver inf and works out its driver version and the model names
 * offered under each manufacturer entry. Parsing runs once, from the file constructor or the
 * string factory. It fills the manufacturer-to-models map and picks the manufacturer entry that
 * fits this machine. The two query methods answer only from that chosen entry, so a parser whose
 * inf has no fitting entry reports no models. A missing or malformed DriverVer makes construction
 * throw InvalidDataException.
 */
using PeanutButter.INI;
using PrinterDriverCore.Models;

namespace PrinterDriverCore.Windows
{
    public class PrinterInfModelParser
    {
        /// <summary>
        /// Null when no manufacturer entry has a version at or below the OS version together with a
        /// matching architecture.
        /// </summary>
        private ManufacturerInf _manufacturerForCurrentEnvironment;

        private readonly INIFile _ini;

        public string ClassGuid => _ini["Version"]["ClassGuid"];

        public Version DriverVersion { get; private set; }

        public readonly Dictionary<ManufacturerInf, List<string>> _manufacturer2Models = new();

        /// <summary>
        /// Used only by ParserFromString, which fills the empty INI object from in-memory text
        /// instead of a file.
        /// </summary>
        private PrinterInfModelParser()
        {
            _ini = new INIFile();
        }

        public PrinterInfModelParser(string infFile)
        {
            _ini = new INIFile(infFile);
            _ini.Parse(File.ReadAllText(infFile));
            Parse();
        }

        public static PrinterInfModelParser ParserFromString(string content)
        {
            PrinterInfModelParser parser = new PrinterInfModelParser();
            parser._ini.Parse(content);
            parser.Parse();
            return parser;
        }

        private void Parse()
        {
            var driverVersionString = _ini.GetValue("Version", "DriverVer", null);
            if (driverVersionString == null)
            {
                throw new InvalidDataException("Inf doesn't contain DriverVer element.");
            }

            int versionIndex = driverVersionString.IndexOf(',');
            if (versionIndex < 0
                || !Version.TryParse(driverVersionString.AsSpan(versionIndex + 1), out Version? driverVersion))
            {
                throw new InvalidDataException($"Driver version is in a invalid format. | DriverVersion={driverVersionString}");
            }
            DriverVersion = driverVersion;

            // Model keys written as %Token% are replaced by the Token value from the strings
            // section; other keys pass through unchanged.
            Func<string, string> resolveKey = key =>
            {
                if (key.StartsWith('%') && key.EndsWith('%'))
                {
                    key = key.Replace(key, _ini["strings"][key[1..^1]]);
                }
                return key;
            };

            HashSet<string> excludedModels = new HashSet<string>();
            if (_ini.AllSections.Contains("ControlFlags")
                && _ini["ControlFlags"].TryGetValue("AlwaysExcludeFromSelect", out string? ignoredModels))
            {
                // Entries are matched exactly as they come out of the comma split, with no
                // trimming.
                excludedModels = ignoredModels.Split(",").ToHashSet();
            }

            // Only the first entry of the Manufacturer section is read; First throws if the
            // section is empty.
            var (_, manufacturerValue) = _ini["Manufacturer"].First();
            var manufactures = ManufacturerInf.ParseManufactures(manufacturerValue);
            foreach (var manufacturer in manufactures)
            {
                List<string> modelNames = new List<string>();
                foreach (var (printerId, printerName) in _ini[manufacturer.ModelSectionName])
                {
                    // Surrounding quotes are stripped after token resolution, so quoted and
                    // unquoted names compare equal.
                    var printerKey = resolveKey(printerId).Trim('\"');

                    if (!excludedModels.Contains(printerKey))
                    {
                        modelNames.Add(printerKey);
                    }
                }

                _manufacturer2Models.Add(manufacturer, modelNames);
            }

            // Among fitting entries the highest version wins: with entries at 6.0 and 10.0 on OS
            // 10.0, the 10.0 entry is chosen.
            _manufacturerForCurrentEnvironment = _manufacturer2Models.Keys
                .Where(x => x.Version <= Environment.OSVersion.Version
                            && x.IsValidForCurrentArchitecture())
                .OrderByDescending(x => x.Version)
                .FirstOrDefault();
        }

        public bool ContainsModelForCurrentEnvironment(string model)
        {
            return _manufacturerForCurrentEnvironment != null
                   && _manufacturer2Models[_manufacturerForCurrentEnvironment].Contains(model);
        }
        
        public IEnumerable<string> GetModelsForCurrentEnvironment()
        {
            if (_manufacturerForCurrentEnvironment != null)
            {
                return _manufacturer2Models[_manufacturerForCurrentEnvironment];
            }

            return Enumerable.Empty<string>();
        }
    }
}
