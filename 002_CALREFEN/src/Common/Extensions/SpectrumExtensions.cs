using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using CALREFEN.Math.Compensation;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Data;
using CALREFEN.IO;
using Trace = System.Diagnostics.Trace;

namespace CALREFEN.Common.Extensions
{
    /// <summary>
    /// Static spectrum extension methods class
    /// </summary>
    public static class SpectrumExtensions
    {
        #region (Core logic)

        /// <summary>
        /// Spectrum interpolation method
        /// </summary>
        /// <param name="spectrum">Input spectrum</param>
        /// <param name="wavelengths">Target wavelengths</param>
        /// <param name="extrapolation">
        /// If <c>true</c>, spectrum.Length can differ from wavelengths.Length.
        /// Spectrum values for elements in wavelengths outside the range of the input
        /// spectrum will be extrapolated.
        /// This also means that spectrum.Length can be different from wavelengths.Length.
        /// If <c>false</c>, the output spectrum will have the same length as the input
        /// wavelengths. 
        /// Elements for wavelengths outside the input spectrum are set to zero.
        /// </param>
        /// <returns>Interpolated spectrum</returns>
        public static Spectrum InterpolateTo(this Spectrum spectrum, double[] wavelengths, bool extrapolation = false)
        {
            // With extrapolation false the last argument is true, so points outside the input
            // range are zeroed rather than extrapolated. The wavelengths are cloned so later
            // changes to the caller's array do not alter the new spectrum, and the extended info
            // is cloned when present.
            return new Spectrum(
                AdaptSpectrumToTargetLambdas.CalculateCubic(spectrum, spectrum.WavelengthArray, wavelengths, !extrapolation), 
                (double[])(wavelengths.Clone()), spectrum.TimeStamp) { ExtendedInfo = spectrum.ExtendedInfo?.Clone() };
        }

        /// <summary>
        /// Gets label of selected SpectrumType
        /// </summary>
        /// <param name="spectrumType"></param>
        /// <returns></returns>
        public static string GetUnitLabel(this SpectrumType spectrumType)
        {
            // Labels here should stay readable by GetLabelType: that method strips all whitespace
            // before comparing, so "W / (m² nm)" still maps back to wNm. Unknown and Other
            // both give an empty label, and an empty label parses back as Unknown, so Other does
            // not round-trip.
            switch (spectrumType)
            {
                case SpectrumType.Unknown: return "";
                case SpectrumType.Energy: return "I";
                case SpectrumType.R: return "R";
                case SpectrumType.RPercent: return "%R";
                case SpectrumType.T: return "T";
                case SpectrumType.TPercent: return "%T";
                case SpectrumType.Absorbance: return "Abs";
                case SpectrumType.AbsorbancePercent: return "%A";
                case SpectrumType.AbsorptancePercent: return "%a";
                case SpectrumType.Log1R: return "log(1/R)";
                case SpectrumType.Absorptance: return "a";
                case SpectrumType.SrKj: return "m³ sr/kJ";
                case SpectrumType.SrMj: return "m³ sr/MJ";
                case SpectrumType.NmNj: return "m² nm/nJ";
                case SpectrumType.Nmmicroj: return "m² nm/µJ";
                case SpectrumType.KjSr: return "kJ/(m³ sr)";
                case SpectrumType.MjSr: return "MJ/(m³ sr)";
                case SpectrumType.NjNm: return "nJ/(m² nm)";
                case SpectrumType.microjNm: return "µJ/(m² nm)";
                case SpectrumType.MwSr: return "MW/(m³ sr)";
                case SpectrumType.GwSr: return "GW/(m³ sr)";
                case SpectrumType.microwNm: return "µW/(m² nm)";
                case SpectrumType.mwNm: return "mW/(m² nm)";
                case SpectrumType.wNm: return "W / (m² nm)";
                case SpectrumType.Fft: return "FFT";
                case SpectrumType.CtsMs: return "cts/ms";
                case SpectrumType.Other: return string.Empty;
                case SpectrumType.EmissionPercent: return "%E";
                case SpectrumType.wSrMNm: return "W / (sr m² nm)";
                case SpectrumType.wSrCmNm: return "W / (sr cm² nm)";
                case SpectrumType.mwSrMNm: return "mW / (sr m² nm)";
                // Enum members without a label fall back to their own name, which GetLabelType
                // will usually not recognise.
                default: return spectrumType.ToString();
            }
        }

