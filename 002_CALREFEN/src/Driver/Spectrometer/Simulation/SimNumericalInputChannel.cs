/*
 * Simulated numerical input channel that refreshes its value at most once per
 * MinRefreshTimeInSeconds. The new value is either a random number in [0, 10) or, when reuse is
 * enabled and a frame is linked, that frame's NumericState. PostSubcomponentsInit seeds the
 * generator and makes the first read produce a value; OnReading returns the cached value until the
 * refresh time passes.
 */
using System;
using System.Linq;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;

using CALREFEN.Driver.Core;

namespace CALREFEN.Driver.Spectrometer.Simulation
{
    /// <summary>
    /// Numerical channel data output from this driver simulates random values from 0 to 10
    /// or reuses the numerical value held by the simulated spectrometer frame
    /// </summary>
    [ComposableType(ComposableKind.NumericalInputChannel, "Simulation")]
    public class SimNumericalInputChannel : NumericalInputChannelBase
    {
        #region Properties and Fields area

        /// <summary>
        /// Only the first linked frame is used; this is null when none is linked.
        /// </summary>
        private SimSpectrometerFrame Frame => Frames?.FirstOrDefault();

        /// <summary>
        /// The simulated spectrometer frame whose numerical value may be reused.
        /// </summary>
        [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "Simulation" }, 0, 0, 1)]
        public IComposableCollection<SimSpectrometerFrame> Frames { get; set; }

        [Property(PropertyNames.UseOutputValueName, "Use values of numerical output",
            "Simulation", "Reuse values set by corresponding numerical output", false, IsVisible = true)]
        public bool UseValuesOfDigitalOut { get; set; }

        [Property("MinRefreshTimeInSeconds", "MinRefreshTimeInSeconds", "General",
            "MinRefreshTimeInSeconds_Description_Temperature", 10)]
        public int MinRefreshTimeInSeconds
        {
            get
            {
                return _minRefreshTimeInSeconds;
            }
            set
            {
                // A changed interval makes the next read refresh at once; assigning the same value
                // has no effect.
                if (value == _minRefreshTimeInSeconds)
                    return;

                _minRefreshTimeInSeconds = value;
                _nextRefreshTime = CalrefenDateTime.UtcNow;
            }
        }

        private DateTime _nextRefreshTime;
        private double _lastResult;
        private int _minRefreshTimeInSeconds;

        #endregion

        #region Implementation of INumericalInputChannel

        [Property("NumericalMeasurementType", "NumericalMeasurementType", "General",
            "NumericalMeasurementType_Description", NumericalMeasurementType.Unspecified)]
        public NumericalMeasurementType CustomMeasurementType { get; set; }

        public override NumericalMeasurementType MeasurementType => CustomMeasurementType;

        #endregion

        #region Implementation of IPostSubcomponentsInit

        public override bool PostSubcomponentsInit()
        {
            // The instance hash is added to the tick count so channels seeded in the same tick
            // usually get different sequences.
            _random = new Random(Environment.TickCount + GetHashCode());
            _nextRefreshTime = CalrefenDateTime.UtcNow;
            return true;
        }
        #endregion

        #region Implementation of NumericalChannelBase

        private Random _random;

        /// <summary>
        /// Reads between refreshes return the cached value with a fresh timestamp. Example: with 10
        /// seconds, reads at 0 s and 4 s return the same value, and a read at 10 s draws a new one.
        /// </summary>
        protected override CALREFEN.Common.Data.NumericalChannelData OnReading()
        {
            DateTime now = CalrefenDateTime.UtcNow;

            // generate new value?
            if (now >= _nextRefreshTime)
            {
                // The frame is checked on every refresh, so a missing frame falls back to a random
                // value instead of failing.
                _lastResult = UseValuesOfDigitalOut && Frame != null
                    ? Frame.NumericState
                    : _random.NextDouble() * 10;
                _nextRefreshTime = now.AddSeconds(MinRefreshTimeInSeconds);
            }

            // The refresh check uses UTC, while the reading itself is stamped with
            // CalrefenDateTime.Now.
            return new CALREFEN.Common.Data.NumericalChannelData(UniqueID, Name, MeasurementType, CalrefenDateTime.Now, _lastResult);
        }
        #endregion

        #region Configuration saving

        #region new member access

        public override void ApplyConfigurationFromComposable(IComposable composable, System.Collections.Generic.Dictionary<IComposable, IComposable> childReplacements = null)
        {
            // Copies the measurement type from any numerical input channel before the base applies
            // the remaining configuration.
            if (composable is INumericalInputChannel numInChannel)
                CustomMeasurementType = numInChannel.MeasurementType;

            base.ApplyConfigurationFromComposable(composable, childReplacements);
        }
        #endregion

        #endregion

        #region Nested Types

        private static class PropertyNames
        {
            #region SimulationMode

            public const string UseOutputValueName = "UseOutputValue";
            #endregion
        }

        #endregion
    }
}
