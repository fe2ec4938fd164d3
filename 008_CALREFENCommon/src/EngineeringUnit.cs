using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using NLog;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;

namespace CALREFEN.Common
{
    /// <summary>
    ///     Engeneering Unit Codes as specified in UN/CEFACT II Units UNECE recommendation No.20.
    ///     Useful API to query engineering units by given code or by String Name,Description of unit.
    ///     Source: https://raw.githubusercontent.com/genessys/measurement/master/src/main/resources/Measurement/CEFACTII.csv
    ///     CEFACT to Json conversion: https://github.com/genessys/measurement/blob/master/scripts/python/extract.py
    ///     CEFACT to CSV conversion: https://github.com/genessys/measurement/blob/master/scripts/python/extractCSV.py
    /// </summary>
    public class EngineeringUnit
    {
        private static List<EngineeringUnit> _units;
        /// <summary>
        /// Filled only by LoadUnitDatabase, together with _units. It is keyed by Code, not by
        /// UneceCode.
        /// </summary>
        private static Dictionary<int, EngineeringUnit> _unitsByCode;

        public string UneceCode { get; }
        public int Code { get; }
        public string DisplayName { get; }
        public string Description { get; }

        public EngineeringUnit(string uneceCode, int code, string displayName, string description)
        {
            UneceCode = uneceCode;
            Code = code;
            DisplayName = displayName;
            Description = description;
        }

        /// <summary>
        ///     Returns all engineering units identified in UN/CEFACT II Units UNECE recommendation No.20.
        /// </summary>
        public static IEnumerable<EngineeringUnit> Units
        {
            get
            {
                LoadDatabase();
                return _units;
            }
        }

        /// <summary>
        ///     Load the internal database of Engineering Unit codes.
        /// </summary>
        private static void LoadDatabase()
        {
            // A null or empty list counts as not loaded, so an empty table is read again on every
            // call.
            if (_units == null || !_units.Any())
            {
                _units = LoadUnitDatabase();
            }
        }

        /// <summary>
        ///     Find an Engineering Unit by its given code.
        /// </summary>
        /// <param name="code">
        ///     Engineering Unit code as specified in UN/CEFACT II Units UNECE recommendation No.20
        ///     Please refer to documentation  https://genessys.github.io/measurement/
        /// </param>
        /// <returns>Engineering Unit matching the code or null.</returns>
        public static EngineeringUnit ByCode(int code)
        {
            LoadDatabase();
            // Relies on LoadDatabase having built _unitsByCode alongside _units.
            return _unitsByCode.TryGetValue(code, out var result) ? result : null;
        }

        public static EngineeringUnit ByCode(EngineeringUnitCode code)
        {
            return ByCode((int) code);
        }

        /// <summary>
        ///     Load the internal database of Engineering Unit codes.
        /// </summary>
        private static List<EngineeringUnit> LoadUnitDatabase()
        {
            var result = new List<EngineeringUnit>();

            // The match on the resource name ignores case. First throws if no resource name
            // contains "uneceunits.csv".
            using (var reader =
                new StreamReader(
                    new MemoryStream(
                        ResourceHelper.ExtractFile(Assembly.GetCallingAssembly()
                            .GetManifestResourceNames().First(x => x.ToLower().Contains("uneceunits.csv"))))))
            {
                // Skip first line, since it is a header row.
                reader.ReadLine();

                while (!reader.EndOfStream)
                {
                    var line = reader.ReadLine();
                    var parse = line?.Split(',');

                    // Rows without exactly four comma-separated fields are dropped silently,
                    // including rows whose quoted text contains a comma.
                    if (parse != null && parse.Length == 4)
                    {
                        // int.Parse throws on a non-numeric code, which aborts the whole load.
                        result.Add(new EngineeringUnit(parse[0], int.Parse(parse[1]),
                            parse[2].SubstringRelative(1, 1), // remove enclosing quotes
                            parse[3].SubstringRelative(1, 1))); // remove enclosing quotes
                    }
                }

                // ToDictionary throws on a repeated Code, so every code in the table must be
                // unique.
                _unitsByCode = result.ToDictionary(eu => eu.Code, eu => eu);
            }

            return result;
        }
    }
}