        /// <summary>
        /// Gets the type of the spectrum from the label of the y-axis
        /// </summary>
        /// <param name="origLabel">The label of the y-axis</param>
        /// <returns>The corresponding spectrum type</returns>
        public static SpectrumType GetLabelType(this string origLabel)
        {
            // All whitespace is removed, so "m³ sr/kJ" and "m³sr/kJ" match the same entry. A null
            // label throws here.
            var label = Regex.Replace(origLabel, @"\s", string.Empty);

            if (label.Length == 0)
                return SpectrumType.Unknown;
            
            // Most comparisons ignore case, but a few are case sensitive because "A", "%A", "%a"
            // and "a" differ only by case and map to different types.
            if (string.Compare(label, "I", true) == 0 || 
                string.Compare(label, "I(M)", true) == 0)
                return SpectrumType.Energy;         
            if (string.Compare(label, "R", true) == 0)
                return SpectrumType.R;         
            if (string.Compare(label, "%R", true) == 0)
                return SpectrumType.RPercent;         
            if (string.Compare(label, "T", true) == 0)
                return SpectrumType.T;          
            if (string.Compare(label, "%T", true) == 0)
                return SpectrumType.TPercent;          
            // Case sensitive so that "a" falls through to Absorptance below; "Abs"
            // ignores case.
            if (string.Compare(label, "A", false) == 0 ||
                string.Compare(label, "Abs", true) == 0)
                return SpectrumType.Absorbance;         
            if (string.Compare(label, "%A", false) == 0)
                return SpectrumType.AbsorbancePercent;         
            if (string.Compare(label, "%a", false) == 0)
                return SpectrumType.AbsorptancePercent;         
            // Both spellings map to Log1R, and GetUnitLabel writes "log(1/R)".
            if (string.Compare(label, "log(1/R)", true) == 0 ||
                string.Compare(label, "lg(1/R)", true) == 0)
                return SpectrumType.Log1R;         
            // Must stay case sensitive; an ignore-case match would also swallow "A".
            if (string.Compare(label, "a", false) == 0)
                return SpectrumType.Absorptance;         
            // Both orders of the unit factors are accepted for these reciprocal units.
            if (string.Compare(label, "m³sr/kJ", true) == 0 ||
                string.Compare(label, "srm³/kJ", true) == 0)
                return SpectrumType.SrKj;
            if (string.Compare(label, "m³sr/MJ", true) == 0 ||
                string.Compare(label, "srm³/MJ", true) == 0)
                return SpectrumType.SrMj;
            if (string.Compare(label, "m²nm/nJ", true) == 0 ||
                string.Compare(label, "nmm²/nJ", true) == 0)
                return SpectrumType.NmNj;
            if (string.Compare(label, "m²nm/µJ", true) == 0 ||
                string.Compare(label, "nmm²/µJ", true) == 0)
                return SpectrumType.Nmmicroj;
            if (string.Compare(label, "kJ/(m³sr)", true) == 0 )
                return SpectrumType.KjSr;
            if (string.Compare(label, "MJ/(m³sr)", true) == 0)
                return SpectrumType.MjSr;
            if (string.Compare(label, "nJ/(m²nm)", true) == 0)
                return SpectrumType.NjNm;
            if (string.Compare(label, "µJ/(m²nm)", true) == 0)
                return SpectrumType.microjNm;          
            if (string.Compare(label, "MW/(m³sr)", true) == 0)
                return SpectrumType.MwSr;          
            if (string.Compare(label, "GW/(m³sr)", true) == 0)
                return SpectrumType.GwSr;                    
            if (string.Compare(label, "µW/(m²nm)", true) == 0)
                return SpectrumType.microwNm;          
            if (string.Compare(label, "mW/(m²nm)", true) == 0)
                return SpectrumType.mwNm;
            if (string.Compare(label, "W/(m²nm)", true) == 0)
                return SpectrumType.wNm;
            if (string.Compare(label, "FFT", true) == 0)
                return SpectrumType.Fft;         
            if (string.Compare(label, "cts/ms", true) == 0)
                return SpectrumType.CtsMs;         
            if (string.Compare(label, "%E", true) == 0)
                return SpectrumType.EmissionPercent;         
            if (string.Compare(label, "W/(srm²nm)", true) == 0)
                return SpectrumType.wSrMNm;         
            if (string.Compare(label, "W/(srcm²nm)", true) == 0)
                return SpectrumType.wSrCmNm;         
            if (string.Compare(label, "mW/(srm²nm)", true) == 0)
                return SpectrumType.mwSrMNm;

            // Logs the label with its reduced form and character codes in hex, so lookalike
            // characters such as a different micro or superscript sign can be told apart.
            Trace.WriteLine("Unknown label: '" + origLabel + "' (reduced: '" + label + "')");
            Trace.Write("reduced: ");
            // Each character is written as its UTF-16 code in hex, for example "µ" as B5.
            Trace.WriteLine(string.Join(" ", label.Select(x => string.Format("{0:X2}", (int)x))));

            return SpectrumType.Unknown;
        }

