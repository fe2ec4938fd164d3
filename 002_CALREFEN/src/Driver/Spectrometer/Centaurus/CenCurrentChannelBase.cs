/*
 * Reads a current value from hardware and caches it, so the hardware is queried again only after a
 * minimum interval has passed. Subclasses supply GetCurrentFromHardware. OnReading calls it once
 * the refresh time is reached and otherwise reuses the cached value, stamped with the current
 * time. Changing MinRefreshTimeInSeconds moves the refresh time to now, so the next reading goes
 * to the hardware.
 */
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Core;
using System;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    public abstract class CenCurrentChannelBase : NumericalInputChannelBase
    {
        #region private

        /// <summary>
        /// UTC moment from which OnReading queries the hardware again; the constructor sets it to
        /// now, so the first reading always queries.
        /// </summary>
        private DateTime _nextRefreshTime;
        private double _lastResult;
        private int _minRefreshTimeInSeconds;

        #endregion
        #region protected
        protected abstract double GetCurrentFromHardware();
        #endregion

        #region constructors

        protected CenCurrentChannelBase()
        {
            _nextRefreshTime = CALREFEN.Common.Utility.CalrefenDateTime.UtcNow;
        }
        #endregion

        #region public methods
        [Property("MinRefreshTimeInSeconds", "MinRefreshTimeInSeconds", "General", "MinRefreshTimeInSeconds_Description_Temperature", 10)]
        public int MinRefreshTimeInSeconds
        {
            get
            {
                return _minRefreshTimeInSeconds;
            }
            set
            {
                if(value == _minRefreshTimeInSeconds) return;

                _minRefreshTimeInSeconds = value;
                // Without this, a shortened interval would only take effect after the old interval
                // had run out.
                _nextRefreshTime = CALREFEN.Common.Utility.CalrefenDateTime.UtcNow;        //to force refresh...
            }
        }
        public override NumericalMeasurementType MeasurementType
        {
            get { return NumericalMeasurementType.Current; }
        }
        #endregion

        #region private methods
        protected override CALREFEN.Common.Data.NumericalChannelData OnReading()
        {
            var utcNow = CALREFEN.Common.Utility.CalrefenDateTime.UtcNow;
            // Example: with 10 s, a read at 12:00:00 queries and schedules 12:00:10, and a read at
            // 12:00:05 returns the cached value; with 0, every read queries.
            if (utcNow >= _nextRefreshTime)
            {
                _lastResult = GetCurrentFromHardware();

                _nextRefreshTime = utcNow.AddSeconds(MinRefreshTimeInSeconds);
            }

            // The reading is stamped with local time, while refresh scheduling uses UTC.
            return new CALREFEN.Common.Data.NumericalChannelData(UniqueID, Name, MeasurementType, CALREFEN.Common.Utility.CalrefenDateTime.Now, _lastResult);
        }
        #endregion
    }
}
