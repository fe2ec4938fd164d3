/*
 * Validates compensation data sets stored as byte blobs in the format AspectParser reads, checks
 * each against one spectrometer module, and turns the accepted ones into correction data. The
 * constructor fixes the module's serial, original wavelength axis, ADC maximum and pixel-order
 * flag. Each Check* method parses a NamedByteData, compares its embedded serial through
 * DoesSerialMatch and tests the scan shape. It then fills the matching properties:
 * nonlinearity/3S, revision pixels, straylight and temperature from the general data set, spectral
 * sensitivity weights, or a compensation matrix. For most failed checks, fromHw = true writes a
 * localized reason into the data set's Name and returns; otherwise ArgumentException is thrown.
 */
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Math.Compensation;
using System;
using System.IO;
using System.Linq;

namespace CALREFEN.Driver.Core
{
    public class ModuleCompensationInfo
    {
        /// <summary>
        /// Full-scale ADC value; it is only passed on to NonlinearityInfo, which keeps its base-10
        /// logarithm as A0.
        /// </summary>
        private double _adcMax;
        /// <summary>
        /// Module pixel-order flag. It decides orientation whenever a compensation's wavelength
        /// axis holds pixel indices and so cannot show a direction, and it re-maps revision pixel
        /// indices.
        /// </summary>
        private bool _reversedWavelengthsOrder;

        public string ModuleSerial { get; private set; }
        public StraylightDiffuseInfo InfoStraylightDiffuse { get; private set; }
        public NonlinearityInfo InfoNonlinearity { get; private set; }
        public SpectralSensitivityInfo InfoSpectralSensitivity { get; private set; }
        public TemperatureCompensationInfo InfoTemperatureCompensation { get; private set; }
        /// <summary>
        /// Every GRAD_3S-keyed line found in the last general data set's long info, kept even when
        /// no nonlinearity data is built from it.
        /// </summary>
        public string[] Lines3S { get; private set; }

        /// <summary>
        /// Sorted pixel indices from the revision pixel line matching this module, reordered for
        /// reversed modules; null when absent or unparsable.
        /// </summary>
        public uint[] RevisionPixels { get; private set; }
        public string[] RevisionPixelLines { get; private set; }
        /// <summary>
        /// Square pixel-by-pixel compensation values from CheckMatrixCompensation, passed through
        /// Turn180 when their order differs from the module's.
        /// </summary>
        public double[][] Matrix { get; private set; }

        public bool HasRevisionPixelInfo => RevisionPixels != null && RevisionPixels.Length > 0;
        /// <summary>
        /// 3S needs stored data and a positive cycle offset (grad3S &gt;= 0); plain nonlinearity
        /// needs rows beyond that offset, as decided in NonlinearityInfo.
        /// </summary>
        public bool Has3SCompensationInfo => InfoNonlinearity != null && InfoNonlinearity.IsAvailable3S;
        public bool HasNonLinearityInfo => InfoNonlinearity != null && InfoNonlinearity.IsAvailableNonLin;
        public bool HasStraylightDiffuseInfo => InfoStraylightDiffuse != null && InfoStraylightDiffuse.IsAvailable;
        public bool HasMatrixCompensationInfo => Matrix != null;
        public bool HasTemperatureCompensationInfo => InfoTemperatureCompensation != null && InfoTemperatureCompensation.IsAvailable;
        public bool HasSpectralSensitivityInfo => InfoSpectralSensitivity != null && InfoSpectralSensitivity.IsAvailable;

        public double[] OrigWavelengths { get; private set; }
        public double? CheckWavelengthCurrent { get; set; }
        public SpectralStatusFlags? CheckWavelengthStatus { get; set; }
        public double? CheckWavelengthOrig { get; set; }

        public ModuleCompensationInfo(string moduleSerial, double[] origWavelengths, double adcMax, bool reversedWavelengthsOrder,
            double? checkWavelengthOrig, double? checkWavelengthCurrent)
        {
            OrigWavelengths = origWavelengths;
            // Leading zeros are dropped so this serial compares equal to the short-info entries,
            // which DoesSerialMatch trims the same way.
            ModuleSerial = moduleSerial?.TrimLeadingZeros();
            _adcMax = adcMax;
            _reversedWavelengthsOrder = reversedWavelengthsOrder;
            CheckWavelengthOrig = checkWavelengthOrig;
            CheckWavelengthCurrent = checkWavelengthCurrent;
        }

