/*
 * Drives a digital input channel on a DIO device reached through a linked spectrometer frame,
 * sending reused command objects through the frame's ExecuteCmd. PostSubcomponentsInit must run
 * first. It derives the device id and sizes the bit buffer. It then reads a feature mask that
 * switches on reading all inputs at once, impulse counting and triggering, writes each bit's
 * function to the hardware and reads the current inputs. OnReading repeats that read into the
 * shared _bitState buffer, while GetInputCounter and Reset use the counter command only when the
 * feature mask allowed it.
 */
using System;
using System.Linq;
using CALREFEN.Driver.Core;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.DIO;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.Garmerio;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.SpectrometerManagement;
using CALREFEN.Driver.Spectrometer.Centaurus.Frames;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Composables;
using CALREFEN.Babel;
using System.Xml.Serialization;
using CALREFEN.Common.Utility;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.DigitalInputChannel, "Cen Digital In")]   
    public class CenSpectrometerDigIn : DigitalInputChannelBase, IMultifunctionalDigitalInputChannel
    {
       /// <summary>
       /// These command objects live for the whole instance; DeviceId keeps all of them addressed
       /// to one device, while Channel, IsSetCmd and MaxRetryCount carry over between calls, so
       /// each method sets what it needs before executing.
       /// </summary>
       private readonly DioGetInputCmd _diginCmd = new DioGetInputCmd();
       private readonly DioInputConfigCmd _diginCfgCmd = new DioInputConfigCmd();
       private readonly DioGetFpgaVersionCmd _dioGetFpgaVersionCmd = new DioGetFpgaVersionCmd();
       private readonly GetFeatureCmd _getFeatureCmd = new GetFeatureCmd();
       private readonly DioInputCounterCmd _dioInputCounterCmd = new DioInputCounterCmd();


        /// <summary>
        /// Readout input bits.
        /// </summary>
        private bool[] _bitState;
        /// <summary>
        /// CZAN can DeviceId for DIO device.
        /// </summary>
        private byte _deviceId;
        /// <summary>
        /// Can read all DIO in one command.
        /// </summary>
        private bool _supportsReadWriteAllDio;
        /// <summary>
        /// Supports impulse counting
        /// </summary>
        private bool _supportsInputCounter;
        /// <summary>
        /// Supports Trigger
        /// </summary>
        private bool _supportsTrigger;

        /// <summary>
        /// Added to IndexOffset in PostSubcomponentsInit to form the device id; with the default
        /// offset 0, Index 2 gives device id 2, which GetInputCounter and Reset treat as the case
        /// allowing channels up to 7.
        /// </summary>
        [Property("index", "Index", "Hardware Reference", "Index of DI", 2U, AvailableValues = new object[]
		{
			1U,
			2U,
			3U,
			4U
		}, EditorType = CALREFEN.Common.Constants.EditorType.ComboBox)]
        public uint Index { get; set; }

        [Property("indexOffset", "Index offset", "Hardware Reference", "Offset for DI index", 0U, IsVisible = false)]
        public uint IndexOffset { get; set; }

        /// <summary>
        /// Picks the first linked frame of type CenSpectrometerFrame, the type providing
        /// SupportsGetFeatureCommand and SetBitConfiguration; with no such frame linked this yields
        /// null and any call made through Frame throws a NullReferenceException.
        /// </summary>
        private CenSpectrometerFrame Frame
        {
            get
            {
                return Frames.OfType<CenSpectrometerFrame>().FirstOrDefault();
            }
        }

        [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "Cen Spectrometer Frame" }, 0, 1, 1)]
        public IComposableCollection<ICenFrame> Frames { get; set; }

        /// <summary>
        /// Sizes _bitState and therefore Length; bits past index 3 have no BitFunction property, so
        /// GetBitFunctionConfiguration reports BitFunction.Normal for them.
        /// </summary>
        [Property("bitarraylength", "No. Of Bits", "Hardware Reference", "Number of bits exposed", (uint)4, 1U, 8U)]
        public uint BitArrayLength { get; set; }

        /// <summary>
        /// In SetBitFunctionConfigurationInternal, true sends polarity 1 for normal bits and swaps
        /// which of StartEdge and StopEdge is sent for trigger bits.
        /// </summary>
        [Property("IsHighActive", "High active", "Hardware Reference", "Polarity", false)]
        public bool IsHighActive { get; set; }

        /// <summary>
        /// The functions of bits 0 to 3, read through GetBitFunctionConfiguration; SetConfig
        /// refuses ImpulseCounting or trigger functions when the feature mask lacks them.
        /// </summary>
        [Property("ModeDI0", "DigitalInMode.DI0", "Hardware Reference", "DigitalInMode.Description", BitFunction.Normal, SortOrder = 1000)]
        public BitFunction BitFunction0 { get; set; }

        [Property("ModeDI1", "DigitalInMode.DI1", "Hardware Reference", "DigitalInMode.Description", BitFunction.Normal, SortOrder = 1001)]
        public BitFunction BitFunction1 { get; set; }

        [Property("ModeDI2", "DigitalInMode.DI2", "Hardware Reference", "DigitalInMode.Description", BitFunction.Normal, SortOrder = 1002)]
        public BitFunction BitFunction2 { get; set; }

        [Property("ModeDI3", "DigitalInMode.DI3", "Hardware Reference", "DigitalInMode.Description", BitFunction.Normal, SortOrder = 1003)]
        public BitFunction BitFunction3 { get; set; }

        /// <summary>
        /// Gets or sets the trigger start edge.
        /// </summary>
        [Property("TriggerEdgeStart", "DigitalInMode.TriggerEdgeStart", "Trigger", "DigitalInMode.TriggerEdgeDescription", TriggerEdge.Raising, SortOrder = 1003, EditorType = CALREFEN.Common.Constants.EditorType.ComboBox, AvailableValues = new object[] { TriggerEdge.Raising, TriggerEdge.Falling })]
        public TriggerEdge StartEdge { get; set; }

        /// <summary>
        /// Gets or sets the trigger stop edge.
        /// </summary>
        [Property("TriggerEdgeStop", "DigitalInMode.TriggerEdgeStop", "Trigger", "DigitalInMode.TriggerEdgeDescription", TriggerEdge.Falling, SortOrder = 1004, EditorType = CALREFEN.Common.Constants.EditorType.ComboBox, AvailableValues = new object[] { TriggerEdge.Raising, TriggerEdge.Falling })]
        public TriggerEdge StopEdge { get; set; }


        /// <summary>
        /// CAN device id of the DIO device, set on all commands.
        /// </summary>
        public byte DeviceId
        {
            get { return _deviceId; }
            set
            {
                // Copies the id into every command object, so later ExecuteCmd calls address this
                // device.
                _deviceId = value;
                _diginCmd.DeviceId = _deviceId;
                _diginCfgCmd.DeviceId = _deviceId;
                _dioGetFpgaVersionCmd.DeviceId = _deviceId;
                _getFeatureCmd.DeviceId = _deviceId;
                _dioInputCounterCmd.DeviceId = _deviceId;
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

        /// <summary>
        /// Check for optional sub-configurations and read access to hardware.
        /// </summary>
        /// <returns>
        /// <c>True</c> if component is properly set up.
        /// </returns>
        public override bool PostSubcomponentsInit()
        {
            // The flags are cleared first, so a failed or skipped feature query leaves every
            // optional path off and GetAlreadySetValues falls back to per-channel reads.
            _supportsReadWriteAllDio = false;
            _supportsInputCounter = false;
            _supportsTrigger = false;

            bool bOK = base.PostSubcomponentsInit();

            if (bOK)
            {
                // Example: IndexOffset 0 and Index 2 give device id 2; the sum is cast to byte.
                DeviceId = (byte)(IndexOffset + Index);
                // Allocated only here, so OnReading and GetAlreadySetValues depend on this
                // initialization having run.
                _bitState = new bool[BitArrayLength];
                // Any exception from the feature query is swallowed and leaves the three flags
                // false, so the channel still initializes using per-channel reads.
                try
                {
                    _getFeatureCmd.MaxRetryCount = 3;
                    if (Frame.SupportsGetFeatureCommand && Frame.ExecuteCmd(_getFeatureCmd))
                    {
                        // Mask bit 0x0010 enables the single-command read, 0x1000 impulse counting
                        // and 0x2000 trigger functions; example: a mask of 0x1010 turns on the
                        // single-command read and counting but not triggering.
                        _supportsReadWriteAllDio = (_getFeatureCmd.FeatureSetBitMask & 0x0010u) != 0;
                        _supportsInputCounter = (_getFeatureCmd.FeatureSetBitMask & 0x1000u) != 0;
                        _supportsTrigger = (_getFeatureCmd.FeatureSetBitMask & 0x2000u) != 0;
                    }
                }
                catch (Exception)
                {
                }

                // The result of SetConfig replaces bOK; SetConfig also throws
                // NotInitializedException directly when a configured function needs a feature the
                // device lacks.
                bOK = SetConfig();

                // Runs even if SetConfig returned false, but then the single-command branch skips
                // its command and the per-channel loop never starts, so _bitState stays all false.
                GetAlreadySetValues(ref bOK);
            }

            // Failure is reported by the exception below; the return value is true whenever
            // execution gets past it.
            IsInitialized = bOK;

            if (!bOK)
                throw new NotInitializedException(UniqueID, "Error accessing digital input channel".Localize(), Name);

            return true;

        }

        private bool IsTriggered(BitFunction bit)
        {
            // Relies on enum order: every BitFunction value from StartTrigger through
            // StartStopTrigger counts as a trigger function.
            return bit >= BitFunction.StartTrigger && bit <= BitFunction.StartStopTrigger;
        }

        /// <summary>
        /// Configure channels in hardware.
        /// </summary>
        /// <returns>
        /// <c>True</c> on success.
        /// </returns>
        private bool SetConfig()
        {  
            // All four properties are checked regardless of BitArrayLength, so a function set on a
            // bit beyond the exposed length still requires the feature.
            if (BitFunction0 == BitFunction.ImpulseCounting || BitFunction1 == BitFunction.ImpulseCounting || BitFunction2 == BitFunction.ImpulseCounting || BitFunction3 == BitFunction.ImpulseCounting )
            {
                if (!_supportsInputCounter)
                    throw new NotInitializedException(UniqueID, "Impulse counting not supported", Name);
            }

            if (IsTriggered(BitFunction0) || IsTriggered(BitFunction1) || IsTriggered(BitFunction2) || IsTriggered(BitFunction3))
            {
                if (!_supportsTrigger)
                    throw new NotInitializedException(UniqueID, "Triggering not supported", Name);
            }

            // Bit functions are written only when impulse counting is supported; otherwise nothing
            // is sent and the method returns true. The loop stops at the first channel that fails.
            bool bRet = true;
            if (_supportsInputCounter)
            {
                for (uint i = 0; bRet && i < _bitState.Length; i++)
                    bRet = SetBitFunctionConfigurationInternal(i);
            }

            return bRet;
        }

        /// <summary> 
        /// Called when composable needs to read data from hardware.
        /// </summary> 
        protected override DigitalChannelData OnReading()
        {
            // Starts true so GetAlreadySetValues actually sends its commands; a false result can
            // leave _bitState partly refreshed.
            bool bRet = true;

            GetAlreadySetValues(ref bRet);

            if (!bRet)
                throw new DataServiceException(UniqueID, "error reading digital input", Name);

            // The array passed on is the _bitState field itself, which the next read refills in
            // place.
            return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, new DigitalArgument(_bitState));
        }

        /// <summary>
        /// Read impulse counter.
        /// </summary>
        /// <param name="channel">Index of digital input channel.</param>
        /// <returns>Number of counted imulses.</returns>
        public uint GetInputCounter(int channel)
        {
            // Without counter support this returns 0 counts instead of throwing.
            if (!_supportsInputCounter)
                return 0;

            // The allowed channel range depends on the device id. For id 1 the upper limit is the
            // smaller of BitArrayLength-1 and 1. For id 2 it is the smaller of BitArrayLength-1
            // and 7, so id 2 with four bits accepts channels 0 to 3. Any other id throws.
            if (_deviceId == 1)
            {
                //Filigran
                if (channel < 0 || channel > System.Math.Min(BitArrayLength - 1, 1))
                    throw new ArgumentOutOfRangeException("channel");
            }
            else if (_deviceId == 2)
            {
                //Superlink
                if (channel < 0 || channel > System.Math.Min(BitArrayLength - 1, 7))
                    throw new ArgumentOutOfRangeException("channel");
            }
            else
                throw new ArgumentOutOfRangeException("DeviceId");

            
            // IsSetCmd false makes the shared counter command a read; Reset uses the same object
            // with IsSetCmd true, so the flag is set on every call.
            _dioInputCounterCmd.MaxRetryCount = 3;
            _dioInputCounterCmd.IsSetCmd = false;
            _dioInputCounterCmd.Channel = (byte)channel;
            if ( Frame.ExecuteCmd(_dioInputCounterCmd))
            {
                return _dioInputCounterCmd.Counter;
            }
            // A failed command also returns 0, the same as zero counted impulses.
            return 0;
        }
      
        

        /// <summary>
        /// Read readback values.
        /// </summary>
        /// <param name="bRet">Fills read back values in member array.</param>
        protected void GetAlreadySetValues(ref bool bRet)
        {
            // Either branch leaves bRet false after a failed command; callers decide whether that
            // throws.
            _diginCmd.MaxRetryCount = 3;
            if (_supportsReadWriteAllDio)
            {
                // Single-command path: one read returns all inputs as bits of Value, unpacked
                // lowest bit first; example: Value 0x0005 with four bits gives [true, false, true,
                // false].
                _diginCmd.Channel = 0xff;
                // The command is not sent at all when bRet is already false on entry.
                bRet = bRet && Frame.ExecuteCmd(_diginCmd);
                if (bRet)
                {
                    short mask = 0x01;
                    for (short j = 0; j < _bitState.Length; j++)
                    {
                        _bitState[j] = (_diginCmd.Value & mask) != 0;
                        mask <<= 1;
                    }
                }
            }
            else
            {
                // Fallback path: one command per channel, stopping at the first failure; any
                // nonzero Value counts as set.
                for (int i = 0; bRet && i < _bitState.Length; i++)
                {
                    _diginCmd.Channel = (byte)i;
                    bRet = Frame.ExecuteCmd(_diginCmd);
                    if (bRet)
                    {
                        _bitState[i] = _diginCmd.Value != 0;
                    }
                }
            }
        }

        /// <summary>
        /// Write the logic version of the DIO device to the ini file.
        /// </summary>
        /// <param name="ini">Ini file.</param>
        /// <param name="section">Section to write to.</param>
        public override void WriteHardwareInfoToIni(CALREFEN.Common.IIniFileWrapper ini, string section)
        {
           
            // The key is skipped when the version read fails; each part is formatted as four
            // uppercase hex digits, so major 1 and minor 0x2A give "0001.002A".
            _dioGetFpgaVersionCmd.MaxRetryCount = 3;
            if (Frame.ExecuteCmd(_dioGetFpgaVersionCmd))
                ini.WriteIniValue(section, "Logic-version", string.Format("{0:X4}.{1:X4}",
                    _dioGetFpgaVersionCmd.MajorVersion, _dioGetFpgaVersionCmd.MinorVersion));
            
        }

        /// <summary>
        /// Advertise connection between hardware component (composable) to other hardware components and check for connection.
        /// If any error occurs an exception is thrown.
        /// </summary>
        /// <param name="composable">Composable that have to be known.</param>
        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            // Only other digital inputs on the same frame are passed on to the shared DIO check;
            // other composables are ignored.
            if (composable is CenSpectrometerDigIn)
            {
                //only check if spectrometer is the same
                if (Frame != ((CenSpectrometerDigIn)composable).Frame)
                    return;
                AdvertiseAndCheckInternalDio(composable);
            }
        }

       
        /// <summary>
        /// Get channel configuration.
        /// </summary>
        /// <param name="channel">Digital input channel (0..3).</param>
        /// <returns>The configuration of the channels bit.</returns>
        public BitFunctionConfiguration GetBitFunctionConfiguration(uint channel)
        {
            // Channels outside 0 to 3 fall through the switch and get BitFunction.Normal.
            BitFunction function = BitFunction.Normal;
            switch (channel)
            {
                case 0: function = BitFunction0;
                        break;
                case 1: function = BitFunction1;
                        break;
                case 2: function = BitFunction2;
                        break;
                case 3: function = BitFunction3;
                        break;
            }

            BitFunctionConfiguration bfc = new BitFunctionConfiguration();
            bfc.ChannelIndex = channel;
            bfc.Function = function;
            return bfc;
        }

        /// <summary>
        /// Internal procedure for setting a channels configuration.
        /// </summary>
        /// <param name="channel">Digital input channel (0..3).</param>
        private bool SetBitFunctionConfigurationInternal(uint channel)
        {
            // The current configuration is read first with three retries; only if that succeeds
            // are TypeReg and PolReg replaced and the same command object written back.
            _diginCfgCmd.Channel = (byte)channel;
            _diginCfgCmd.IsSetCmd = false;
            _diginCfgCmd.MaxRetryCount = 3;
            bool bRet = Frame.ExecuteCmd(_diginCfgCmd);

            if (bRet)
            {
                BitFunction function = GetBitFunctionConfiguration(channel).Function;
                // The numeric value of the enum is sent as the type register.
                _diginCfgCmd.TypeReg = (ushort)function;

                // With IsHighActive the edges are swapped: a start trigger is sent StopEdge and a
                // stop trigger StartEdge. Example: with the default Raising start and Falling stop
                // and high active, a start trigger is sent Falling's value.
                if (function == BitFunction.StartTrigger || function == BitFunction.StartStopTrigger)
                {
                    _diginCfgCmd.PolReg = IsHighActive ? (ushort)StopEdge : (ushort)StartEdge;
                }
                else if (function == BitFunction.StopTrigger)
                {
                    _diginCfgCmd.PolReg = IsHighActive ? (ushort)StartEdge : (ushort)StopEdge;
                }
                else
                {
                    // Functions other than triggers get polarity 1 when high active, otherwise 0.
                    _diginCfgCmd.PolReg = IsHighActive ? (ushort)1 : (ushort)0;
                }
                
                _diginCfgCmd.IsSetCmd = true;
                // The write is sent without retries, unlike the read before it.
                _diginCfgCmd.MaxRetryCount = 0;
                bRet = Frame.ExecuteCmd(_diginCfgCmd);
            }

            // The frame is told the configured function even when the hardware read or write
            // failed.
            Frame.SetBitConfiguration(channel, GetBitFunctionConfiguration(channel).Function);
            return bRet;
        }

        /// <summary>
        /// Reset impulser counter to given value.
        /// </summary>
        /// <param name="channel">Digital input channel.</param>
        /// <param name="value">Reset value</param>
        /// <returns></returns>
        public bool Reset(uint channel, uint value)
        {
            // Without counter support the reset counts as done and returns true.
            if (!_supportsInputCounter)
                return true;

            // Limits here are fixed: id 1 accepts channels 0 to 1 and id 2 accepts 0 to 7,
            // independent of BitArrayLength; other ids throw.
            if (_deviceId == 1)
            {
                //Filigran
                if (channel > 1)
                    throw new ArgumentOutOfRangeException("channel");
            }
            else if (_deviceId == 2)
            {
                //Superlink
                if (channel > 7)
                    throw new ArgumentOutOfRangeException("channel");
            }
            else
                throw new ArgumentOutOfRangeException("DeviceId");

        
            _dioInputCounterCmd.MaxRetryCount = 3;
            _dioInputCounterCmd.IsSetCmd = true;
            _dioInputCounterCmd.Counter = value;
            _dioInputCounterCmd.Channel = (byte)channel;
            return Frame.ExecuteCmd(_dioInputCounterCmd);
        }
    }
    /// <summary>
    /// Bit Function configuration 
    /// </summary>
    [Serializable]
    public class BitFunctionConfiguration
    {
        /// <summary>
        /// Serialized as XML elements named ChannelIndex and Function; GetBitFunctionConfiguration
        /// fills both.
        /// </summary>
        [XmlElement(ElementName = "ChannelIndex")]
        public uint ChannelIndex { get; set; }
        [XmlElement(ElementName = "Function")]
        public BitFunction Function { get; set; }
    }
 }
