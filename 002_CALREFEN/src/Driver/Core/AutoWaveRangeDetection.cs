/*
 * Maps a requested wavelength span to one row of a fixed table of ranges, then reads a module's or
 * a lamp's limits from that row. FindWaveRange scans entry 0 of every row of LampRanges and
 * returns the index of the row whose detection limits fit inside the request most tightly, or -1.
 * That index is passed as rangeIndex to GetModulesRange or GetLampRange, which return Min and
 * either Max or MaxUncooled, and for the module also StepWidth. All members are static and the
 * shown methods only read the table, so there is no instance state. The one requirement on call
 * order is to check for -1 before looking up a row.
 */
using System;
using CALREFEN.Common.Reflection;

namespace CALREFEN.Driver.Core
{
    /// <summary>
    ///     This class uses the lamp ranges, calculates min and max values for the current device. Also it provides all lamp ranges
    ///     and the info which lamp types are available
    /// </summary>
    public class AutoWaveRangeDetection
    {
        /// <summary>
        ///     Lamp types available
        /// </summary>
        [ReflectionKnownType(ReflectionScope.Domain)]
        public enum LampType
        {
            /// <summary>
            /// Unspecified has value 0, and its description passes the identifier text LampUnknown
            /// through nameof instead of a literal label like the other members.
            /// </summary>
            [Babel.LocalizedDescriptionAttribute(nameof(PropertyHandling.LampUnknown))]
            Unspecified,

            [Babel.LocalizedDescriptionAttribute("CLH 600")]
            CLH600,

            [Babel.LocalizedDescriptionAttribute("CLH 600 F")]
            CLH600F,

            [Babel.LocalizedDescriptionAttribute("CLD 600")]
            CLD600,

            [Babel.LocalizedDescriptionAttribute("CLH 606/A")]
            CLH606A,

            [Babel.LocalizedDescriptionAttribute("CLH 606 F")]
            CLH606F,

            [Babel.LocalizedDescriptionAttribute("OFR-d8/OMK")]
            OFRd8OMK,

            [Babel.LocalizedDescriptionAttribute("OFR 104|155")]
            OFR104,

            [Babel.LocalizedDescriptionAttribute("OFR 104|155 LED")]
            OFR104LED,

            [Babel.LocalizedDescriptionAttribute("BLX")]
            BLX,

            [Babel.LocalizedDescriptionAttribute("BLX F")]
            BLXF,

            [Babel.LocalizedDescriptionAttribute("CLH & CLD")]
            CLH_CLD,

            [Babel.LocalizedDescriptionAttribute("BLX CZ6")]
            BLXCZ6,

            [Babel.LocalizedDescriptionAttribute("CLD 600 w/o filter")]
            CLD600WOF,

            [Babel.LocalizedDescriptionAttribute("OFR-A8A10")]
            OFRA10LED,

            /// <summary>
            /// OFRA10cLED is the last distinct value, 15, so Unspecified through this member give
            /// the 16 values counted by LampTypeNumber.
            /// </summary>
            [Babel.LocalizedDescriptionAttribute("OFR A10c")]
            OFRA10cLED,

            // Names other drivers use for the lamps above (aliases keep LampTypeNumber).
            [Babel.LocalizedDescriptionAttribute("CLD 600")]
            Arc = CLD600,
            /// <summary>
            /// Both aliases reuse an existing value, so converting CLD600 or BLX to a string may
            /// yield either name, and Arc or FlashLamp compare equal to the original members.
            /// </summary>
            [Babel.LocalizedDescriptionAttribute("BLX")]
            FlashLamp = BLX,
        };

        /// <summary>
        /// Matches the 16 distinct LampType values, and every row of LampRanges holds exactly 16
        /// entries, so a lampIndex from 0 to 15 stays inside a row.
        /// </summary>
        public const int LampTypeNumber = 16;