        /// <summary>
        /// Static pre-check usable before an instance exists: empty data counts as matching;
        /// otherwise the parsed short info's serial list must contain the given serial.
        /// </summary>
        public static bool CheckCompensationForMatchingModuleSerial(NamedByteData compensationData, string moduleSerial)
        {
            if (!NamedByteData.HasData(compensationData))
            {
                return true;
            }
            // get serial stored in the compensation item
            AspectMetaData aspectMeta = new AspectMetaData();
            AspectParser parserE = new AspectParser(new MemoryStream(compensationData.Data), aspectMeta);
            parserE.Parse();
            // checking the module serial number is matching
            return DoesSerialMatch(aspectMeta.InfoShort, moduleSerial?.TrimLeadingZeros());
        }

        /// <summary>
        /// Parses the general data set and rebuilds nonlinearity/3S, revision pixel, straylight and
        /// temperature information from it. Order matters: the 3S grade read from the long info
        /// sets the scan counts that IsPossibleNonlinearitySpectrum accepts, so Get3SInfo must run
        /// first.
        /// </summary>
        public void CheckGeneralCompensation(NamedByteData compensationData, bool fromHw = false, bool correctIfPossible = true)
        {
            // Cleared first so any early return leaves these reported as unavailable by the Has*
            // properties.
            RevisionPixels = null;
            InfoNonlinearity = null;
            InfoStraylightDiffuse = null;
            InfoTemperatureCompensation = null;
            if (!NamedByteData.HasData(compensationData))
            {
                return;
            }

            // get serial stored in the compensation item
            AspectMetaData aspectMeta = new AspectMetaData();
            AspectParser parserE = new AspectParser(new MemoryStream(compensationData.Data), aspectMeta);
            parserE.Parse();
            // checking the module serial number is matching
            if (!DoesSerialMatch(aspectMeta.InfoShort, ModuleSerial))
            {
                // From hardware, a mismatch is recorded in the data set's Name instead of thrown,
                // and the method returns with the infos still cleared.
                if (fromHw)
                {
                    compensationData.Name = "Module serial number does not match".Localize();
                    return;
                }
                else
                {
                    throw new ArgumentException(string.Format("Module serial number of compensation '{0}' does not match.".Localize(), compensationData.Name));
                }
            }
            // A data set with as many scans as pixels per scan has the square shape that
            // CheckMatrixCompensation accepts; it is refused as a general compensation.
            if (parserE.ScanCount == parserE.ScanLength)
            {
                if (fromHw)
                {
                    compensationData.Name = "Scan number too high".Localize();
                    return;
                }
                else
                {
                    throw new ArgumentException(string.Format("Scan number of compensation '{0}' too high.".Localize(), compensationData.Name));
                }
            }
            // 3S Info
            int grad3S = Get3SInfo(aspectMeta.InfoLong, out var lines3S);
            Lines3S = lines3S;
            // Example: grad3S = 2 gives cycles3S = 3 * (2 + 2) = 12, so 12, 16 or 19 scans are
            // accepted; with no GRAD_3S value (grad3S = -1) only 4 or 7 scans pass.
            if (IsPossibleNonlinearitySpectrum(parserE.ScanLength, parserE.ScanCount, aspectMeta.InfoShort, ModuleSerial, grad3S, OrigWavelengths.Length, out var cycles3S))
            {
                if (cycles3S > parserE.ScanCount)
                {
                    throw new ArgumentException(string.Format("Not enough cycles for 3S compensation '{0}'.".Localize(), compensationData.Name));
                }
                // Only the 3S cycles plus the 4 evaluated nonlinearity cycles are read; with 19
                // scans and cycles3S = 12 that is min(19, 16) = 16 frames, a row count
                // NonlinearityInfo accepts.
                int numberOfFramesToRead = System.Math.Min(parserE.ScanCount, cycles3S + 4);
                parserE.AspectRead(true, out var wavelengths, true, out var rawData, false, out var gain, numberOfFramesToRead);
                var compensationSpectrum = new Spectrum(rawData, wavelengths);
                // The wavelength test applies only when a 3S grade exists; an axis of pixel
                // indices, or one matching OrigWavelengths within 0.5 in the same or reversed
                // order, passes.
                if (grad3S >= 0 && !NonlinearityInfo.DoesContainValues4Pixel(compensationSpectrum) && !NonlinearityInfo.DoesContainAllWavelengths(compensationSpectrum, OrigWavelengths, true, 0.5))
                {
                    throw new ArgumentException(string.Format("Wavelength values for 3S compensation '{0}' does not match.".Localize(), compensationData.Name));
                }
                // NonlinearityInfo runs its own shape validation and may still report nothing
                // available.
                InfoNonlinearity = new NonlinearityInfo(OrigWavelengths, _adcMax, compensationSpectrum, grad3S, _reversedWavelengthsOrder);
            }

            // Revision pixel, straylight and temperature data come from the long info whether or
            // not nonlinearity data was built.
            RevisionPixels = GetRevisionPixelInfo(ModuleSerial, aspectMeta.InfoLong, _reversedWavelengthsOrder, (uint)OrigWavelengths.Length, out var revisionPixelLines);
            RevisionPixelLines = revisionPixelLines;

            // straylight_diffuse
            InfoStraylightDiffuse = new StraylightDiffuseInfo(ModuleSerial, OrigWavelengths, aspectMeta.InfoLong);
            // correctIfPossible is handed only to TemperatureCompensationInfo.
            InfoTemperatureCompensation = new TemperatureCompensationInfo(ModuleSerial, OrigWavelengths, aspectMeta.InfoLong, correctIfPossible);
        }