        /// <summary>
        /// Checks if the type is a normalized (non percent) type
        /// (SpectrumType.R, SpectrumType.T, SpectrumType.Absorptance)
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static bool IsNormalizedType(this SpectrumType m)
        {
            // Only these three types count as 0..1 fractions; Absorbance and Log1R
            // are not included.
            if (m == SpectrumType.R || m == SpectrumType.T || m == SpectrumType.Absorptance)         
                return true;
            
            return false;
        }
        /// <summary>
        /// Is this an absorption (or remission) in percent type (SpectrumType.RPercent, SpectrumType. TransmissionPercent, SpectrumType.AbsorptancePercent)
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static bool IsPercentType(this SpectrumType m)
        {            
            // AbsorbancePercent is not in this set, although GetMinimumDisplayAutoRange treats it
            // like the other percent types.
            if (m == SpectrumType.RPercent || m == SpectrumType.TPercent || m == SpectrumType.AbsorptancePercent)                   
                   return true;
            
            return false;
        }
        /// <summary>
        /// Is SpectrumType an emission type
        /// </summary>
        /// <param name="m"></param>
        /// <returns></returns>
        public static bool IsEmissionType(this SpectrumType m)
        {
            if (m == SpectrumType.mwNm || m == SpectrumType.EmissionPercent || m == SpectrumType.wNm || 
                m == SpectrumType.wSrMNm || m == SpectrumType.wSrCmNm || m == SpectrumType.mwSrMNm)
                return true;

            return false;
        }

        #endregion

        #region (File format related functions)

        /// <summary>
        /// Gives the smallest y-axis span for automatic scaling: 0.02 for fraction and absorbance
        /// types, 2.0 for percent types, 100.0 for raw intensity, and 2.0 for every other type.
        /// </summary>
        public static double GetMinimumDisplayAutoRange(this SpectrumType m)
        {
            if (m == SpectrumType.R || m == SpectrumType.T || m == SpectrumType.Absorbance
                || m == SpectrumType.Log1R || m == SpectrumType.Absorptance)
                return 0.02;

            if (m == SpectrumType.RPercent || m == SpectrumType.TPercent || m == SpectrumType.AbsorbancePercent
                || m == SpectrumType.AbsorptancePercent)
                return 2.0;

            if (m == SpectrumType.Energy)
                return 100.0;

            return 2.0;
        }

        public static string ToJson(this Spectrum spectrum)
        {
            return new SpectrumDataModel(spectrum).ToJson();
        }

