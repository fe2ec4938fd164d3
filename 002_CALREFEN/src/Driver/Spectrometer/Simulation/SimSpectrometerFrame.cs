/*
 * Simulated spectrometer frame that ties its sibling simulated channels together. It holds the
 * bits last written by a digital output, which digital inputs and the file writer read, and a
 * numeric value shared by analog channels. It also keeps the per-channel bit functions sent by
 * digital inputs and computes impulse counters from the time elapsed since initialization or the
 * last reset. Flash lamp trigger calls are accepted but have no effect. The device profile is kept
 * as a calibration parameter created in the constructor.
 */
using System;
using System.Linq;
using System.Collections.Generic;
using System.ServiceModel;

using CALREFEN.Driver.Core;

using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;

using CALREFEN.Common.Data;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Spectrometer.Centaurus;

namespace CALREFEN.Driver.Spectrometer.Simulation
{
    [ComposableType(ComposableKind.SpectrometerFrame, "Simulation")]
    public class SimSpectrometerFrame : SpectralFrameBase
    {
        #region Variables

        /// <summary>
        /// Null until a digital output writes, and reset to null at each initialization.
        /// </summary>
        private bool[] _setBits;
        /// <summary>
        /// Start time for impulse counters that were never reset.
        /// </summary>
        private DateTime _initTimeAsUtc;

        #endregion

        [ComposableLink(ComposableKind.HardwareInterface, "Simulation")]
        public IComposableCollection<SimSpectrometerInterface> Interfaces { get; set; }

        #region Digital in/out

        /// <summary>
        /// Last set bits
        /// </summary>
        public bool[] LastSetBits
        {
            get
            {
                // Locks on the frame instance while reading or replacing the reference. The
                // elements of the returned array are shared with whoever set it.
                lock (this)
                {
                    return _setBits;
                }
            }
            set
            {
                lock (this)
                {
                    _setBits = value;
                }
            }
        }

        #endregion

        #region Analog in/out

        /// <summary>
        /// Output to analog out channel: last value of analog numeric
        /// Input to analog in channel: output in every measurement cycle 
        /// </summary>
        public double NumericState { get; set; }

        #endregion

        #region Bit functions

        /// <summary>
        /// Holds at most one entry per channel index, because SetBitConfiguration updates existing
        /// entries in place.
        /// </summary>
        private readonly List<BitFunctionConfiguration> _listBitConfig = new List<BitFunctionConfiguration>();

        #endregion

        #region Variables

        /// <summary>
        /// Digital in counter
        /// </summary>
        private readonly Dictionary<uint, Tuple<uint, DateTime>> _dictDiginCounter = new Dictionary<uint, Tuple<uint, DateTime>>();

        #endregion

        public SimSpectrometerFrame()
        {
            // The device profile parameter must exist before the DeviceProfile property is used,
            // since its accessors throw without it.
            SetDefaultCalibrationParameter();
        }

        #region Initialization

        public override void PreSubcomponentsInit()
        {
        }

        public override bool PostSubcomponentsInit()
        {
            ResetTriggerMask();
            _setBits = null;
            _initTimeAsUtc = CalrefenDateTime.UtcNow;

            return true;
        }

        #endregion

        public override void PreSubcomponentsDeInit()
        {
            
        }

        #region Flash lamp

        /// <summary>
        /// Trigger handling is not simulated, so these calls from the flash lamp have no effect.
        /// </summary>
        public void ResetTriggerMask()
        {
        }

        public void Register4Trigger(ulong mask)
        {
        }

        public void StartMeasurement()
        {
        }

        #endregion

        #region Digital in/out

        /// <summary>
        /// Set bit function configuration
        /// </summary>
        /// <param name="channel">Device channel index</param>
        /// <param name="function">Bit function</param>
        public void SetBitConfiguration(uint channel, BitFunction function)
        {
            // Updates the existing entry for the channel or adds a new one, so repeated
            // configuration never duplicates a channel.
            var cfg = _listBitConfig.FirstOrDefault(cfg2 => cfg2.ChannelIndex == channel);
            if (cfg == null)
            {
                _listBitConfig.Add(new BitFunctionConfiguration { ChannelIndex = channel, Function = function });
            }
            else
            {
                cfg.Function = function;
            }
        }