        /// <summary>
        /// Builds spectral sensitivity weights from a one-scan data set whose length equals the
        /// module's pixel count.
        /// </summary>
        public void CheckSpectralSensitivityCompensation(NamedByteData compensationData, bool fromHw = false)
        {
            // Placeholder with null weights, so HasSpectralSensitivityInfo stays false unless the
            // method reaches the final successful assignment.
            InfoSpectralSensitivity = new SpectralSensitivityInfo(null, "");

            if (!NamedByteData.HasData(compensationData))
            {
                return;
            }

            // get serial stored in the compensation item
            AspectMetaData aspectMeta = new AspectMetaData();
            AspectParser parserE = new AspectParser(new MemoryStream(compensationData.Data), aspectMeta);
            parserE.Parse();
            // checking the module serial number is matching
            if (!DoesSerialMatch(aspectMeta.InfoShort, ModuleSerial))
            {
                if (fromHw)
                {
                    compensationData.Name = "Module serial number does not match".Localize();
                    return;
                }
                else
                {
                    throw new ArgumentException(string.Format("Module serial number of compensation '{0}' does not match.".Localize(), compensationData.Name));
                }
            }
            if (!IsPossibleSpectralSensitivitySpectrum(OrigWavelengths.Length, parserE.ScanLength, parserE.ScanCount))
            {
                if (fromHw)
                {
                    compensationData.Name = "Number of values does not match".Localize();
                    return;
                }
                else
                {
                    throw new ArgumentException(string.Format("Number of values of compensation '{0}' does not match.".Localize(), compensationData.Name));
                }
            }

            // Only the first frame is read; the shape check above allows exactly one scan.
            parserE.AspectRead(true, out var wavelengths, true, out var rawData, false, out var gain, 1);
            var compensationSpectrum = new Spectrum(rawData[0], wavelengths);
            compensationSpectrum.Type = aspectMeta.Normalization;
            // Only linear-response types are accepted; an unsupported type throws even when fromHw
            // is true.
            switch (compensationSpectrum.Type)
            {
                // LinearResponse (Unknown)
                case SpectrumType.LinearResponse:
                case SpectrumType.RadiancePower_LR2:
                case SpectrumType.IrradiancePower_LR2:
                case SpectrumType.Transmission_LR2:
                case SpectrumType.SpectralSensitivity_LR4:
                case SpectrumType.RadiancePower_LR4:
                case SpectrumType.IrradiancePower_LR4:
                case SpectrumType.Transmission_LR4:
                    break;
                // unsupported types
                default:
                    throw new ArgumentException(string.Format("Not supported type '{0}' ({2})) of compensation values'{1}'.".Localize(), compensationSpectrum.Type, compensationData.Name, aspectMeta.YType));
            }
            // Accept OrigWavelenghts of the revision even if it is in reverse order
            if (NonlinearityInfo.DoesContainAllWavelengths(compensationSpectrum, OrigWavelengths, true, 0.001))
            {
                InfoSpectralSensitivity = new SpectralSensitivityInfo(OrigWavelengths, compensationSpectrum, _reversedWavelengthsOrder);
            }
            else
            {
                if (fromHw)
                {
                    compensationData.Name = "Wavelength values do not match".Localize();
                    return;
                }
                else
                {
                    throw new ArgumentException(string.Format("Wavelength values of compensation '{0}' do not match.".Localize(), compensationData.Name));
                }
            }
        }