        /// <summary>
        /// When no meta data is passed it is built from the spectrum. No z data is written and the
        /// file is written as UTF-8 with timestamps in milliseconds.
        /// </summary>
        public static void SaveAsAspectFile(this Spectrum spectrum, string filePath, AspectMetaData aspMetaData = null)
        {
            // Lambdas and sample variability (if exists)
            AspectParser ap = new AspectParser(filePath,
                aspMetaData ?? AspectMetaData.FromSpectrum(spectrum), null) { ExportTimeFormat = AspectExportTimeFormat.WithMilliSeconds };

            ap.AspectWrite(
                spectrum.WavelengthArray, spectrum.Data, 
                null, Encoding.UTF8);
        }

        /// <summary>
        /// Saves the MetaDataSpectrum as aspect file (.asp)
        /// </summary>
        /// <param name="metaSpectrum"></param>
        /// <param name="filePath"></param>
        /// <param name="formatType"></param>
        public static void SaveAsAspectFile(this MetaDataSpectrum metaSpectrum, string filePath, AspectSubFormat formatType = AspectSubFormat.Standard)
        {
            var spectrum = metaSpectrum.Spectrum;

            AspectMetaData aspectMetaData;

            // Without meta data the requested sub format goes into FromSpectrum. With existing
            // meta data the sub format is set after the validity update, so that update cannot
            // overwrite it.
            if(metaSpectrum.MetaDataBase == null)
            {
                aspectMetaData = AspectMetaData.FromSpectrum(spectrum, formatType);
            }
            else
            {
                // Existing aspect meta data is reused and changed in place, so the caller's object
                // takes the new validity info and sub format. Other meta data is converted into a
                // new object.
                aspectMetaData = metaSpectrum.MetaDataBase as AspectMetaData ?? new AspectMetaData(metaSpectrum.MetaDataBase);

                // update the validity info
                var mds = new MetaDataSpectrumCollection() { metaSpectrum };
                mds.UpdateValidityInfo(aspectMetaData);

                aspectMetaData.SubFormat = formatType;
            }

            // Lambdas and sample variability (if exists)
            AspectParser ap = new AspectParser(filePath,
                aspectMetaData, null) { ExportTimeFormat = AspectExportTimeFormat.WithMilliSeconds };

            ap.AspectWrite(
                spectrum.WavelengthArray, spectrum.Data,
                metaSpectrum.MetaDataBase == null ? null : aspectMetaData.ZData, Encoding.UTF8);
        }

        public static Stream SaveAsAspectStream(this Spectrum spectrum, AspectSubFormat formatType = AspectSubFormat.Standard)
        {
            var stream = new MemoryStream();

            SaveInAspectStream(spectrum, stream, formatType);
            
            // The stream is rewound so the caller can read it from the start; the caller owns and
            // disposes it.
            stream.Seek(0, SeekOrigin.Begin);

            return stream;
        }

        /// <summary>
        /// Meta data always comes from the spectrum alone, so no z data is written.
        /// </summary>
        private static void SaveInAspectStream(this Spectrum spectrum, Stream stream, AspectSubFormat formatType)
        {
            // Lambdas and sample variability (if exists)
            AspectParser ap = new AspectParser(stream,
                AspectMetaData.FromSpectrum(spectrum, formatType), null) { ExportTimeFormat = AspectExportTimeFormat.WithMilliSeconds };

            ap.AspectWrite(
                spectrum.WavelengthArray, spectrum.Data, 
                null, Encoding.UTF8);
        }

        /// <summary>
        /// Saves a spectrum as asp data in stream format
        /// </summary>
        /// <param name="metaSpectrum"></param>
        /// <param name="formatType"></param>
        /// <returns></returns>
        public static Stream SaveAsAspectStream(this MetaDataSpectrum metaSpectrum, AspectSubFormat formatType = AspectSubFormat.Standard)
        {
            var stream = new MemoryStream();

            SaveInAspectStream(metaSpectrum, stream, formatType);

            stream.Seek(0, SeekOrigin.Begin);

            return stream;
        }