        /// <summary>
        /// Picks the row whose detection span lies inside minWave..maxWave with the smallest sum of
        /// squared margins. Example: 190 to 1100 admits rows 0, 1, 2, 3, 6, 7, 10 and 11. Row 3
        /// (190 to 1015) has margins 0 and 85, a sum of 7225, which is the lowest. Its square root,
        /// 85, is within 150, so the method returns 3.
        /// </summary>
        public static int FindWaveRange(double minWave, double maxWave)
        {
            // -1 is returned when no row fits and also when the 150 cutoff below rejects the best
            // fit.
            var foundRange = -1;
            // Starts at the largest double so the first row that fits always replaces it.
            var minSummary = double.MaxValue;

            // On a jagged array GetLength(0) is the number of rows, 17 here; the module entry at
            // index 0 is the only entry examined.
            for (var i = 0; i < LampRanges.GetLength(0); ++i)
            {
                var lampRange = LampRanges[i][0];
                // A row qualifies only when its detection span lies entirely inside the request. A
                // request narrower than every row, such as 200 to 600, matches none and yields -1;
                // NaN inputs fail both comparisons and also yield -1.
                if (minWave <= lampRange.DetectMin && maxWave >= lampRange.DetectMax)
                {
                    // Both margins are zero or positive because of the containment test above.
                    var minDiff = lampRange.DetectMin - minWave;
                    var maxDiff = maxWave - lampRange.DetectMax;
                    // The squared sum works as the distance while searching; the square root is
                    // taken once, after the loop, for the winner only.
                    var s = minDiff * minDiff + maxDiff * maxDiff;
                    // Strict less-than keeps the lower row index when two rows tie exactly.
                    if (s < minSummary)
                    {
                        minSummary = s;
                        foundRange = i;
                    }
                }
            }

            if (foundRange >= 0)
            {
                // Turns the best squared sum back into the Euclidean length of the two margins.
                minSummary = System.Math.Sqrt(minSummary);
                // Rejects a fit that is too loose. Example: 190 to 1200 picks row 3 with margins 0
                // and 185, which beats row 7 (margins 120 and 150, sum 36900). The distance is
                // 185, above 150, so the result becomes -1.
                if (minSummary > 150.0)
                {
                    foundRange = -1;
                }
            }

            return foundRange;
        }

        /// <summary>
        /// Reads entry 0 of the row. With cooledNir it reports Max, otherwise MaxUncooled: row 4
        /// gives 190 to 1690 cooled and 190 to 1650 uncooled, with step 0.5. rangeIndex is not
        /// checked, so -1 or a value of 17 or more throws IndexOutOfRangeException.
        /// </summary>
        public static void GetModulesRange(int rangeIndex, out double minWave, out double maxWave, out double stepWidth,
            bool cooledNir)
        {
            // Entry 0 is the module entry, the only one built with a non-zero step width.
            var lampRange = LampRanges[rangeIndex][0];
            minWave = lampRange.Min;
            maxWave = cooledNir ? lampRange.Max : lampRange.MaxUncooled;
            stepWidth = lampRange.StepWidth;
        }

        /// <summary>
        /// Does the same lookup for one entry of the row, without a step width; lampIndex 0 gives
        /// the module's limits. Example: row 9, entry 14 gives 340 to 2150 with cooledNir and 340
        /// to 1650 without. Entries built with the parameterless constructor return 0 for both
        /// limits. Neither index is checked, so values outside 0..16 and 0..15 throw
        /// IndexOutOfRangeException.
        /// </summary>
        public static void GetLampRange(int rangeIndex, int lampIndex, out double minWave, out double maxWave,
            bool cooledNir)
        {
            var lampRange = LampRanges[rangeIndex][lampIndex];
            minWave = lampRange.Min;
            // The cooled and uncooled maxima differ only where MaxUncooled was passed explicitly.
            maxWave = cooledNir ? lampRange.Max : lampRange.MaxUncooled;
        }

        /// <summary>
        /// Holds one range and does not change after construction: the setters are private, only
        /// the six-argument constructor assigns them, and the other constructors chain to it.
        /// </summary>
        private class WaveRange
        {
            /// <summary>
            /// All six values become 0, which marks table entries that have no range.
            /// </summary>
            public WaveRange() : this(0.0, 0.0, 0.0)
            {
            }

            /// <summary>
            /// Serves the two- and three-argument forms: MaxUncooled copies max, the detection span
            /// equals min..max, and stepWidth defaults to 0.
            /// </summary>
            public WaveRange(double min, double max, double stepWidth = 0.0) : this(min, max, stepWidth, max, min, max)
            {
            }

