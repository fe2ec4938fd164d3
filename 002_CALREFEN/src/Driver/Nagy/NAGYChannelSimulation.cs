/*
 * Simulates the NAGY sheet-resistance channel without hardware. It implements the same channel
 * interface as the serial driver, so it can take that driver's place. Calibration and compensation
 * calls only block for a fixed delay. Readings are fixed base values plus small pseudo-random
 * offsets from a seeded generator. The RZero and measuring-range queries return constant answers.
 * Each reading reports the first simulated value as a sheet resistance.
 */
using System;
using System.ComponentModel;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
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
using System.Runtime.CompilerServices;

namespace CALREFEN.Driver.Nagy
{
    [ComposableType( ComposableKind.NumericalInputChannel, "NAGY SRM-50 Simulation" )]
    public class NagyChannelSimulation : NumericalInputChannelBase, IExtendedNagyInputChannel
    {
        private byte[] _inArray;
        /// <summary>
        /// Seeded with a fixed value in the constructor, so every instance produces the same
        /// sequence of offsets.
        /// </summary>
        private readonly Random _r;

        #region Public Properties

        /// <summary>
        /// Defaults to 2. It sets the size of the buffer allocated in PostSubcomponentsInit but not
        /// the number of values NagyRead returns.
        /// </summary>
        public uint NoOfChannels { get; set; }

        #endregion

        #region Constructors

        public NagyChannelSimulation()
        {
            _r = new Random( 815 );
            NoOfChannels = 2;
            Name = "NAGY Numerical Input Channel (SIM)";
        }

        public override string GenerateName(IComposable parent, string nameRoot, int sortNumber)
        {
            // Asks the parent for a name derived from the measurement unit. Null means the parent
            // is not a measurement unit, and the base naming is used instead.
            var result = parent?.GenerateResistenceChannelName(sortNumber);

            if (result == null)
                result = base.GenerateName(parent, nameRoot, sortNumber);

            return result;
        }

        #region INagyControllerChannel interface implementation

        #region IResistanceInputChannelBase implementation

        #region INagyInputChannel Members

        public bool IsDistanceCompensationEnabled { get; protected set; }

        /// <summary>
        /// Blocks for 120 ms, stores the flag, then raises PropertyChanged for it.
        /// </summary>
        public void SetDistanceCompensationEnabled(bool enabled)
        {
            Thread.Sleep(120);
            IsDistanceCompensationEnabled = enabled;
            OnPropertyChanged(nameof(IsDistanceCompensationEnabled));
        }

        public void DoZeroCalibration(uint channelNo)
        {
            Thread.Sleep(120);
        }

        public void SetResistanceCalibration(double resistance, int channelNo, int noOfDigits)
        {
            Thread.Sleep(120);
        }

        public void ResetResistanceCalibration(int channelNo)
        {
            Thread.Sleep(120);
        }

        /// <summary>
        /// Static, so every simulated channel in the process serializes its reads on this one lock.
        /// </summary>
        static readonly object _channelLock = new object();

        private double GetRandomValue(double baseValue)
        {
            // Random.Next(1, 1000) yields 1 to 999, so the offset ranges from 0.001 to 0.999. For
            // example, base 42 gives a value between 42.001 and 42.999.
            return baseValue + ((double)_r.Next(1, 1000) / 1000);
        }

        public override bool PostSubcomponentsInit()
        {
            if (!base.PostSubcomponentsInit())
                return false;

            // Two bytes plus two per channel. With the default of 2 channels this allocates 6
            // bytes, each set to 0xFF.
            var bufferLength = 2 + 2 * (int)NoOfChannels;
            _inArray = new byte[bufferLength];
            for (var i = 0; i < _inArray.Length; i++)
            {
                _inArray[i] = 0xFF;
            }
            return true;
        }

        /// <summary>
        /// Always returns six values, for the bases 42, 11, 142, 111, 242 and 211, whatever
        /// NoOfChannels is.
        /// </summary>
        public double[] NagyRead()
        {
            lock (_channelLock)
            {
                var lst = new List<double>();
                lst.Add(GetRandomValue(42));
                lst.Add(GetRandomValue(11));
                lst.Add(GetRandomValue(142));
                lst.Add(GetRandomValue(111));
                lst.Add(GetRandomValue(242));
                lst.Add(GetRandomValue(211));

                return lst.ToArray();
            }
        }
        #endregion

        protected override NumericalChannelData OnReading()
        {
            // Only element 0 (base 42) becomes the reading, so reported values fall between 42.001
            // and 42.999.
            var measuredValues = NagyRead();
            Logger.Information(Name, "NAGY read = " + measuredValues?.ToString(), false);

            return new NumericalChannelData(
                UniqueID,
                Name,
                NumericalMeasurementType.SheetResistance,
                CalrefenDateTime.Now,
                measuredValues[0]);
        }

        #endregion

        #region NumericalInputChannelBase implementation

        public override NumericalMeasurementType MeasurementType =>
            NumericalMeasurementType.SheetResistance;

        #endregion

        #endregion

        #region INotifyPropertyChanged Members
        public event PropertyChangedEventHandler PropertyChanged;

        protected virtual void OnPropertyChanged(string propertyName)
        {
            if (PropertyChanged != null)
                PropertyChanged(this, new PropertyChangedEventArgs(propertyName));
        }
        #endregion

        #region INagyInputChannel Members

        public void SetDeviceResistanceResultUnit(ResistanceResultUnit unit)
        {
            //Not used anymore
        }

        #endregion

        #region IExtendedNagyInputChannel Members

        /// <summary>
        /// Always -1, the same value the serial driver returns when no range can be found.
        /// </summary>
        public int DetermineDeviceMeasuringRangeForHeadWithIndex(uint channelIndex)
        {
            return -1;
        }

        #endregion

        #region Nagy RZero

        /// <summary>
        /// Always reports RZero as supported. The configure and calibrate calls that follow do
        /// nothing.
        /// </summary>
        public bool RZeroSupportedByFirmware(uint channelNo)
        {
            return true;
        }

        public void ConfigureRzero(uint channelNo, int rzeroDurationInMin)
        {

        }

        public void DoRZeroCalibration(uint channelNo)
        {
        }

        public string GetRZeroStatus(uint channelNo)
        {
            return "RZeroStatus";
        }
        #endregion
        #endregion
    }
}
