/*
 * Reads a plain text license file of name|version lines into a list of features, then answers
 * checks by matching against that list.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

namespace CALREFEN.Licensing.PlainFile
{
    /// <summary>
    ///    License service that reads its license data from a plain text file
    /// </summary>
    internal class PlainFileLicensingService : ILicensingService
    {
        private readonly ICollection<LicenseFeature> _features;

        internal PlainFileLicensingService(string filePath)
        {
            _features = new List<LicenseFeature>();
            // A missing file leaves the list empty, so IsLicensed returns false for every feature.
            if (!File.Exists(filePath))
                return;

            using (StreamReader stream = new StreamReader(filePath))
            {
                int lineNumber = 0;
                while (!stream.EndOfStream)
                {
                    lineNumber++;
                    string line = (stream.ReadLine()).Trim();
                    // Blank lines and lines beginning with ';' are skipped as comments.
                    if (line.Length == 0 || line.StartsWith(";"))
                        continue;

                    string[] fields = line.Split(new[] { '|' });
                    // A line needs exactly one '|': "A|1" gives two fields, while "A|1|2" gives
                    // three and throws with the counted line number, so any later lines are not
                    // read.
                    if (fields.Length != 2)
                        throw new Exception($"Invalid entry in line {lineNumber} of license file: '{line}'");

                    string name = fields[0].Trim();
                    string version = fields[1].Trim();

                    LicenseFeature feature = new LicenseFeature(name, version);
                    _features.Add(feature);
                }
            }
        }

        public bool IsLicensed(LicenseFeature feature)
        {
            if (feature == null) throw new ArgumentNullException(nameof(feature));
            // The == operator compares name and version, not references.
            return _features.Any(x => x == feature);
        }
    }
}