        private static void SaveInAspectStream(this MetaDataSpectrum metaSpectrum, Stream stream, AspectSubFormat formatType)
        {
            var spectrum = metaSpectrum.Spectrum;

            AspectMetaData aspectMetaData;
            double[] zData = null;

            if (metaSpectrum.MetaDataBase == null)
            {
                aspectMetaData = AspectMetaData.FromSpectrum(spectrum, formatType);
            }
            else
            {
                aspectMetaData = metaSpectrum.MetaDataBase as AspectMetaData ?? new AspectMetaData(metaSpectrum.MetaDataBase);

                // update the validity info
                var mds = new MetaDataSpectrumCollection() { metaSpectrum };
                mds.UpdateValidityInfo(aspectMetaData);

                aspectMetaData.SubFormat = formatType;

                // Z data is only written when meta data exists; otherwise null is passed.
                zData = aspectMetaData.ZData;
            }

            // Lambdas and sample variability (if exists)
            AspectParser ap = new AspectParser(stream,
                aspectMetaData, null) 
                { ExportTimeFormat = AspectExportTimeFormat.WithMilliSeconds };

            ap.AspectWrite(
                spectrum.WavelengthArray, spectrum.Data, 
                zData, Encoding.UTF8);
        }

        /// <summary>
        /// The name is given a ".dat" extension when its extension is anything else. Any directory
        /// part is dropped in that case, but kept when the name already ends in ".dat".
        /// </summary>
        public static NamedByteData SaveAsAspectNamedByteData(this Spectrum spectrum, string name)
        {
            // 2.0 Format
            // Ensure extension be 'dat', it is used in file open
            if (string.Compare(Path.GetExtension(name) ?? "", ".dat", StringComparison.InvariantCultureIgnoreCase) != 0)
                name = Path.GetFileNameWithoutExtension(name) + ".dat";

            return new NamedByteData(name, spectrum.SaveAsAspectStream());
        }

        public static Spectrum LoadFromAspectStream(this Stream stream, out AspectMetaData spectralMetaDataBase)
        {
            // Create new meta data
            spectralMetaDataBase = new AspectMetaData();

            // The caller's new meta data object is passed in as the file type and filled during
            // parsing, which is how the out parameter gets its values.
            var parser = new AspectParser(stream, spectralMetaDataBase, null);

            return LoadFromAspectParser(parser);
        }

        public static Spectrum LoadFromAspectFile(this string filepath, ref AspectMetaData spectralMetaDataBase)
        {
            // Create new meta data
            spectralMetaDataBase = new AspectMetaData();

            AspectParser parser = new AspectParser(filepath, spectralMetaDataBase, null);

            return LoadFromAspectParser(parser);
        }

        private static Spectrum LoadFromAspectParser(AspectParser aspectParser)
        {
            // The meta data reference is taken before parsing, and its fields are read only after
            // Parse has filled them.
            var asp = aspectParser.MetaData;
            aspectParser.Parse();

            // Read data
            aspectParser.AspectRead(true, out  double[] wavelengths, true, out  double[][] points, true, out  double[] zData, -1);

            // Appended data Y files may hold no wavelengths, so an empty array is used when none
            // are read.
            if (wavelengths == null && asp.SubFormat == AspectSubFormat.AppendedDataY)
                wavelengths = new double[0];

            Spectrum spec = new Spectrum(points, wavelengths);

            // The MetaData might not be in JSON format if the file was not created with CALREFEN version >= 2.0
            SpectrumInformation info = asp.MetaDataJson.FromJson();

            // The z data read from the file is kept on the meta data, so it goes back to the
            // caller through the out parameter.
            asp.ZData = zData;

            spec.ExtendedInfo = info ?? new SpectrumInformation(asp.TimeStamp);
            spec.Type = asp.Normalization;

            return spec;
        }


        #endregion
    }
}
