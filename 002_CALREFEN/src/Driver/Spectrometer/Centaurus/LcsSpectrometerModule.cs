/*
 * Configures a Centaurus spectrometer module for LCS or BUS hardware and handles its calibration
 * data. After the base initialization, it requires LCS firmware support and decides between BUS
 * and LCS from the hardware name, then the calibration module type, then the SAP number.
 * Calibration data is read as raw device properties and extended with custom coefficient and LCS
 * string entries. The conversions in both directions copy LCS metadata between the raw properties
 * and CalibrationParameter, and the BUS flag set during initialization decides whether the module
 * number is aligned on write-back. Helper methods turn spectral sensitivity data from an aspect
 * file into a float byte array and back, both laid over WavelengthArray.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants;
using static CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants.DevicePropertyDefinitions;
using System;
using System.Collections.Generic;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using System.IO;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    /// <summary>
    /// Lcs derivation of a spectrometer module device.
    /// </summary>
    [ComposableType(ComposableKind.SpectrometerModule,"Lcs Module")]
    public class LcsSpectrometerModule : CenSpectrometerModule
    {
        #region frames

        /// <summary>
        /// Frame description for the spectrometer.
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFrame, new string[] { "Lcs Spectrometer Frame" }, 0, 1, 1)]
        public override CALREFEN.Composables.IComposableCollection<ICenFrame> Frames { get;set;}

        #endregion

        #region properties

        /// <summary>
        /// determines whether the hardware supports custum wavelength calibration parameters
        /// </summary>
        [CALREFEN.Composables.Property("UseCustomWavelengthCoefficients", "Use custom wavelength coefficients", "Hardware Reference", "", true)]
        public bool UseCustomWavelengthCoefficients { get; set; }

        #endregion

        #region private attributes
        /// <summary>
        /// Set by PostSubcomponentsInit. Each detection stage can make at most one of the two flags
        /// true, and later code reads only _isBus, when it writes calibration parameters back to
        /// raw data.
        /// </summary>
        private bool _isBus;
        private bool _isLcs;
        /// <summary>
        /// SAP numbers compared against ReadSapNo() after leading '0' and '-' characters are
        /// trimmed. Two values mean BUS and one means LCS.
        /// </summary>
        private const string _sapBusOhneOrdnungsfilter = "2373-174";
        private const string _sapBusMitOrdnungsfilter = "2338-528";
        private const string _sapLcs = "2353-820";
        #endregion

        #region calibration handling
        /// <summary>
        /// Hardware type detection runs only after the base initialization has succeeded. A false
        /// result from the base skips every check and is passed back unchanged.
        /// </summary>
        public override bool PostSubcomponentsInit()
        {
            // The base call comes first because it sets _supportsLcsHw and the descriptor access
            // that ReadHwName needs.
            bool result = base.PostSubcomponentsInit();
            if (result)
            {
                // Without LCS firmware support the module cannot be used, so initialization fails
                // with an exception instead of returning false.
                if (!_supportsLcsHw)
                    throw new ComposableException("Firmware does not support LCS commands");

                string hwname = ReadHwName();
                // The comparison ignores case, so "bus" or "Lcs" match too. Any other name,
                // including an empty one, leads to the fallback stages.
                _isBus = string.Compare(hwname, "BUS", StringComparison.InvariantCultureIgnoreCase) == 0;
                _isLcs = string.Compare(hwname, "LCS", StringComparison.InvariantCultureIgnoreCase) == 0;
                if (!_isBus && !_isLcs)
                {
                    string key = CalibrationDataDefinitions.EntityPropertyName.ModuleType;
                    // The check tests the raw data key, but the value is read from
                    // CalibrationParameter. The unboxing cast to uint needs a boxed uint there.
                    if (IsCalibrationAvailable && _calibrationRawData.Contains(key))
                    {
                        uint moduletype = (uint)CalibrationParameter["Calib_ModuleType"].Value;
                        // Module type 0 or 1 means BUS and 2 means LCS. Any other value sets
                        // neither flag, so detection goes on to the SAP number.
                        _isBus = (moduletype == 0 || moduletype == 1);
                        _isLcs = moduletype == 2;
                    }
                    
                    if (!_isBus && !_isLcs)
                    {
                        // TrimStart removes every leading zero and dash. For example,
                        // "0002353-820" becomes "2353-820" and then matches _sapLcs.
                        string sapLayer1 = ReadSapNo().TrimStart('0', '-');
                        _isBus = string.Compare(sapLayer1, _sapBusMitOrdnungsfilter, StringComparison.InvariantCultureIgnoreCase) == 0 || string.Compare(sapLayer1, _sapBusOhneOrdnungsfilter, StringComparison.InvariantCultureIgnoreCase) == 0;
                        _isLcs = string.Compare(sapLayer1, _sapLcs, StringComparison.InvariantCultureIgnoreCase) == 0;
                        // If all three stages fail, no hardware type is known and initialization
                        // stops with an exception.
                        if (!_isBus && !_isLcs)
                            throw new Exceptions.NotInitializedException("No LCS or BUS hardware found");
                    }
                }
            }
            return result;
        }

        /// <summary>
        /// Loads the calibration data.
        /// </summary>
        protected override void LoadCalibrationData()
        {
            // The device is read only when no calibration data is loaded yet. Data that is already
            // present is kept and not read again.
            if (!IsCalibrationAvailable)
            {
                PropertyCollection rawData;
                // Any handshake other than DataRwReadWriteSuccess counts as a failure and raises
                // DataServiceException with this module's ID and name.
                if (_descriptorAndDevicePropertyHandling.ReadDeviceProperties(SolvoTia.Constants.DevicePropertyDefinitions.ServiceIds.CalibrationData, out rawData) != DataRwHandshake.DataRwReadWriteSuccess)
                    throw new Exceptions.DataServiceException(this.UniqueID,"Error loading calibration data (device properties)",this.Name);

                _calibrationRawData = rawData;
            }
            if (IsCalibrationAvailable)
            {
                // This step also runs when the data was already loaded, so the custom coefficient
                // and LCS string entries exist before any conversion indexes them.
                Check4SpecialCalibrationParameter(_calibrationRawData);
            }
        }

        /// <summary>
        /// Convert the calibration settings into raw data which can then be transferred to the LED device
        /// </summary>
        protected override void ConvertCalibrationParameterToRawCalibrationData()
        {
            // With no calibration data there is nothing to write into, so the method returns
            // before the base conversion runs.
            if (!(this.IsCalibrationAvailable))
                return;
            // The base conversion fills Coef0 to Coef4 first. Only after that can they be copied
            // into the custom slots below.
            base.ConvertCalibrationParameterToRawCalibrationData();

            // After every write-back the custom coefficients equal the standard ones. Any earlier
            // custom values are overwritten.
            _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef0_Custom].Value = _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef0].Value;
            _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef1_Custom].Value = _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef1].Value;
            _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef2_Custom].Value = _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef2].Value;
            _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef3_Custom].Value = _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef3].Value;
            _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef4_Custom].Value = _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef4].Value;

            // Each LCS parameter name maps to one raw entry. Parameters with other names are left
            // out here.
            foreach (CALREFEN.Common.IProperty item in this.CalibrationParameter)
            {
                if (item.Name.Equals("Calib_Lcs_ManufactoringDateModule"))
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ManufactoringDateModule].Value = item.Value;
                if (item.Name.Equals("Calib_Lcs_ProductNumberModule"))
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ProductNumberModule].Value = item.Value;
                if (item.Name.Equals("Calib_Lcs_ProductNumberSensorboard"))
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ProductNumberSensorboard].Value = item.Value;
                if (item.Name.Equals("Calib_Lcs_ManufactoringDateSensorboard"))
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ManufactoringDateSensorboard].Value = item.Value;
                if (item.Name.Equals("Calib_Lcs_HwRevisionModule"))
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.HwRevisionModule].Value = item.Value;
                if (item.Name.Equals("Calib_Lcs_HwRevisionSensorboard"))
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.HwRevisionSensorboard].Value = item.Value;
            }

            // Only BUS hardware aligns ModuleNumber. On LCS hardware, ModuleNumber keeps whatever
            // value the base conversion left.
            if (_isBus)
            {
                // in LCS com-eeprom device 28 not written -> so BUS module number not synchronized
                string moduleIdonSensorBoard = null;
                // Note the crossed names: moduleIdonSensorBoard takes Calib_ModuleSerial and
                // moduleSerial takes Calib_ElectronicBoardNumber.
                string moduleSerial = null;
                foreach (CALREFEN.Common.IProperty item in this.CalibrationParameter)
                {
                    if (item.Name.Equals("Calib_ModuleSerial"))
                        moduleIdonSensorBoard = item.Value.ToString();
                    else if (item.Name.Equals("Calib_ElectronicBoardNumber"))
                        moduleSerial = item.Value.ToString();
                }
                // Calib_ModuleSerial wins if it is neither empty nor "0". Otherwise the electronic
                // board number is used. For example, serial "0" with board number "1234" gives
                // ModuleNumber "1234". If both are unset, ModuleNumber is left unchanged.
                if (!string.IsNullOrEmpty(moduleIdonSensorBoard) && moduleIdonSensorBoard != "0")
                {
                    // BUS: align module serial <-> elel.bd. number
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ModuleNumber].Value = moduleIdonSensorBoard;
                }
                else if (!string.IsNullOrEmpty(moduleSerial) && moduleSerial != "0")
                {
                    _calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.ModuleNumber].Value = moduleSerial;
                }
            }
        }

        /// <summary>
        /// Converts the calibration raw data into the calibration settings
        /// </summary>
        protected override void ConvertRawCalibrationDataToCalibrationParameter()
        {
            // Without raw calibration data, the parameters stay as they are, including any
            // defaults.
            if (!(this.IsCalibrationAvailable))
                return;
            // The base converts the common entries first. The loop below then overrides or adds
            // the LCS-specific parameters.
            base.ConvertRawCalibrationDataToCalibrationParameter();

            foreach (CALREFEN.Common.IProperty item in _calibrationRawData)
            {
                // ModuleNumber feeds both Calib_ModuleSerial and Calib_ElectronicBoardNumber, so
                // after reading, the two parameters hold the same value.
                if (item.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.ModuleNumber))
                {
                    // Every value is stored as its string form. The indexer on
                    // CalibrationParameter expects these keys to exist, which
                    // SetDefaultCalibrationParameter ensures for the LCS entries.
                    this.CalibrationParameter["Calib_ModuleSerial"].Value = item.Value.ToString();
                    this.CalibrationParameter["Calib_ElectronicBoardNumber"].Value = this.CalibrationParameter["Calib_ModuleSerial"].Value;
                }
                if (item.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.ManufactoringDateModule))
                    this.CalibrationParameter["Calib_Lcs_ManufactoringDateModule"].Value = item.Value.ToString();
                if (item.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.ProductNumberModule))
                    this.CalibrationParameter["Calib_Lcs_ProductNumberModule"].Value = item.Value.ToString();
                if (item.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.ProductNumberSensorboard))
                    this.CalibrationParameter["Calib_Lcs_ProductNumberSensorboard"].Value = item.Value.ToString();
                if (item.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.ManufactoringDateSensorboard))
                    this.CalibrationParameter["Calib_Lcs_ManufactoringDateSensorboard"].Value = item.Value.ToString();
                if (item.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.HwRevisionModule))
                    this.CalibrationParameter["Calib_Lcs_HwRevisionModule"].Value = item.Value.ToString();
                if (item.Name.Equals(CalibrationDataDefinitions.EntityPropertyName.HwRevisionSensorboard))
                    this.CalibrationParameter["Calib_Lcs_HwRevisionSensorboard"].Value = item.Value.ToString();
            }
        }

        /// <summary>
        /// Gets the coefficients stored in the eeprom calibration data.
        /// </summary>
        /// <param name="fCoeff">The wavelength calibration coefficients as an array of double.</param>
        protected override void GetCalibCoeffsFromEep(out double[] fCoeff)
        {
            // Five zeros are the result when no calibration is loaded. Any coefficient whose key
            // is missing also stays zero.
            fCoeff = new double[] { 0, 0, 0, 0, 0 };

            if (!(this.IsCalibrationAvailable))
                return;

            // The flag chooses between the custom set and the standard set of keys. The two sets
            // are never mixed.
            if (this.UseCustomWavelengthCoefficients)
            {
                // The unboxing cast needs a boxed double. Entries added by
                // Check4SpecialCalibrationParameter use 0.0 or 1.0 to keep this true.
                if (this._calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef0_Custom))
                    fCoeff[0] = (double)this._calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef0_Custom].Value;
                if (this._calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef1_Custom))
                fCoeff[1] = (double)this._calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef1_Custom].Value;
                if (this._calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef2_Custom))
                    fCoeff[2] = (double)this._calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef2_Custom].Value;
                if (this._calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef3_Custom))
                    fCoeff[3] = (double)this._calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef3_Custom].Value;
                if (this._calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef4_Custom))
                    fCoeff[4] = (double)this._calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef4_Custom].Value;
            }
            else
            {
                // Standard coefficients come from the entries that the base conversion writes.
                if (this._calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef0))
                    fCoeff[0] = (double)this._calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef0].Value;
                if (this._calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef1))
                    fCoeff[1] = (double)this._calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef1].Value;
                if (this._calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef2))
                    fCoeff[2] = (double)this._calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef2].Value;
                if (this._calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef3))
                    fCoeff[3] = (double)this._calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef3].Value;
                if (this._calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef4))
                    fCoeff[4] = (double)this._calibrationRawData[CalibrationDataDefinitions.EntityPropertyName.Coef4].Value;
            }
        }

        /// <summary>
        /// add special Lcs calibration parameters
        /// </summary>
        /// <param name="calibrationRawData"></param>
        protected override void Check4SpecialCalibrationParameter(PropertyCollection calibrationRawData)
        {
            // The base entries are ensured first. After that, only missing LCS entries are added,
            // so values already read from the device are never overwritten.
            base.Check4SpecialCalibrationParameter(calibrationRawData);

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef0_Custom))
                calibrationRawData.Add(new CALREFEN.Common.Data.Property(CalibrationDataDefinitions.EntityPropertyName.Coef0_Custom, 0.0));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef1_Custom))
                calibrationRawData.Add(new CALREFEN.Common.Data.Property(CalibrationDataDefinitions.EntityPropertyName.Coef1_Custom, 1.0));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef2_Custom))
                calibrationRawData.Add(new CALREFEN.Common.Data.Property(CalibrationDataDefinitions.EntityPropertyName.Coef2_Custom, 0.0));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef3_Custom))
                calibrationRawData.Add(new CALREFEN.Common.Data.Property(CalibrationDataDefinitions.EntityPropertyName.Coef3_Custom, 0.0));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.Coef4_Custom))
                calibrationRawData.Add(new CALREFEN.Common.Data.Property(CalibrationDataDefinitions.EntityPropertyName.Coef4_Custom, 0.0));

            // The LCS metadata entries default to empty strings, typed as string.
            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.ManufactoringDateModule))
                calibrationRawData.Add(new CALREFEN.Common.Data.Property(CalibrationDataDefinitions.EntityPropertyName.ManufactoringDateModule, typeof(string), ""));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.ProductNumberModule))
                calibrationRawData.Add(new CALREFEN.Common.Data.Property(CalibrationDataDefinitions.EntityPropertyName.ProductNumberModule, typeof(string), ""));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.ProductNumberSensorboard))
                calibrationRawData.Add(new CALREFEN.Common.Data.Property(CalibrationDataDefinitions.EntityPropertyName.ProductNumberSensorboard, typeof(string), ""));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.HwRevisionSensorboard))
                calibrationRawData.Add(new CALREFEN.Common.Data.Property(CalibrationDataDefinitions.EntityPropertyName.HwRevisionSensorboard, typeof(string), ""));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.ManufactoringDateSensorboard))
                calibrationRawData.Add(new CALREFEN.Common.Data.Property(CalibrationDataDefinitions.EntityPropertyName.ManufactoringDateSensorboard, typeof(string), ""));

            if (!calibrationRawData.Contains(CalibrationDataDefinitions.EntityPropertyName.HwRevisionModule))
                calibrationRawData.Add(new CALREFEN.Common.Data.Property(CalibrationDataDefinitions.EntityPropertyName.HwRevisionModule, typeof(string), ""));
        }

        /// <summary>
        /// sets the default calibration parameter
        /// </summary>
        protected override void SetDefaultCalibrationParameter()
        {
            // Unlike Check4SpecialCalibrationParameter, this method resets values: Remove and then
            // Add replaces any existing parameter with the default.
            base.SetDefaultCalibrationParameter();

            string key = "Calib_Lcs_ManufactoringDateModule";
            this.CalibrationParameter.Remove(key);
            this.CalibrationParameter.Add(new CALREFEN.Common.Data.Property(key, typeof(string), ""));

            key = "Calib_Lcs_ProductNumberModule";
            this.CalibrationParameter.Remove(key);
            // Product numbers get a placeholder pattern, hardware revisions get "0", and
            // manufacturing dates stay empty.
            this.CalibrationParameter.Add(new CALREFEN.Common.Data.Property(key, typeof(string), "XXXXXX-XXXX-XXX"));

            key = "Calib_Lcs_ProductNumberSensorboard";
            this.CalibrationParameter.Remove(key);
            this.CalibrationParameter.Add(new CALREFEN.Common.Data.Property(key, typeof(string), "XXXXXX-XXXX-XXX"));

            key = "Calib_Lcs_HwRevisionSensorboard";
            this.CalibrationParameter.Remove(key);
            this.CalibrationParameter.Add(new CALREFEN.Common.Data.Property(key, typeof(string), "0"));

            key = "Calib_Lcs_ManufactoringDateSensorboard";
            this.CalibrationParameter.Remove(key);
            this.CalibrationParameter.Add(new CALREFEN.Common.Data.Property(key, typeof(string), ""));

            key = "Calib_Lcs_HwRevisionModule";
            this.CalibrationParameter.Remove(key);
            this.CalibrationParameter.Add(new CALREFEN.Common.Data.Property(key, typeof(string), "0"));

        }


        /// <summary>
        /// convert spectral sensitivity stored as spectrum aspect file as 
        /// fload byte array destined for a LinARLight device
        /// </summary>
        /// <param name="dataAsAspectFile">spectral sensitive data stored in an aspect file</param>
        /// <param name="label">Output: spectral sensitivity descriptor e.g. "Relative spectral sensitivity"</param>
        /// <returns></returns>
        protected byte[] ConvertSpectralSensitivityToFloatBytes(NamedByteData dataAsAspectFile, out string label)
        {
            // The label is set first so it is always assigned, even on the early return.
            label = "";
            // Missing or empty aspect data yields null instead of an exception.
            if (!NamedByteData.HasData(dataAsAspectFile))
            {
                return null;
            }
            var sensitivityData = new MemoryStream(dataAsAspectFile.Data);
            AspectMetaData metadata;
            // The aspect stream is parsed into sensitivity weights. The metadata is received but
            // not used afterwards.
            var weight = sensitivityData.LoadFromAspectStream(out metadata);
            
            // The weights are tied to this module's WavelengthArray. With normalization turned
            // off, the stored values keep their original scale.
            var info = new SpectralSensitivityInfo(
                this.WavelengthArray,
                weight,
                false);//no normalize
            label = info.Label;
            // The weights are packed as single-precision float bytes, which is the layout that
            // FloatBytesToDoubleArray reads back.
            return CALREFEN.Common.Utility.AspectParser.GetFloatBytes(info.Weight);
        }

        /// <summary>
        /// convert a Float byte array to a double array
        /// </summary>
        /// <param name="src">byte array to convert</param>
        /// <returns></returns>
        public static double[] FloatBytesToDoubleArray(byte[] src)
        {
            // Each value takes sizeof(float), which is 4 bytes. A null array throws when its
            // Length is read.
            int floatByValue = sizeof(float);
            // Integer division drops any incomplete trailing group. For example, 10 bytes give 2
            // values and the last 2 bytes are ignored.
            double[] dest = new double[src.Length / floatByValue];
            int j = 0;
            for (int i = 0; i < dest.Length; i++)
            {
                // BitConverter reads in the machine's byte order, so the bytes must use the same
                // order as GetFloatBytes produced. Each float is widened to double.
                dest[i] = BitConverter.ToSingle(src, j);
                j += floatByValue;
            }
            return dest;
        }

        /// <summary>
        /// convert float byte data of a spectral sensitivity as stored on a LinARLight device
        /// </summary>
        /// <param name="floatBytes">byte array of relative spectral sensitivity stored 
        /// as float values in a LinARLight device</param>
        /// <param name="label">e.g. "Relative spectral sensitivity"</param>
        /// <returns></returns>
        protected NamedByteData ConvertFloatBytesToSpectralSensitivity(byte[] floatBytes, string label)
        {
            // Null or empty input gives null, which matches the empty-data result of
            // ConvertSpectralSensitivityToFloatBytes.
            if (floatBytes == null || floatBytes.Length == 0)
            {
                return null;
            }

            double[] doubleValues = FloatBytesToDoubleArray(floatBytes);

            // The decoded values are paired with WavelengthArray. The spectrum type comes from the
            // label, so passing back the label from the forward conversion restores the original
            // type.
            var sensitiveDataSpectrum = new Spectrum(this.WavelengthArray, doubleValues)
            {
                Type = SpectrumExtensions.GetLabelType(label)
            };

            // The result is always named "Spectral sensitivity", whatever label was passed in.
            return sensitiveDataSpectrum.SaveAsAspectNamedByteData("Spectral sensitivity");
        }


        #endregion

    }

}