        /// <summary>
        /// True only for a single scan with one value per original wavelength, e.g. 1 scan of 512
        /// values for a 512-pixel module.
        /// </summary>
        private static bool IsPossibleSpectralSensitivitySpectrum(int requiredNumb, int scanLength, int scanCount)
        {
            if (scanLength != requiredNumb || scanCount != 1)
            {
                return false;
            }
            return true;
        }

        /// <summary>
        /// Loads a square compensation matrix, one row per pixel, oriented to the module's pixel
        /// order.
        /// </summary>
        public void CheckMatrixCompensation (NamedByteData compensationData, bool fromHw = false)
        {
            // Cleared first so every early return leaves HasMatrixCompensationInfo false.
            Matrix = null;

            if (!NamedByteData.HasData(compensationData))
            {
                return;
            }

            // get serial stored in the compensation item
            AspectMetaData aspectMeta = new AspectMetaData();
            AspectParser parserE = new AspectParser(new MemoryStream(compensationData.Data), aspectMeta);
            parserE.Parse();
            if (!DoesSerialMatch(aspectMeta.InfoShort, ModuleSerial))
            {
                if (fromHw)
                {
                    compensationData.Name = "Module serial number does not match".Localize();
                    return;
                }
                else
                {
                    throw new ArgumentException(string.Format("Module serial number of compensation '{0}' does not match.".Localize(), compensationData.Name));
                }
            }
            if (!IsPossibleMatrixSpectrum(OrigWavelengths.Length, parserE.ScanLength, parserE.ScanCount))
            {
                if (fromHw)
                {
                    compensationData.Name = "Compensation matrix does not contain values for every pixel".Localize();
                    return;
                }
                else
                {
                    throw new ArgumentException(string.Format("Compensation matrix '{0}' does not contain values for every pixel.".Localize(), compensationData.Name));
                }
            }
            parserE.AspectRead(true, out var wavelengths, true, out var rawData, false, out var gain, -1);
            var compensationSpectrum = new Spectrum(rawData, wavelengths);

            // Accepts an axis of pixel indices, or one matching OrigWavelengths within 0.5 in
            // either order.
            if (!NonlinearityInfo.DoesContainValues4Pixel(compensationSpectrum) && !NonlinearityInfo.DoesContainAllWavelengths(compensationSpectrum, OrigWavelengths, true, 0.5))
            {
                if (fromHw)
                {
                    compensationData.Name = "Wavelength values for compensation matrix does not match.".Localize();
                    return;
                }
                else
                {
                    throw new ArgumentException(string.Format("Wavelength values for compensation matrix '{0}' does not match.".Localize(), compensationData.Name));
                }
            }
            // A pixel-index axis carries no direction, so the module flag decides; otherwise the
            // directions of the two wavelength axes are compared.
            bool reverseOrder = NonlinearityInfo.DoesContainValues4Pixel(compensationSpectrum) ? _reversedWavelengthsOrder : NonlinearityInfo.AreWavelengthOrdersDifferent(compensationSpectrum, OrigWavelengths);
            Matrix = compensationSpectrum.Data;
            if (reverseOrder)
            {
                Matrix.Turn180();
            }
        }