            /// <summary>
            /// Adds a separate uncooled maximum while the detection span still equals min..max, as
            /// in the rows whose maximum is 1690 and uncooled maximum 1650.
            /// </summary>
            public WaveRange(double min, double max, double stepWidth, double maxUncooled) : this(min, max, stepWidth,
                maxUncooled, min, max)
            {
            }

            /// <summary>
            /// Is the only form that sets a detection span different from min..max. Row 7 uses it
            /// to detect from 310 while reporting a minimum of 340.
            /// </summary>
            public WaveRange(double min, double max, double stepWidth, double maxUncooled, double detectMin,
                double detectMax)
            {
                Min = min;
                Max = max;
                StepWidth = stepWidth;
                MaxUncooled = maxUncooled;
                DetectMin = detectMin;
                DetectMax = detectMax;
            }

            public double Min { get; private set; }
            public double Max { get; private set; }
            /// <summary>
            /// Is non-zero only in entry 0 of each row, and only GetModulesRange returns it.
            /// </summary>
            public double StepWidth { get; private set; }

            /// <summary>
            /// Is what both lookups report instead of Max when cooledNir is false.
            /// </summary>
            public double MaxUncooled { get; private set; }

            /// <summary>
            /// Is read only by FindWaveRange; the lookup methods report Min and Max instead.
            /// </summary>
            public double DetectMin { get; private set; }
            public double DetectMax { get; private set; }
        }