        /// <summary>
        /// Reset diginc function counter
        /// </summary>
        /// <param name="channel">Device channel index</param>
        /// <param name="value">Counter value</param>
        public void ResetDiginCounter(uint channel, uint value)
        {
            // Stores value as the counter base and now as its new time origin, replacing any
            // earlier reset.
            var info = new Tuple<uint, DateTime>(value, CalrefenDateTime.UtcNow);
            if (_dictDiginCounter.ContainsKey(channel))
            {
                _dictDiginCounter[channel] = info;
            }
            else
            {
                _dictDiginCounter.Add(channel, info);
            }
        }

        /// <summary>
        /// Get digital in function counters
        /// </summary>
        /// <returns>Counters</returns>
        public uint?[] GetDiginCounters()
        {
            // find maximum channel
            var chm = _listBitConfig.Select(cfg => cfg.ChannelIndex).ToList();
            // When no channels are configured there are no counters, and this is signalled by null
            // rather than an empty array.
            if (chm.Count == 0)
            {
                return null;
            }

            chm.Sort();

            var chn = chm.Last();
            // Sized by the highest configured channel; for example, channels 0 and 3 give four
            // slots. Slots for channels that are not ImpulseCounting stay null.
            var rdy = new uint?[chn + 1];

            for (uint ch = 0; ch <= chn; ch++)
            {
                var cfg = _listBitConfig.FirstOrDefault(cfg2 => cfg2.ChannelIndex == ch);
                if (cfg != null && cfg.Function == BitFunction.ImpulseCounting)
                {
                    if (!_dictDiginCounter.ContainsKey(ch))
                    {
                        // A counter that was never reset starts at 0 from the frame's
                        // initialization time.
                        _dictDiginCounter.Add(ch, new Tuple<uint, DateTime>(0, _initTimeAsUtc));
                    }

                    var info = _dictDiginCounter[ch];
                    var df = (CalrefenDateTime.UtcNow - info.Item2).TotalSeconds;

                    // Higher channels count more slowly: channel ch gains one count every ch+1
                    // seconds.
                    df /= ch + 1;

                    // Worked example: channel 1 is reset to 3, and 10 s later 10 / 2 = 5, so the
                    // floor of 5 plus 3 gives 8. The elapsed part wraps at 4294967295.
                    rdy[ch] = (uint)(System.Math.Floor(df % 4.294967295E9) + info.Item1);
                }
            }

            return rdy;
        }

        #endregion

        #region Calibration

        protected void SetDefaultCalibrationParameter()
        {
            // Removing first keeps exactly one device profile entry.
            CalibrationParameter.Remove(CalibrationInfo.ParameterDeviceProfile);
            CalibrationParameter.Add(new Property(CalibrationInfo.ParameterDeviceProfile, typeof(NamedByteData), new NamedByteData()));
        }

        [Property(CalibrationInfo.ParameterDeviceProfile, "Device profile", PropertyCategories.AdvancedSettings, "", null, EditorType = EditorType.File, FileExtensions = new[] { "Configuration Files", "oscx" })]
        public NamedByteData DeviceProfile
        {
            get
            {
                if (!CalibrationParameter.Contains(CalibrationInfo.ParameterDeviceProfile))
                {
                    throw new NotSupportedException();
                }

                var n = CalibrationParameter[CalibrationInfo.ParameterDeviceProfile].Value as NamedByteData;
                // A profile that has data but no name takes the frame's name.
                if (NamedByteData.HasData(n) && string.IsNullOrWhiteSpace(n.Name))
                {
                    n.Name = Name;
                }

                return n;
            }

            set
            {
                if (!CalibrationParameter.Contains(CalibrationInfo.ParameterDeviceProfile))
                {
                    throw new NotSupportedException();
                }

                CalibrationParameter[CalibrationInfo.ParameterDeviceProfile].Value = value;
            }
        }

        protected override void ApplyCalibrationParameters()
        {
        }
        #endregion
    }
}