        /// <summary>
        /// Splits the long info on the notes line separator and delegates to the line-based
        /// overload.
        /// </summary>
        private static uint[] GetRevisionPixelInfo(string moduleSerial, string infoLong, bool reversedWavelengthsOrder, uint maxPixelNumb, out string[] revisionPixelLines)
        {
            var lines = infoLong.Split(new string[] { MyExtension.NOTES_LINE_SEPERATOR }, StringSplitOptions.None);
            return GetRevisionPixelInfo(moduleSerial, lines, reversedWavelengthsOrder, maxPixelNumb, out revisionPixelLines);
        }

        /// <summary>
        /// Picks the first revision pixel line whose serial part, between the key and '=', equals
        /// moduleSerial after TrimLeadingZeros and ignoring case, or the first keyed line when
        /// moduleSerial is null or empty. Its element list is parsed as unsigned indices. Any
        /// exception while parsing yields null, while the range checks below throw to the caller.
        /// </summary>
        private static uint[] GetRevisionPixelInfo(string moduleSerial, string[] lines, bool reversedWavelengthsOrder, uint maxPixelNumb, out string[] revisionPixelLines)
        {
            uint[] revisionPixels = null;
            revisionPixelLines = null;
            try
            {
                // Revision pixel
                string key = MyExtension.REVISIONPIXEL;
                // The key match ignores case.
                revisionPixelLines = lines.Where(line => line.StartsWith(key, true, null)).ToArray();
                int index = key.Length;
                foreach (var revisionPixelLine in revisionPixelLines)
                {
                    string[] items = revisionPixelLine.Split(new char[] { '=' });
                    if (String.Compare(items[0].Substring(index, items[0].Length - index).TrimLeadingZeros(), moduleSerial, true) == 0 ||
                        String.IsNullOrEmpty(moduleSerial))
                    {
                        revisionPixels = items[1].Split(MyExtension.NOTES_LINE_ELEMENTS_SEPERATOR, StringSplitOptions.RemoveEmptyEntries).ToUInt();
                        break;
                    }
                }
            }
            catch (Exception)
            {
                revisionPixels = null;
            }
            if (revisionPixels != null)
            {
                if (reversedWavelengthsOrder)
                {
                    // Reversed modules get their indices converted by
                    // RevisionPixelCompensation.Reverse before sorting.
                    revisionPixels = RevisionPixelCompensation.Reverse(revisionPixels, maxPixelNumb);
                }
                // Sorting is needed by both border scans and the neighbour test below.
                Array.Sort(revisionPixels);

                // At most a fifth of the pixels may be revision pixels, using integer division:
                // 1024 pixels allow 204, and 205 throws.
                if (revisionPixels.Length > maxPixelNumb / 5)
                {
                    throw new ArgumentOutOfRangeException(string.Format("RevisionPixelCorrection: More than {0} revision pixel are not allowed.".Localize(), maxPixelNumb / 5));
                }

                // remove revision pixels at the border => missuse as linear shift
                int beginShiftLimit = 0;
                // beginShiftLimit ends one past the run of consecutive indices starting at 0, and
                // endShiftLimit one before the run ending at the last pixel. Example with 1024
                // pixels and [0, 1, 2, 500, 1023]: begin = 3, end = 1022.
                for (int i = 0; i < revisionPixels.Length; i++)
                {
                    if (revisionPixels[i] != beginShiftLimit)
                    {
                        break;
                    }
                    beginShiftLimit++;
                }
                int endShiftLimit = (int)maxPixelNumb - 1;
                for (int i = revisionPixels.Length - 1; i >= 0; i--)
                {
                    if (revisionPixels[i] != endShiftLimit)
                    {
                        break;
                    }
                    endShiftLimit--;
                }

                // sequential revision points are not allowed for simplicity and they are at pos 0 and length of wavelengths always useful
                for (int i = 0; i < revisionPixels.Length; i++)
                {
                    uint pixelIndex = revisionPixels[i];
                    // Pixels inside the border runs are exempt; elsewhere a gap of 1 or a
                    // duplicate (difference 0) throws. With 1024 pixels, [0, 1, 2, 500, 501]
                    // throws at 501, while [0, 1, 2, 500] passes.
                    if (pixelIndex > beginShiftLimit && pixelIndex < endShiftLimit && i > 0 && revisionPixels[i] - revisionPixels[i - 1] <= 1)
                    {
                        throw new ArgumentOutOfRangeException("RevisionPixelCorrection: Sequential revision pixel are not allowed.".Localize());
                    }
                }
            }
            return revisionPixels;
        }