        /// <summary>
        /// Has 17 rows, indexed by FindWaveRange's result, and each row has exactly LampTypeNumber
        /// entries. Entry 0 holds the module span with its step width and is the only entry used
        /// for detection; the other entries are reached through GetLampRange. Rows 7, 8, 9 and 14
        /// detect from below their Min (310 or 910). Rows 4, 8, 12 and 15 have a maximum of 1690,
        /// and every entry in them reports 1650 when uncooled.
        /// </summary>
        private static readonly WaveRange[][] LampRanges =
        {
            new[]
            {
                new WaveRange(195.0, 390.0, 0.5, 390.0),
                new WaveRange(360.0, 390.0),
                new WaveRange(340.0, 390.0),
                new WaveRange(210.0, 390.0),
                new WaveRange(360.0, 390.0),
                new WaveRange(340.0, 390.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(220.0, 390.0),
                new WaveRange(280.0, 390.0),
                new WaveRange(210.0, 390.0),
                new WaveRange(240.0, 390.0),
                new WaveRange(195.0, 390.0),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(190.0, 610.0, 0.5, 610.0),
                new WaveRange(360.0, 610.0),
                new WaveRange(340.0, 610.0),
                new WaveRange(210.0, 600.0),
                new WaveRange(360.0, 610.0),
                new WaveRange(340.0, 610.0),
                new WaveRange(360.0, 610.0),
                new WaveRange(360.0, 610.0),
                new WaveRange(360.0, 610.0),
                new WaveRange(220.0, 610.0),
                new WaveRange(280.0, 610.0),
                new WaveRange(210.0, 610.0),
                new WaveRange(240.0, 610.0),
                new WaveRange(190.0, 610.0),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(190.0, 720.0, 2.0, 720.0),
                new WaveRange(380.0, 720.0),
                new WaveRange(340.0, 720.0),
                new WaveRange(210.0, 600.0),
                new WaveRange(380.0, 720.0),
                new WaveRange(340.0, 720.0),
                new WaveRange(380.0, 720.0),
                new WaveRange(380.0, 720.0),
                new WaveRange(360.0, 720.0),
                new WaveRange(220.0, 720.0),
                new WaveRange(280.0, 720.0),
                new WaveRange(210.0, 720.0),
                new WaveRange(240.0, 720.0),
                new WaveRange(190.0, 620.0),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(190.0, 1015.0, 0.5, 1015.0),
                new WaveRange(360.0, 1015.0),
                new WaveRange(320.0, 1015.0),
                new WaveRange(210.0, 600.0),
                new WaveRange(360.0, 1015.0),
                new WaveRange(320.0, 1015.0),
                new WaveRange(360.0, 1015.0),
                new WaveRange(360.0, 1015.0),
                new WaveRange(360.0, 1015.0),
                new WaveRange(220.0, 800.0),
                new WaveRange(280.0, 800.0),
                new WaveRange(210.0, 1015.0),
                new WaveRange(240.0, 800.0),
                new WaveRange(190.0, 640.0),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(190.0, 1690.0, 0.5, 1650.0),
                new WaveRange(360.0, 1690.0, 0.5, 1650.0),
                new WaveRange(320.0, 1690.0, 0.5, 1650.0),
                new WaveRange(210.0, 1690.0, 0.5, 1650.0),
                new WaveRange(360.0, 1690.0, 0.5, 1650.0),
                new WaveRange(320.0, 1690.0, 0.5, 1650.0),
                new WaveRange(360.0, 1690.0, 0.5, 1650.0),
                new WaveRange(360.0, 1690.0, 0.5, 1650.0),
                new WaveRange(360.0, 1690.0, 0.5, 1650.0),
                new WaveRange(360.0, 1690.0, 0.5, 1650.0),
                new WaveRange(360.0, 1690.0, 0.5, 1650.0),
                new WaveRange(210.0, 1690.0, 0.5, 1650.0),
                new WaveRange(360.0, 1690.0, 0.5, 1650.0),
                new WaveRange(190.0, 1690.0, 0.5, 1650.0),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(190.0, 2150.0, 0.5, 2150.0),
                new WaveRange(360.0, 2150.0),
                new WaveRange(320.0, 2150.0),
                new WaveRange(210.0, 2150.0),
                new WaveRange(360.0, 2150.0),
                new WaveRange(320.0, 2150.0),
                new WaveRange(360.0, 2150.0),
                new WaveRange(360.0, 2150.0),
                new WaveRange(360.0, 2150.0),
                new WaveRange(360.0, 2150.0),
                new WaveRange(360.0, 2150.0),
                new WaveRange(210.0, 2150.0),
                new WaveRange(360.0, 2150.0),
                new WaveRange(190.0, 2150.0),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(200.0, 620.0, 0.5, 620.0),
                new WaveRange(360.0, 620.0),
                new WaveRange(340.0, 620.0),
                new WaveRange(210.0, 600.0),
                new WaveRange(360.0, 620.0),
                new WaveRange(340.0, 620.0),
                new WaveRange(360.0, 620.0),
                new WaveRange(360.0, 620.0),
                new WaveRange(360.0, 620.0),
                new WaveRange(220.0, 620.0),
                new WaveRange(280.0, 620.0),
                new WaveRange(210.0, 620.0),
                new WaveRange(240.0, 620.0),
                new WaveRange(200.0, 620.0),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(340.0, 1050.0, 2.0, 1050.0, 310, 1050.0),
                new WaveRange(380.0, 1050.0),
                new WaveRange(340.0, 1050.0),
                new WaveRange(),
                new WaveRange(380.0, 1050.0),
                new WaveRange(340.0, 1050.0),
                new WaveRange(380.0, 1050.0),
                new WaveRange(380.0, 1050.0),
                new WaveRange(360.0, 1050.0),
                new WaveRange(),
                new WaveRange(340.0, 800),
                new WaveRange(310.0, 1050.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(340.0, 1050.0),
                new WaveRange(360.0, 1050.0)
            },
            new[]
            {
                new WaveRange(340.0, 1690.0, 2.0, 1650.0, 310, 1690.0),
                new WaveRange(380.0, 1690.0, 2.0, 1650.0),
                new WaveRange(340.0, 1690.0, 2.0, 1650.0),
                new WaveRange(),
                new WaveRange(380.0, 1690.0, 2.0, 1650.0),
                new WaveRange(340.0, 1690.0, 2.0, 1650.0),
                new WaveRange(380.0, 1690.0, 2.0, 1650.0),
                new WaveRange(380.0, 1690.0, 2.0, 1650.0),
                new WaveRange(360.0, 1690.0, 2.0, 1650.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(310.0, 1690.0, 2.0, 1650.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(340.0, 1690.0, 2.0, 1650.0),
                new WaveRange(360.0, 1690.0, 2.0, 1650.0)
            },
            new[]
            {
                new WaveRange(340.0, 2150.0, 2.0, 2150.0, 310, 2150.0),
                new WaveRange(380.0, 2150.0),
                new WaveRange(340.0, 2150.0),
                new WaveRange(),
                new WaveRange(380.0, 2150.0),
                new WaveRange(340.0, 2150.0),
                new WaveRange(380.0, 2150.0),
                new WaveRange(380.0, 2150.0),
                new WaveRange(360.0, 2150.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(310.0, 2150.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(340.0, 2150.0, 2.0, 1650.0),
                new WaveRange(360.0, 2150.0, 2.0, 1650.0)
            },
            new[]
            {
                new WaveRange(360.0, 780.0, 0.5, 780.0),
                new WaveRange(360.0, 780.0),
                new WaveRange(360.0, 780.0),
                new WaveRange(),
                new WaveRange(360.0, 780.0),
                new WaveRange(360.0, 780.0),
                new WaveRange(360.0, 780.0),
                new WaveRange(360.0, 780.0),
                new WaveRange(360.0, 780.0),
                new WaveRange(360.0, 780.0),
                new WaveRange(360.0, 780.0),
                new WaveRange(360.0, 780.0),
                new WaveRange(360.0, 780.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(695.0, 1100.0, 0.5, 1100.0),
                new WaveRange(695.0, 1100.0),
                new WaveRange(695.0, 1100.0),
                new WaveRange(),
                new WaveRange(695.0, 1100.0),
                new WaveRange(695.0, 1100.0),
                new WaveRange(695.0, 1100.0),
                new WaveRange(695.0, 1100.0),
                new WaveRange(695.0, 1100.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(695.0, 1100.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(695.0, 1690.0, 0.5, 1650.0),
                new WaveRange(695.0, 1690.0, 0.5, 1650.0),
                new WaveRange(695.0, 1690.0, 0.5, 1650.0),
                new WaveRange(),
                new WaveRange(695.0, 1690.0, 0.5, 1650.0),
                new WaveRange(695.0, 1690.0, 0.5, 1650.0),
                new WaveRange(695.0, 1690.0, 0.5, 1650.0),
                new WaveRange(695.0, 1690.0, 0.5, 1650.0),
                new WaveRange(695.0, 1690.0, 0.5, 1650.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(695.0, 1690.0, 0.5, 1650.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(695.0, 2150.0, 0.5, 2150.0),
                new WaveRange(695.0, 2150.0),
                new WaveRange(695.0, 2150.0),
                new WaveRange(),
                new WaveRange(695.0, 2150.0),
                new WaveRange(695.0, 2150.0),
                new WaveRange(695.0, 2150.0),
                new WaveRange(695.0, 2150.0),
                new WaveRange(695.0, 2150.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(695.0, 2150.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(950.0, 2150.0, 5.0, 2150.0, 910, 2150.0),
                new WaveRange(950.0, 2150.0),
                new WaveRange(950.0, 2150.0),
                new WaveRange(),
                new WaveRange(950.0, 2150.0),
                new WaveRange(950.0, 2150.0),
                new WaveRange(950.0, 2150.0),
                new WaveRange(950.0, 2150.0),
                new WaveRange(950.0, 2150.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(950.0, 2150.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(950.0, 1690.0, 2.0, 1650.0),
                new WaveRange(950.0, 1690.0, 2.0, 1650.0),
                new WaveRange(950.0, 1690.0, 2.0, 1650.0),
                new WaveRange(),
                new WaveRange(950.0, 1690.0, 2.0, 1650.0),
                new WaveRange(950.0, 1690.0, 2.0, 1650.0),
                new WaveRange(950.0, 1690.0, 2.0, 1650.0),
                new WaveRange(950.0, 1690.0, 2.0, 1650.0),
                new WaveRange(950.0, 1690.0, 2.0, 1650.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(950.0, 1690.0, 2.0, 1650.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(),
                new WaveRange()
            },
            new[]
            {
                new WaveRange(1340.0, 2000.0, 2.0, 2000.0),
                new WaveRange(1340.0, 2000.0),
                new WaveRange(1340.0, 2000.0),
                new WaveRange(),
                new WaveRange(1340.0, 2000.0),
                new WaveRange(1340.0, 2000.0),
                new WaveRange(1340.0, 2000.0),
                new WaveRange(1340.0, 2000.0),
                new WaveRange(1340.0, 2000.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(1340.0, 2000.0),
                new WaveRange(),
                new WaveRange(),
                new WaveRange(),
                new WaveRange()
            }
        };
    }
}
