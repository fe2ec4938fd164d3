/*
 * Drives a digital output channel on a DIO device through the first linked frame, using reused
 * command objects addressed by the derived device id. PostSubcomponentsInit must run first. It
 * writes each bit's type and polarity, checks whether all outputs can be accessed in one command,
 * reads back the current outputs and then applies the base class's default states. OnWriting and
 * OnReading share the _bitState buffer. In single-command mode they also share the _lastSetMask
 * word, which lets a partial write keep the bits it does not touch.
 */
using CALREFEN.Driver.Core;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DIO;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Composables;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;
using System;
using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.DigitalOutputChannel, "Cen Digital Out")]   
    public class CenSpectrometerDigOut : DigitalOutputChannelBase
    {
       /// <summary>
       /// Used for both reading (IsSetCmd false) and writing (IsSetCmd true); the flag and retry
       /// count carry over between calls, so each method sets them before executing.
       /// </summary>
       private readonly DioOutputCmd _digoutCmd = new DioOutputCmd();
        private readonly DioOutputConfigCmd _digoutCfgCmd = new DioOutputConfigCmd();
        private readonly DioGetFpgaVersionCmd _dioGetFpgaVersionCmd = new DioGetFpgaVersionCmd();
        private readonly GetFeatureCmd _getFeatureCmd = new GetFeatureCmd();


        /// <summary>
        /// Readout output bits.
        /// </summary>
        private bool[] _bitState;
        /// <summary>
        /// CZAN can DeviceId for DIO device.
        /// </summary>
        private byte _deviceId;
        /// <summary>
        /// Is output permanent or dynamic.
        /// </summary>
        private bool _isDynamic;
        /// <summary>
        /// Can read all DIO in one command.
        /// </summary>
        private bool _supportsReadWriteAllDio;
        /// <summary>
        /// Last set mask of output bits.
        /// </summary>
        private ushort _lastSetMask;

        /// <summary>
        /// Returns the first linked frame, or null when none is linked.
        /// </summary>
        private ICenFrame Frame
        {
            get
            {
                return Frames.FirstOrDefault();
            }
        }

        /// <summary>
        /// Spectrometer instance (for filigran and superlink).
        /// </summary>
        public byte DeviceId
        {
            get { return _deviceId; }
            set
            {
                // Keeps all command objects addressed to the same device.
                _deviceId = value;
                _digoutCmd.DeviceId = _deviceId;
                _digoutCfgCmd.DeviceId = _deviceId;
                _dioGetFpgaVersionCmd.DeviceId = _deviceId;
                _getFeatureCmd.DeviceId = _deviceId;
            }
        }

        /// <summary>
        /// Length (number of bits) of the channel.
        /// </summary>
        /// <returns>
        /// Length of channel.
        /// </returns>
        public override int Length
        {
            get { return (int)BitArrayLength; }
        }
        [Property("index", "Index", "Hardware Reference", "Index of DO", 2U, AvailableValues = new object[]
		{
			1U,
			2U,
			3U,
			4U
		}, EditorType = CALREFEN.Common.Constants.EditorType.ComboBox)]
        public uint Index { get; set; }

        [Property("indexOffset", "Index offset", "Hardware Reference", "Offset for DO index", 0U, IsVisible = false)]
        public uint IndexOffset { get; set; }

        [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "Cen Spectrometer Frame" }, 0, 1, 1)]
        public IComposableCollection<ICenFrame> Frames { get; set; }

        [Property("bitarraylength", "No. Of Bits", "Hardware Reference", "Number of bits exposed", (uint)4, 1U, 8U)]
        public uint BitArrayLength { get; set; }

        [Property("IsHighActive", "High active", "Hardware Reference", "Polarity", false)]
        public bool IsHighActive { get; set; }
        /// <summary>
        /// Check for optional sub-configurations and read access to hardware.
        /// </summary>
        /// <returns>
        /// <c>True</c> if component is properly set up.
        /// </returns>
        public override bool PostSubcomponentsInit()
        {
            // The base initialization runs before the flags are reset; _lastSetMask stays 0 until
            // GetAlreadySetValues reads the hardware.
            bool bOK = base.PostSubcomponentsInit();
            _supportsReadWriteAllDio = false;
            _lastSetMask = 0;
            if (bOK)
            {
                // Example: Index 2 with offset 0 gives device id 2.
                DeviceId = (byte)(IndexOffset + Index);
                _bitState = new bool[BitArrayLength];
                // Always false at this point, so every output is configured with type register 0.
                _isDynamic = false;
                // Each channel's output configuration is read, then written back with new
                // registers; the loop stops at the first failed command.
                for (int i = 0; bOK && i < _bitState.Length; i++)
                {
                    _digoutCfgCmd.IsSetCmd = false;
                    _digoutCfgCmd.MaxRetryCount = 3;
                    _digoutCfgCmd.Channel = (byte) i;
                    bOK = Frame.ExecuteCmd(_digoutCfgCmd);

                    if (bOK)
                    {
                        _digoutCfgCmd.IsSetCmd = true;
                        // The configuration write is sent without retries.
                        _digoutCfgCmd.MaxRetryCount = 0;
                        _digoutCfgCmd.TypeReg = _isDynamic ? (ushort)1 : (ushort)0;
                        _digoutCfgCmd.PolReg = IsHighActive ? (ushort)1 : (ushort)0;
                        bOK = Frame.ExecuteCmd(_digoutCfgCmd);
                    }

                }

                // Exceptions from the feature query are swallowed and leave per-channel access in
                // use; the query runs even after a configuration failure, but bOK keeps the
                // earlier result.
                try
                {
                    _getFeatureCmd.MaxRetryCount = 3;
                    if (Frame.SupportsGetFeatureCommand && Frame.ExecuteCmd(_getFeatureCmd))
                    {
                        _supportsReadWriteAllDio = (_getFeatureCmd.FeatureSetBitMask & 0x0010u) != 0;
                    }
                }
                catch (Exception)
                {
                }
                // The initial readback fills _bitState and, in single-command mode, _lastSetMask.
                if (bOK)
                    GetAlreadySetValues(ref bOK);

            }

            IsInitialized = bOK;

            // After a failure the exception also stops the default states from being applied.
            if (!bOK)
                throw new NotInitializedException(UniqueID, "Error accessing digital output channel".Localize(), Name);

            // Runs only after successful configuration and readback.
            SetDigitalOutputChannelsDefaultStates();
            return true;

        }

        /// <summary> 
        /// Called when composable needs to read data from hardware.
        /// </summary> 
        protected override DigitalChannelData OnReading()
        {
            // The read result is ignored, so after a failed read this returns whatever _bitState
            // held before, without an exception.
            bool bRet = true;

            GetAlreadySetValues(ref bRet);

            return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, new DigitalArgument(_bitState));
        }

        /// <summary>
        /// Write value to hardware.
        /// </summary>
        /// <param name="data">Digital data.</param>
        protected override void OnWriting(DigitalArgument data)
        {
            // Both length checks run before any hardware access; Mask selects which bits are
            // written.
            if (data.Value.Length != data.Mask.Length)
                throw new DataServiceException(UniqueID, "Wrong mask length for writing digital output", Name);

            if (data.Value.Length != _bitState.Length)
                throw new DataServiceException(UniqueID, "Wrong data length for writing digital output", Name);
            
            bool bRet = true;

            _digoutCmd.IsSetCmd = true;
            _digoutCmd.MaxRetryCount = 0;
            if (_supportsReadWriteAllDio)
            {
                // Single-command path: starts from _lastSetMask, sets or clears only the masked
                // bits and sends the whole word at once. Example: last mask 0x0003, Mask [true,
                // false, true, false] and Value [false, any, true, any] clear bit 0 and set bit 2,
                // sending 0x0006.
                ushort mask = 0x01;
                _digoutCmd.Value = _lastSetMask;
                for (short j = 0; j < _bitState.Length; j++)
                {
                    if (data.Mask[j])
                    {
                        if (data.Value[j])
                        {
                            _digoutCmd.Value |= mask;
                        }
                        else
                        {
                            // The clear is computed in int arithmetic, so it is cut back to 16
                            // bits before converting to ushort.
                            _digoutCmd.Value =
                                Convert.ToUInt16((_digoutCmd.Value & ~(mask)) & 0xffff);
                        }

                        _bitState[j] = data.Value[j];
                    }
                    mask <<= 1;
                }

                // _bitState and _lastSetMask are updated before the command is sent, so they hold
                // the requested state even when the send fails and the exception below is thrown.
                _lastSetMask = _digoutCmd.Value;
                _digoutCmd.Channel = 0xff;
                bRet = Frame.ExecuteCmd(_digoutCmd);
            }
            else
            {
                // Per-channel path: writes only masked bits, one command each, and stops at the
                // first failure; bits written before that remain set.
                for (int i = 0; bRet && i < _bitState.Length; i++)
                {
                    if (data.Mask[i])
                    {
                        _digoutCmd.Channel = (byte)i;
                        _digoutCmd.Value = data.Value[i] ? (ushort)1 : (ushort)0;
                        bRet = Frame.ExecuteCmd(_digoutCmd);

                        if (bRet)
                        {
                            _bitState[i] = data.Value[i];
                        }
                    }
                }
            }
            if (!bRet)
                throw new DataServiceException(UniqueID, "error writing digital output", Name);
        }


        protected void GetAlreadySetValues(ref bool bRet)
        {
            // Read mode with three retries, while writes in OnWriting use none.
            _digoutCmd.IsSetCmd = false;
            _digoutCmd.MaxRetryCount = 3;

            // One read fills all bits, lowest bit first, and refreshes _lastSetMask so later
            // partial writes start from the hardware state.
            if (_supportsReadWriteAllDio)
            {
                _digoutCmd.Channel = 0xff;
                // This overwrites bRet regardless of its incoming value.
                bRet = Frame.ExecuteCmd(_digoutCmd);
                if (bRet)
                {
                    short mask = 0x01;
                    for (short j = 0; j < _bitState.Length; j++)
                    {
                        _bitState[j] = (_digoutCmd.Value & mask) != 0;
                        mask <<= 1;
                    }
                    _lastSetMask = _digoutCmd.Value;
                }
            }
            else
            {
                // Per-channel readback; any nonzero Value counts as set.
                for (int i = 0; bRet && i < _bitState.Length; i++)
                {

                    _digoutCmd.Channel = (byte)i;
                    bRet = Frame.ExecuteCmd(_digoutCmd);
                    if (bRet)
                    {
                        _bitState[i] = _digoutCmd.Value != 0;
                    }
                }
            }
        }

        /// <summary>
        /// Advertise connection between hardware component (composable) to other hardware components and check for connection.
        /// If any error occurs an exception is thrown.
        /// </summary>
        /// <param name="composable">Composable that have to be known.</param>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            // Only outputs on the same frame are passed on to the shared DIO check.
            if (composable is CenSpectrometerDigOut)
            {
                //only check if spectrometer is the same
                if (Frame != ((CenSpectrometerDigOut)composable).Frame)
                    return;
                AdvertiseAndCheckInternalDio(composable);
            }
        }

        /// <summary>
        /// Write the logic version of the DIO device to the ini file.
        /// </summary>
        /// <param name="ini">Ini file.</param>
        /// <param name="section">Section to write to.</param>
        public override void WriteHardwareInfoToIni(CALREFEN.Common.IIniFileWrapper ini, string section)
        {
           
            // When the version read fails the key is skipped; each part is formatted as four hex
            // digits, for example "0001.002A".
            _dioGetFpgaVersionCmd.MaxRetryCount = 3;
            if (Frame.ExecuteCmd(_dioGetFpgaVersionCmd))
                ini.WriteIniValue(section, "Logic-version", string.Format("{0:X4}.{1:X4}",
                    _dioGetFpgaVersionCmd.MajorVersion, _dioGetFpgaVersionCmd.MinorVersion));
            
        }
    }
 }
