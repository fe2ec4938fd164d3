/*
 * Translates SpectrumType values to and from the unit labels shown with spectra, and gives two
 * per-type display facts: whether a type is a percent type and a minimum auto range. GetLabelType
 * reverses GetUnitLabel for most members because it removes spaces before comparing, so spaced
 * labels still match. Labels for Fft, Derivative and any value that falls to the default branch
 * map back to Unknown instead of their own member.
 */
using System;
using System.Linq;
using System.Security.Cryptography;

namespace CALREFEN.Common.Data
{
    public static class SpectrumTypeExtensions
    {
        /// <summary>
        /// Gets the measure unit for a <see cref="SpectrumType"/>.
        /// </summary>
        /// <param name="spectrumType"></param>
        public static string GetUnitLabel(this SpectrumType spectrumType)
        {
            // Each listed member has a fixed label; any other value yields its enum name, so an
            // undefined value 99 gives the text 99.
            switch (spectrumType)
            {
                case SpectrumType.Unknown:
                    return "?";
                case SpectrumType.Energy:
                    return "I";
                case SpectrumType.R:
                    return "R";
                case SpectrumType.RPercent:
                    return "%R";
                case SpectrumType.T:
                    return "T";
                case SpectrumType.TPercent:
                    return "%T";
                case SpectrumType.Absorbance:
                    return "A";
                case SpectrumType.AbsorbancePercent:
                    return "%A";
                case SpectrumType.AbsorptancePercent:
                    return "%a";
                case SpectrumType.Log1R:
                    return "log(1/R)";
                case SpectrumType.Absorptance:
                    return "a";
                case SpectrumType.SrKj:
                    return "m³ sr/kJ";
                case SpectrumType.SrMj:
                    return "m³ sr/MJ";
                case SpectrumType.NmNj:
                    return "m² nm/nJ";
                case SpectrumType.Nmµj:
                    return "m² nm/µJ";
                case SpectrumType.KjSr:
                    return "kJ/(m³ sr)";
                case SpectrumType.MjSr:
                    return "MJ/(m³ sr)";
                case SpectrumType.NjNm:
                    return "nJ/(m² nm)";
                case SpectrumType.µjNm:
                    return "µJ/(m² nm)";
                case SpectrumType.MwSr:
                    return "MW/(m³ sr)";
                case SpectrumType.GwSr:
                    return "GW/(m³ sr)";
                case SpectrumType.µwNm:
                    return "µW/(m² nm)";
                case SpectrumType.mwNm:
                    return "mW/(m² nm)";
                case SpectrumType.Fft:
                    return "FFT";
                case SpectrumType.Derivative:
                    // An empty label, which GetLabelType maps to Unknown.
                    return string.Empty;
                default:
                    return spectrumType.ToString();
            }
        }
        /// <summary>
        /// Gets the <see cref="SpectrumType"/> from a label.
        /// </summary>
        /// <param name="label"></param>
        /// <returns></returns>
        public static SpectrumType GetLabelType(string label)
        {
            // Removing spaces lets spaced labels from GetUnitLabel, such as m³ sr/kJ, match the
            // unspaced forms below, and turns log (1/R) into log(1/R). A null label throws
            // NullReferenceException here.
            label = label.Replace(" ", "");

            // Comparisons ignore case, except the "A" and "%A" checks, and the first match wins.
            if (string.Compare(label, "I", true) == 0 ||
                string.Compare(label, "I(M)", true) == 0) return SpectrumType.Energy;
            // The true flag makes the comparison ignore case under the current culture, so r and R
            // both give R.
            if (string.Compare(label, "R", true) == 0) return SpectrumType.R;
            if (string.Compare(label, "%R", true) == 0) return SpectrumType.RPercent;
            if (string.Compare(label, "T", true) == 0) return SpectrumType.T;
            if (string.Compare(label, "%T", true) == 0) return SpectrumType.TPercent;
            if (string.Compare(label, "A", false) == 0 ||
                string.Compare(label, "Abs", true) == 0) return SpectrumType.Absorbance;
            if (string.Compare(label, "%A", false) == 0) return SpectrumType.AbsorbancePercent;
            // The "A" and "%A" checks above respect case, so "%a" and "a" reach their own
            // checks below.
            if (string.Compare(label, "%a", true) == 0) return SpectrumType.AbsorptancePercent;
            if (string.Compare(label, "log(1/R)", true) == 0 ||
                string.Compare(label, "lg(1/R)", true) == 0) return SpectrumType.Log1R;
            if (string.Compare(label, "a", true) == 0) return SpectrumType.Absorptance;
            if (string.Compare(label, "m³sr/kJ", true) == 0 ||
                string.Compare(label, "srm³/kJ", true) == 0) return SpectrumType.SrKj;
            if (string.Compare(label, "m³sr/MJ", true) == 0 ||
                string.Compare(label, "srm³/MJ", true) == 0) return SpectrumType.SrMj;
            if (string.Compare(label, "m²nm/nJ", true) == 0 ||
                string.Compare(label, "nmm²/nJ", true) == 0) return SpectrumType.NmNj;
            if (string.Compare(label, "m²nm/µJ", true) == 0 ||
                string.Compare(label, "nmm²/µJ", true) == 0) return SpectrumType.Nmµj;
            // Case is ignored for these unit labels too, so mj/(m³sr) still gives MjSr; the
            // superscript separates volume from area units, so MW/(m³sr) gives MwSr while
            // mW/(m²nm) gives mwNm.
            if (string.Compare(label, "kJ/(m³sr)", true) == 0) return SpectrumType.KjSr;
            if (string.Compare(label, "MJ/(m³sr)", true) == 0) return SpectrumType.MjSr;
            if (string.Compare(label, "nJ/(m²nm)", true) == 0) return SpectrumType.NjNm;
            if (string.Compare(label, "µJ/(m²nm)", true) == 0) return SpectrumType.µjNm;
            if (string.Compare(label, "MW/(m³sr)", true) == 0) return SpectrumType.MwSr;
            if (string.Compare(label, "GW/(m³sr)", true) == 0) return SpectrumType.GwSr;
            if (string.Compare(label, "µW/(m²nm)", true) == 0) return SpectrumType.µwNm;
            if (string.Compare(label, "mW/(m²nm)", true) == 0) return SpectrumType.mwNm;
            // Any label not matched above, including an empty one or FFT, gives Unknown.
            return SpectrumType.Unknown;
        }

        /// <summary>
        /// Check whether a type is percent type.
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static bool IsPercentType(this SpectrumType m)
        {
            // Any other member falls through to false.
            switch (m)
            {
                case SpectrumType.RPercent:
                case SpectrumType.TPercent:
                case SpectrumType.AbsorptancePercent:
                    return true;
            }
            return false;
        }

        /// <summary>
        /// Returns 2 for the four percent types, 0.02 for the five fractional types, which is one
        /// hundredth of the percent value, and 100.0 for Energy.
        /// </summary>
        public static double GetMinimumDisplayAutoRange(this SpectrumType m)
        {
            switch (m)
            {
                case SpectrumType.RPercent:
                case SpectrumType.TPercent:
                case SpectrumType.AbsorbancePercent:
                case SpectrumType.AbsorptancePercent:
                    return 2;
                case SpectrumType.Absorbance:
                case SpectrumType.Log1R:
                case SpectrumType.T:
                case SpectrumType.R:
                case SpectrumType.Absorptance:
                    return 0.02;
                case SpectrumType.Energy:
                    return 100.0;
            }
            // Unknown, Fft, Derivative and the unit types get the same minimum as the percent
            // types.
            return 2.0;
        }
    }
}
