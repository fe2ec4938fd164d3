/*
 * Drives a NAGY sheet-resistance meter over a single serial or Ethernet hardware interface using
 * short text commands. Before any command is sent, PreSubcomponentsInit must take the one linked
 * interface and use it as the lock. PostSubcomponentsInit then syncs the line and counts channels
 * from the resistance and distance replies. Every device exchange runs inside that lock, so a
 * command and its reply are never interleaved with another caller's. Readings return resistance
 * values followed, if room is left, by distance values. Only the first value is reported as the
 * channel's measurement.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Diagnostics;
using System.Globalization;
using System.Linq;
using System.Collections;
using CALREFEN.Driver.Collections;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Data;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Common.Data;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Logging;
using CALREFEN.Common.Utility;
using CALREFEN.Common;
using CALREFEN.Babel;

namespace CALREFEN.Driver.Nagy
{
    [ComposableType(ComposableKind.NumericalInputChannel, "NAGY SRM-50 Serial/Ethernet")]
    public class NAGYSerialChannel : NumericalInputChannelBase, IExtendedNagyInputChannel
    {
        #region Fields

        INagySerialHardwareInterface _serialInterface;

        /// <summary>
        /// Set to the interface object itself in PreSubcomponentsInit, so anything else locking
        /// that interface shares this lock. Until then it is null, and locking it throws
        /// ArgumentNullException.
        /// </summary>
        object _channelLock;

        #endregion

        #region Constructors

        public NAGYSerialChannel()
        {
            Name = "NAGY Input Channel";
        }
        public override string GenerateName(IComposable parent, string nameRoot, int sortNumber)
        {
            var result = parent?.GenerateResistenceChannelName(sortNumber);

            if (result == null)
                result = base.GenerateName(parent, nameRoot, sortNumber);

            return result;
        }
        #endregion

        #region Subcomponents

        /// <summary>
        /// Exactly one interface must be linked, and PreSubcomponentsInit takes the first.
        /// </summary>
        [ComposableLink(
          ComposableKind.HardwareInterface,
          new[] { "NAGY Ethernet Interface", "NAGY RS-232 Interface" },
          minChildren: 1,
          maxChildren: 1)]
        public IComposableCollection<INagySerialHardwareInterface> SerialInterfaces { get; set; }

        #endregion

        #region Public Properties

        public override NumericalMeasurementType MeasurementType =>
            NumericalMeasurementType.SheetResistance;

        #endregion

        #region INagyControllerChannel interface implementation

        #region IResistanceInputChannelBase implementation

        #region INagyInputChannel Members
        public event PropertyChangedEventHandler PropertyChanged;
        #region NAGY Channel properties
        /// <summary>
        /// Set once in PostSubcomponentsInit as the number of resistance values plus the number of
        /// distance values the device returned.
        /// </summary>
        public uint NoOfChannels { get; private set; }
        public bool IsDistanceCompensationEnabled { get; private set; }
        public void SetDistanceCompensationEnabled(bool enabled)
        {
            lock (_channelLock)
            {
                // Convert.ToInt32 maps true to 1, so enabling sends "COMP,1". One reply line is
                // skipped before the flag is stored.
                _serialInterface.Send("COMP," + Convert.ToInt32(enabled)).SkipLine();
                IsDistanceCompensationEnabled = enabled;
            }

            // Raised after the lock is released, so handlers run without holding the device lock.
            OnPropertyChanged(nameof(IsDistanceCompensationEnabled));
        }
        #endregion

        public void DoZeroCalibration(uint channelNo)
        {
            lock (_channelLock)
            {
                var cmd = string.Format("ZERO,{0}", channelNo);
                // Unlike UCAL and UCLR, this command reads a reply line instead of skipping one.
                _serialInterface.Send(cmd).ReceiveSingle();
            }
        }

        public void SetResistanceCalibration(double resistance, int channelNo, int nOfDigits)
        {
            lock (_channelLock)
            {
                // Invariant culture keeps '.' as the decimal separator on any locale. For example,
                // 12.5 on channel 2 sends "UCAL,2,12.5".
                var calValueString = resistance.ToString(CultureInfo.InvariantCulture);
                var cmd = string.Format("UCAL,{0},{1}", channelNo, calValueString);
                _serialInterface.Send(cmd).SkipLine();
            }
        }

        public void ResetResistanceCalibration(int channelNo)
        {
            lock (_channelLock)
            {
                var cmd = string.Format("UCLR,{0}", channelNo);
                _serialInterface.Send(cmd).SkipLine();
            }
        }
        public double[] NagyRead()
        {
            lock (_channelLock)
            {
                // Sized from the count found at initialization. Resistances fill the array first.
                var measuredValues = new double[NoOfChannels];

                var index = 0;
                foreach (var res in ReadResistances())
                    measuredValues.SetValue(res, index++);

                // Distances are requested only if the resistances did not fill every slot, and
                // they continue from the next index.
                if (index < NoOfChannels)
                {
                    foreach (var dist in ReadDistances())
                        measuredValues.SetValue(dist, index++);
                }

                return measuredValues;
            }
        }
        #endregion

        public void SetDeviceResistanceResultUnit(ResistanceResultUnit unit)
        {
            lock (_channelLock)
            {
                // Ohm and Ohm/square select unit 0, and the giga-ohm variants select unit 1. Any
                // other unit sends nothing.
                if (unit == ResistanceResultUnit.Ohm || unit == ResistanceResultUnit.OhmPerSquare)
                    _serialInterface.Send("UNIT,0").SkipLine();

                if (unit == ResistanceResultUnit.GigaOhm || unit == ResistanceResultUnit.GigaOhmPerSquare)
                    _serialInterface.Send("UNIT,1").SkipLine();
            }
        }

        #region Nagy RZero

        public bool RZeroSupportedByFirmware(uint channelNo)
        {
            bool ret;
            lock (_channelLock)
            {
                try
                {
                    var cmd = $"RZCF,{channelNo}"; //Get RZero config
                    var receive = _serialInterface.Send(cmd).ReceiveSingle();
                    // A reply containing '?' means the firmware does not support RZero. A
                    // DataServiceException also counts as unsupported, while other exceptions
                    // propagate.
                    ret = (receive.Contains('?')) ? false : true;
                }
                catch (DataServiceException)
                {
                    ret = false;
                }
            }
            return ret;
        }

        public void ConfigureRzero(uint channelNo, int rzeroDurationInMin)
        {
            lock (_channelLock)
            {
                int enabled = 1;
                int warning = 0;
                // Always sends the enabled flag 1 and warning 0, with the duration in minutes in
                // between.
                var cmd = $"RZCF,{channelNo},{enabled},{rzeroDurationInMin},{warning}";
                _serialInterface.Send(cmd).ReceiveSingle();
            }
        }
        public void DoRZeroCalibration(uint channelNo)
        {
            lock (_channelLock)
            {
                var cmd = $"RZRO,{channelNo}";
                _serialInterface.Send(cmd).ReceiveSingle();
            }
        }

        public string GetRZeroStatus(uint channelNo)
        {
            lock (_channelLock)
            {
                var cmd = $"RZSH,{channelNo}"; //Get RZero status
                // Returns the device's raw reply line without parsing it.
                return _serialInterface.Send(cmd).ReceiveSingle();
            } 
        }
        #endregion
        public int DetermineDeviceMeasuringRangeForHeadWithIndex(uint channelIndex)
        {
            try
            {
                lock (_channelLock)
                {
                    // After the echo line, each reply line is expected as "index:range", where the
                    // index is 1-based. For example, channelIndex 0 matches "1:3" and returns 3.
                    var receives = _serialInterface.Send("TYPE").SkipLine().ReceiveMultipleLines(1000);
                    foreach (var s in receives)
                    {
                        var values = s.Split(':');
                        if (uint.TryParse(values[0], out uint idx))
                            if (uint.TryParse(values[1], out uint mess))
                                if (idx == channelIndex + 1)
                                    return Convert.ToInt32(mess);
                    }
                }
            }
            catch (Exception)
            {
            }
            // Reached when no line matches or when any exception occurs, including a line that has
            // no ':' after a numeric index.
            return -1;
        }

        protected override NumericalChannelData OnReading()
        {
            var measuredValues = NagyRead();

            return new NumericalChannelData(
                UniqueID,
                Name,
                MeasurementType,
                CalrefenDateTime.Now,
                measuredValues[0]);
        }

        public override void PreSubcomponentsInit()
        {
            _serialInterface = SerialInterfaces.First();
            // The lock must be assigned before base initialization and before any later method
            // takes the lock.
            _channelLock = _serialInterface;
            base.PreSubcomponentsInit();
        }

        public override bool PostSubcomponentsInit()
        {
            lock (_channelLock)
            {
                // Waits for "LINE" to be echoed before counting channels, so the count starts from
                // a synced exchange.
                _serialInterface.Send("LINE")
                    .WaitForEcho("LINE");

                NoOfChannels = DetermineNumberOfChannels();
            }
            // Runs the base initialization only after the channel count is known and returns its
            // result.
            return base.PostSubcomponentsInit();
        }

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #endregion

        #region Helper Methods
        private uint DetermineNumberOfChannels()
        {
            lock (_channelLock)
            {
                try
                {
                    int resistanceNoOfMeasurements = ReadResistances().Count();
                    int distanceNoOfMeasurements = ReadDistances().Count();
                    Logger.Trace(Name, $"Determined number of channels: resistance={resistanceNoOfMeasurements}, distance={distanceNoOfMeasurements}");
                    // If no resistance values come back, the interface is re-initialized once and
                    // both reads are repeated. A second empty result throws.
                    if (resistanceNoOfMeasurements == 0)
                    {
                        _serialInterface.DeInit();
                        _serialInterface.Init();
                        resistanceNoOfMeasurements = ReadResistances().Count();
                        distanceNoOfMeasurements = ReadDistances().Count();
                        if (resistanceNoOfMeasurements == 0)
                        {
                            throw new LocalizableException("ERR_NAGY_INIT_HEAD_COUNT {0}", Name);
                        }
                    }

                    // For example, 2 resistance values and 2 distance values give 4 channels.
                    return (uint)(resistanceNoOfMeasurements + distanceNoOfMeasurements);
                }
                catch (Exception innerException)
                {
                    // Every failure, including the head-count exception thrown above and wrapped
                    // read errors, is rethrown as a single DataServiceException with this message.
                    throw new DataServiceException(UniqueID, $"Unable to determine the number of channels on the device. When using the RS-232 interface make sure the baud rate is set correctly.", Name, innerException);
                }
            }
        }

        private IEnumerable<double> ReadResistances()
        {
            lock (_channelLock)
            {
                try
                {
                    // READ must be echoed before the value line is read.
                    var receive = 
                        _serialInterface.Send("READ")
                        .WaitForEcho("READ")
                        .ReceiveSingle();

                    return ParseResistanceValues(receive);
                }
                catch (Exception innerException)
                {
                    throw new DataServiceException(UniqueID, "Exception while reading resistance values", Name, innerException);
                }
            }
        }

        private static IEnumerable<double> ParseResistanceValues(string receive)
        {
            var result = new List<double>();
            // The reply is split into fixed 7-character fields. For example, "  12.34  56.78"
            // gives 12.34 and 56.78. A remainder shorter than 7 characters is ignored, and fields
            // that do not parse are dropped.
            var noOfMeasurements = receive.Length / 7;
            for (int i = 0; i < noOfMeasurements; i++)
            {
                if (double.TryParse(receive.Substring(i * 7, 7), NumberStyles.Float, CultureInfo.InvariantCulture,
                    out double val))
                    result.Add(val);
            }

            return result;
        }

        private IEnumerable<double> ReadDistances()
        {
            lock (_channelLock)
            {
                try
                {
                    var receive =
                        _serialInterface.Send("RDMM")
                        .ReceiveSingle();
                    return ParseDistanceValues(receive);
                }
                catch (Exception innerException)
                {
                    throw new DataServiceException(UniqueID, "Exception while reading distance values", Name, innerException);
                }
            }
        }

        private static IEnumerable<double> ParseDistanceValues(string resultString)
        {
            var result = new List<double>();
            var separator = new[] { "," };
            // The trimmed reply is split on commas. For example, "1.5,2.0" gives 1.5 and 2.0.
            // Pieces that do not parse, such as an empty one, are skipped.
            var distances =
                resultString.Trim().Split(separator, StringSplitOptions.None);

            foreach (var s in distances)
            {
                if (double.TryParse(s, NumberStyles.Float, CultureInfo.InvariantCulture,
                    out double d))
                    result.Add(d);
            }

            return result;
        }
        #endregion
    }
}
#pragma warning restore 1591