        private static int Get3SInfo(string infoLong, out string[] lines3S)
        {
            return Get3SInfo(infoLong.Split(new string[] { MyExtension.NOTES_LINE_SEPERATOR }, StringSplitOptions.None), out lines3S);
        }

        /// <summary>
        /// Returns the integer after '=' on the first keyed line that has one, or -1 when no such
        /// line exists or the value fails to convert; lines3S still lists every keyed line.
        /// </summary>
        private static int Get3SInfo(string[] lines, out string[] lines3S)
        {
            int grad3S = -1;
            lines3S = null;
            try
            {
                string key = MyExtension.GRAD_3S;
                lines3S = lines.Where(line => line.StartsWith(key, true, null)).ToArray();
                foreach (var line3S in lines3S)
                {
                    string[] items = line3S.Split(new char[] { '=' });
                    if (items.Length > 1)
                    {
                        grad3S = Convert.ToInt32(items[1]);
                        break;
                    }
                }
            }
            catch (Exception)
            {
            }
            return grad3S;
        }

        /// <summary>
        /// Accepts a data set whose scan length equals the pixel count, whose scan count is
        /// cycles3S, cycles3S + 4 or cycles3S + 7, and whose serial list matches. cycles3S is set
        /// even when false is returned.
        /// </summary>
        private static bool IsPossibleNonlinearitySpectrum(int scanLength, int scanCount, string infoShort, string moduleSerial, int grad3S, int scanLengthRequired, out int cycles3S)
        {
            // 3 * (grad3S + 2) because EvaluatedNonlinearCycles is 4; grad3S = 0 gives 6, and a
            // negative grade gives 0.
            cycles3S = grad3S >= 0 ? (NonlinearityInfo.EvaluatedNonlinearCycles - 1) * (grad3S + 2) : 0;
            if (scanLength != scanLengthRequired || scanCount < 1)
            {
                return false;
            }
            // 0, 3 * ((Grad_3S) + Offs), 3 * (Grad_3S + 4), 3 * (Grad_3S + 7)
            if (scanCount != cycles3S && scanCount != (cycles3S + NonlinearityInfo.EvaluatedNonlinearCycles) && scanCount != (cycles3S + NonlinearityInfo.MaxNonlinearCycles))
            {
                return false;
            }
            return DoesSerialMatch(infoShort, moduleSerial);
        }

        /// <summary>
        /// An empty serial on either side counts as a match. Otherwise the short info is split on
        /// SERIAL_SEPERATOR, and any entry equal to serial after TrimLeadingZeros, ignoring case,
        /// matches, so one data set can list several modules.
        /// </summary>
        public static bool DoesSerialMatch (string infoShort, string serial)
        {
            // checking the module serial number is matching
            if (string.IsNullOrEmpty(serial) || string.IsNullOrEmpty(infoShort))
            {
                return true;
            }
            return infoShort.Split(MyExtension.SERIAL_SEPERATOR, StringSplitOptions.RemoveEmptyEntries)
                .Any(item => string.Compare(serial, item.TrimLeadingZeros(), true) == 0);
        }

        /// <summary>
        /// A matrix needs scan length and scan count both equal to the pixel count, e.g. 256 scans
        /// of 256 values.
        /// </summary>
        private static bool IsPossibleMatrixSpectrum(int requiredNumb, int scanLength, int scanCount)
        {
            if (scanLength != requiredNumb || scanLength != scanCount)
            {
                return false;
            }
            return true;
        }
    }
}
