/*
 * Simulates a digital output channel whose bit state is kept in memory. A write applies a masked
 * update to the state and publishes the same array to the frame as LastSetBits, where simulated
 * inputs and the file writer read it. It then raises a status value change with a copy of the
 * state. Reads return a copy of the current state after a short sleep.
 */
using System;
using System.Linq;
using System.Threading;

using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;

using CALREFEN.Composables;
using CALREFEN.Composables.StatusValues;

using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Logging;

namespace CALREFEN.Driver.Spectrometer.Simulation
{
    [ComposableType(ComposableKind.DigitalOutputChannel, "Simulation")]
    public class SimSpectrometerDigitalOutput : DigitalOutputChannelBase
    {
        /// <summary>
        /// Allocated at PostSubcomponentsInit with BitArrayLength entries, all false. After the
        /// first write this exact array is shared with the frame.
        /// </summary>
        private bool[] _bitState;

        [ComposableLink(ComposableKind.SpectrometerFrame, "Simulation")]
        public IComposableCollection<SimSpectrometerFrame> Frames { get; set; }

        #region Properties

        /// <summary>
        /// Total number of bits
        /// </summary>
        [Property("bitarraylength", "No. Of Bits", "Simulation", "Number of bits exposed", 8u, 1u, 16u, SortOrder = DigitalInPropertySortOrder + 0)]
        public uint BitArrayLength { get; set; }

        #endregion

        #region Status values

        /// <summary>
        /// Raised as a status value on every write, carrying a clone of the state.
        /// </summary>
        [StatusValueProperty("Bits", StatusValueClass.Data, StatusValueScope.Device, Type = typeof(bool[]))]
        public bool[] Bits { get; set; }

        #endregion

        protected SimSpectrometerFrame Frame => Frames.FirstOrDefault();

        public override int Length => (int)BitArrayLength;


        #region Initialization

        public override bool PostSubcomponentsInit()
        {
            if (!base.PostSubcomponentsInit())
            {
                return false;
            }

            _bitState = new bool[BitArrayLength];
            // A new bool array already starts false, so this loop only makes the initial all-off
            // state explicit.
            for (var ii = 0; ii < _bitState.Length; ++ii)
            {
                _bitState[ii] = false;
            }

            // Keep this order: the channel is marked initialized before the base class applies the
            // default output states.
            IsInitialized = true;
            SetDigitalOutputChannelsDefaultStates();

            return true;
        }

        #endregion

        protected override DigitalChannelData OnReading()
        {
            Thread.Sleep(2);

            // Callers receive a copy, so changing the returned bits cannot alter the channel
            // state.
            var bits = new bool[_bitState.Length];

            for (var ii = 0; ii < _bitState.Length; ++ii)
            {
                bits[ii] = _bitState[ii];
            }

            return new DigitalChannelData(UniqueID, Name, CalrefenDateTime.Now, new DigitalArgument(bits));
        }


        protected override void OnWriting(DigitalArgument data)
        {
            // Value and Mask must both match the channel length, and only bits with a true mask
            // change. For example, state 000 with Value 110 and Mask 011 becomes 010.
            if (data.Value.Length != data.Mask.Length)
            {
                throw new DataServiceException(UniqueID, "Wrong mask length for writing digital output", Name);
            }

            if (data.Value.Length != _bitState.Length)
            {
                throw new DataServiceException(UniqueID, "Wrong data length for writing digital output", Name);
            }

            for (var ii = 0; ii < _bitState.Length; ++ii)
            {
                if (data.Mask[ii])
                {
                    _bitState[ii] = data.Value[ii];
                }
            }

            // The frame gets a reference to the live array, not a copy, so later writes show up
            // there without another assignment.
            Frame.LastSetBits = _bitState;

            // The clone keeps status listeners from holding the live array.
            OnStatusValuePropertyChanged(_bitState.Clone(), nameof(Bits));

            // Simulate hardware delay
            Thread.Sleep(0);
        }

        #region Advertise & Check

        protected override void AdvertiseAndCheckInternal(IComposable composable)
        {
            var dio = composable as SimSpectrometerDigitalOutput;
            if (dio != null)
            {
                if (Frame != dio.Frame)
                {
                    return;
                }

                AdvertiseAndCheckInternalDio(composable);
            }
        }

        #endregion
    }
}
