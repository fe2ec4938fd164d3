/*
 * Loads license features from a text file once, in the constructor, and answers lookups against
 * that in-memory list. Each line that is not blank and does not start with ';' must hold exactly
 * one '|' between a name and a version, and both parts are trimmed. Any other line aborts loading
 * with a DataException. A missing file is only logged and leaves no features, so every lookup then
 * returns false.
 */
using System;
using System.Collections.Generic;
using System.Data;
using System.IO;
using System.Linq;

namespace CALREFEN.Licensing.PlainFile
{
    public class PlainFileLicensingService : ILicensingService
    {
        private readonly ILicensingServiceLogger _logger;
        private readonly List<LicenseFeature> _features = new List<LicenseFeature>();

        public PlainFileLicensingService(string filePath, ILicensingServiceLogger logger = null)
        {
            _logger = logger;

            _logger?.LogDebug("Creating PlainFileLicensingService.");

            if (!File.Exists(filePath))
            {
                _logger?.LogWarning("Plain license file \"" + filePath +
                                    "\" does not exist. No features available.");
                return;
            }

            _logger?.LogDebug("Reading contents of plain license file \"" + filePath + "\".");

            using (var sr = new StreamReader(filePath))
            {
                // Counts every line read, blank and comment lines included, so the error message
                // cites the line's position in the file.
                int lineNo = 0;
                while (!sr.EndOfStream)
                {
                    lineNo++;

                    string line = sr.ReadLine().Trim();
                    if (line.Length == 0 || line.StartsWith(";", StringComparison.Ordinal))
                        continue;

                    string[] segments = line.Split('|');
                    if (segments.Length != 2)
                    {
                        throw new DataException($"Invalid entry in line {lineNo} of license file: '{line}'");
                    }

                    string name = segments[0].Trim();
                    string version = segments[1].Trim();

                    var feature = new LicenseFeature(name, version);
                    _features.Add(feature);

                    _logger?.LogDebug($"Added license feature \"{feature}\".");
                }
            }
        }

        public bool IsLicensed(LicenseFeature feature)
        {
            // == compares name and version, so a line "ABC | 1.0" matches new
            // LicenseFeature("ABC", "1.0").
            if (_features.Any(x => x == feature))
                return true;

            _logger?.LogDebug($"License feature \"{feature}\" not available.");
            return false;
        }
    }
}
