/*
 * Builds a fixed lookup table that ties GRAMS axis codes to a display label, a unit string, a
 * second unit string and a SpectrumType normalization. Each Dims instance fills its own DimList in
 * the constructor. ReadFormat4B creates a fresh Dims for every header it reads and hands the list
 * to UnitGrams2General, together with either the Fcatxt text or the x, y and z type bytes. Each
 * entry carries one code in GramsXzId and one in GramsYid, with -1 where it has no code on that
 * axis.
 */
using System.Collections.Generic;
using CALREFEN.Common.Data;

namespace CALREFEN.IO.Grams.Low
{
    public class Dims
    {
        /// <summary>
        /// Filled once by the constructor. It is a public, mutable field, so entries added or
        /// changed later become part of this instance's table.
        /// </summary>
        public List<Dim> DimList = new List<Dim>();

        /// <summary>
        /// No two entries share a non-negative GramsXzId, and no two share a non-negative GramsYid,
        /// so a code on one axis matches at most one entry. The value 0 is used on both axes:
        /// Arbitrary takes GramsXzId 0 and Arbitrary Intensity takes GramsYid 0.
        /// </summary>
        public Dims()
        {
            // Only Counts, Intensity and Energy use SpectrumType.Energy, and all three pair it
            // with AspectUnit I(M).
            DimList.Add(new Dim
            {
                Label = "Counts",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 4,
                AspectUnit = "I(M)",
                Normalization = SpectrumType.Energy
            });

            // Data Points, Diode Number and Channel have only an x/z code and leave both Unit and
            // AspectUnit empty, so they supply a label but no unit text.
            DimList.Add(new Dim
            {
                Label = "Data Points",
                Unit = "",
                GramsXzId = 22,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });

            DimList.Add(new Dim
            {
                Label = "Diode Number",
                Unit = "",
                GramsXzId = 16,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });

            DimList.Add(new Dim
            {
                Label = "Channel",
                Unit = "",
                GramsXzId = 17,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Scan Number is the only entry with -1 on both axes, so no type code on either axis
            // can select it.
            DimList.Add(new Dim
            {
                Label = "Scan Number",
                Unit = "",
                GramsXzId = -1,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Milliamps, Millivolts and Volts have only a y code. A type byte ranges from 0 to
            // 255, so it can never equal their GramsXzId of -1.
            DimList.Add(new Dim
            {
                Label = "Milliamps",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 7,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Millivolts",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 9,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Volts",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 5,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Electron Volts has x/z code 14, while Energy further down has y code 14. The same
            // number therefore names different entries depending on the axis it is matched on.
            DimList.Add(new Dim
            {
                Label = "Electron Volts",
                Unit = "eV",
                GramsXzId = 14,
                GramsYid = -1,
                AspectUnit = "eV",
                Normalization = SpectrumType.Other
            });
            // Intensity and Relative Intensity have neighbouring y codes (12 and 13), but only
            // Intensity carries AspectUnit I(M) and Energy normalization.
            DimList.Add(new Dim
            {
                Label = "Intensity",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 12,
                AspectUnit = "I(M)",
                Normalization = SpectrumType.Energy
            });
            DimList.Add(new Dim
            {
                Label = "Relative Intensity",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 13,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Energy",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 14,
                AspectUnit = "I(M)",
                Normalization = SpectrumType.Energy
            });
            // Single Beam and Emission use y codes 130 and 131. Together with Transmission (128)
            // and Reflectance (129), they are the y codes above 127, and all still fit the byte
            // range of Fytype.
            DimList.Add(new Dim
            {
                Label = "Single Beam",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 130,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Emission",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 131,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // The four frequency entries, Hertz through Gigahertz, have only an x/z code. They set
            // Unit but leave AspectUnit empty, unlike Nanometers or Wavenumber.
            DimList.Add(new Dim
            {
                Label = "Hertz",
                Unit = "Hz",
                GramsXzId = 6,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Kilohertz",
                Unit = "KHz",
                GramsXzId = 7,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Megahertz",
                Unit = "MHz",
                GramsXzId = 8,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Gigahertz",
                Unit = "GHz",
                GramsXzId = 26,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Nanometers sets AspectUnit equal to Unit. Angstroms, Centimeters and Meters below
            // set Unit but leave AspectUnit empty.
            DimList.Add(new Dim
            {
                Label = "Nanometers",
                Unit = "nm",
                GramsXzId = 3,
                GramsYid = -1,
                AspectUnit = "nm",
                Normalization = SpectrumType.Other
            });
            
            DimList.Add(new Dim
            {
                Label = "Angstroms",
                Unit = "A",
                GramsXzId = 31,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Micrometers is the one entry whose Unit (um) and AspectUnit (µm) are both set yet
            // spelled differently, so code comparing the two strings cannot assume they match.
            DimList.Add(new Dim
            {
                Label = "Micrometers",
                Unit = "um",
                GramsXzId = 2,
                GramsYid = -1,
                AspectUnit = "µm",
                Normalization = SpectrumType.Other
            });
            // Millimeters has a code on both axes (x/z 29, y 8), so it can be matched from either
            // the x or the y type byte.
            DimList.Add(new Dim
            {
                Label = "Millimeters",
                Unit = "mm",
                GramsXzId = 29,
                GramsYid = 8,
                AspectUnit = "mm",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Centimeters",
                Unit = "cm",
                GramsXzId = 27,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Meters",
                Unit = "m",
                GramsXzId = 28,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Raman Shift and Wavenumber share Unit cm-1, so a match on Unit alone cannot tell
            // them apart. Their codes (13 and 1) differ, and only Wavenumber sets AspectUnit.
            DimList.Add(new Dim
            {
                Label = "Raman Shift",
                Unit = "cm-1",
                GramsXzId = 13,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Wavenumber",
                Unit = "cm-1",
                GramsXzId = 1,
                GramsYid = -1,
                AspectUnit = "cm-1",
                Normalization = SpectrumType.Other
            });
            // Milligrams, Grams and Kilograms have only a y code, with consecutive codes 27 to 29
            // and an empty Unit.
            DimList.Add(new Dim
            {
                Label = "Milligrams",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 27,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Grams",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 28,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Kilograms",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 29,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Mass and Parts per million have only an x/z code, and their Unit strings (M/z, PPM)
            // are set while AspectUnit stays empty.
            DimList.Add(new Dim
            {
                Label = "Mass",
                Unit = "M/z",
                GramsXzId = 9,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Parts per million",
                Unit = "PPM",
                GramsXzId = 10,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Degrees is one of the entries with a code on both axes (x/z 18, y 6).
            DimList.Add(new Dim
            {
                Label = "Degrees",
                Unit = "",
                GramsXzId = 18,
                GramsYid = 6,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Percent",
                Unit = "%",
                GramsXzId = -1,
                GramsYid = 11,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Decibel",
                Unit = "dB",
                GramsXzId = -1,
                GramsYid = 16,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Abundance",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 17,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Relative Abundance",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 18,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Index of Refraction",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 22,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Real, Imaginary and Complex have only a y code, with consecutive codes 24 to 26.
            DimList.Add(new Dim
            {
                Label = "Real",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 24,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Imaginary",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 25,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Complex",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 26,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Specific Rotation",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 30,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Arbitrary takes x/z code 0, and Arbitrary Intensity, next, takes y code 0. A lookup
            // of 0 must therefore know which axis it is on.
            DimList.Add(new Dim
            {
                Label = "Arbitrary",
                Unit = "",
                GramsXzId = 0,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Arbitrary Intensity",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 0,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Interferogram",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Double interferogram uses x/z code 255, the largest value a byte can hold.
            // Interferogram, above, uses y code 1.
            DimList.Add(new Dim
            {
                Label = "Double interferogram",
                Unit = "",
                GramsXzId = 255,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Absorbance, Log(1/R), Transmission and Reflectance are the entries with their own
            // SpectrumType (Absorbance, Log1R, T, R) and a non-empty AspectUnit. Kubelka-Munk and
            // Extinction Coeff. between them stay at Other.
            DimList.Add(new Dim
            {
                Label = "Absorbance",
                Unit = "AU",
                GramsXzId = -1,
                GramsYid = 2,
                AspectUnit = "Abs",
                Normalization = SpectrumType.Absorbance
            });
            DimList.Add(new Dim
            {
                Label = "Kubelka-Munk",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 3,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Log(1/R)",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 10,
                AspectUnit = "Log(1/R)",
                Normalization = SpectrumType.Log1R
            });
            DimList.Add(new Dim
            {
                Label = "Extinction Coeff. [K]",
                Unit = "",
                GramsXzId = -1,
                GramsYid = 23,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Transmission",
                Unit = "%T",
                GramsXzId = -1,
                GramsYid = 128,
                AspectUnit = "%T",
                Normalization = SpectrumType.T
            });
            DimList.Add(new Dim
            {
                Label = "Reflectance",
                Unit = "%R",
                GramsXzId = -1,
                GramsYid = 129,
                AspectUnit = "%R",
                Normalization = SpectrumType.R
            });
            // The three temperature entries use the same number on both axes (19, 20, 21). Among
            // them, only Fahrenheit leaves AspectUnit empty.
            DimList.Add(new Dim
            {
                Label = "Temperature F",
                Unit = "F",
                GramsXzId = 19,
                GramsYid = 19,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Temperature C",
                Unit = "C",
                GramsXzId = 20,
                GramsYid = 20,
                AspectUnit = "C",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Temperature K",
                Unit = "K",
                GramsXzId = 21,
                GramsYid = 21,
                AspectUnit = "K",
                Normalization = SpectrumType.Other
            });
            // The time codes do not follow the size of the unit (Nanoseconds 25, Microseconds 24,
            // Milliseconds 23, Seconds 4, Hours 30), so code order says nothing about scale.
            DimList.Add(new Dim
            {
                Label = "Nanoseconds",
                Unit = "nsec",
                GramsXzId = 25,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Microseconds",
                Unit = "usec",
                GramsXzId = 24,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Milliseconds",
                Unit = "msec",
                GramsXzId = 23,
                GramsYid = -1,
                AspectUnit = "",
                Normalization = SpectrumType.Other
            });
            // Seconds through Years set AspectUnit equal to Unit, while the three sub-second
            // entries above leave it empty.
            DimList.Add(new Dim
            {
                Label = "Seconds",
                Unit = "sec",
                GramsXzId = 4,
                GramsYid = -1,
                AspectUnit = "sec",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Minutes",
                Unit = "min",
                GramsXzId = 5,
                GramsYid = -1,
                AspectUnit = "min",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Hours",
                Unit = "h",
                GramsXzId = 30,
                GramsYid = -1,
                AspectUnit = "h",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Days",
                Unit = "d",
                GramsXzId = 11,
                GramsYid = -1,
                AspectUnit = "d",
                Normalization = SpectrumType.Other
            });
            DimList.Add(new Dim
            {
                Label = "Years",
                Unit = "y",
                GramsXzId = 12,
                GramsYid = -1,
                AspectUnit = "y",
                Normalization = SpectrumType.Other
            });
        }

        /// <summary>
        /// One row of the table. The class is public, but its fields are internal, so only code in
        /// this assembly can read them.
        /// </summary>
        public class Dim
        {
            internal string AspectUnit;
            /// <summary>
            /// The code matched for the x/z axes, or -1 when the entry has none.
            /// </summary>
            internal int GramsXzId;
            /// <summary>
            /// The code matched for the y axis, or -1 when the entry has none.
            /// </summary>
            internal int GramsYid;
            internal string Label;
            /// <summary>
            /// Most entries use SpectrumType.Other. Energy, Absorbance, Log1R, T and R appear only
            /// on the y-axis entries set above.
            /// </summary>
            internal SpectrumType Normalization;
            internal string Unit;
        }
    }
}
