/*
 * Keeps a bounded, serializable time series of energy values, one point per recorded spectrum, in
 * a deque that drops its oldest point when full. Both constructors, the Points setter and a
 * shrinking MaxItemCount all go through InitializeFromCollection, which keeps only the newest
 * MaxItemCount points and sizes the deque. Add(Spectrum) turns a spectrum into a point by dividing
 * its maximum or its mean by the integration time, chosen by TrendType. Clone copies the points
 * into a trend built with the full constructor, so the copy gets that constructor's limit of
 * 20000.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using CALREFEN.Collections;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Serialization;

namespace CALREFEN.Toolkit.Process.Referencing
{
    /// <summary>
    /// Can be used to record E* of a series of recordings (e.g. when an alarm factor is to be determined).
    /// </summary>
    [Serializable]
    [DataContract(Name = "EnergyTrend")]
    [ReflectionKnownType]
    public class EnergyTrend : SerializableObjectBase<EnergyTrend>, ICloneable
    {
        #region Fields

        /// <summary>
        /// Ordered oldest at the front to newest at the back, because Add appends at the back and
        /// evicts from the front.
        /// </summary>
        Deque<EnergyTrendPoint> _points;

        uint _maxItemCount;

        #endregion Fields

        #region Properties

        [DataMember(Name = "TrendName")]
        public string TrendName { get; private set; }

        [DataMember(Name = "ResultId")]
        public Guid ResultId { get; private set; }

        [DataMember(Name = "MaxItemCount")]
        public uint MaxItemCount
        {
            get => _maxItemCount;
            // The limit is stored first because InitializeFromCollection reads _maxItemCount. When
            // the deque already holds more points than the new limit, it is rebuilt from the
            // newest ones. Raising the limit leaves the deque as it is.
            set
            {
                _maxItemCount = value;
                if (_points != null)
                {
                    if (_points.Count > _maxItemCount)
                    {
                        _points = InitializeFromCollection(_points);
                    }
                }
            }
        }

        #endregion Properties

        #region Constructors

        public EnergyTrend()
        {
            // The limit is set while _points is still null, so the setter skips trimming, and it
            // must come before InitializeFromCollection, which reads it.
            MaxItemCount = 10000;
            _points = InitializeFromCollection(Enumerable.Empty<EnergyTrendPoint>());
        }

        public EnergyTrend(string trendName, Guid resultId, TrendCurveType trendCurveType, IEnumerable<EnergyTrendPoint> trendPoints, SpectralOperationBehavior spectralOperationBehavior, SpectralMeasurementChannelType spectralMeasurementChannelType, SpectralRange spectralRange)
        {
            TrendName = trendName;
            ResultId = resultId;
            TrendType = trendCurveType;
            // As in the parameterless constructor, the limit has to be set before the points are
            // loaded, or InitializeFromCollection would trim to 0.
            MaxItemCount = 20000;
            _points = InitializeFromCollection(trendPoints);
            OperationBehavior = spectralOperationBehavior;
            ChannelType = spectralMeasurementChannelType;
            SpectralRange = spectralRange;
        }

        #endregion Constructors

        #region Private Functions

        private Deque<EnergyTrendPoint> InitializeFromCollection(IEnumerable<EnergyTrendPoint> points)
        {
            var pointsArray = points.ToArray();
            // Convert.ToInt32 throws OverflowException for a limit above int.MaxValue.
            var count = System.Math.Min(Convert.ToInt32(_maxItemCount), pointsArray.Count());
            // Skipping Length - count keeps the newest points: with 12 points and a limit of 10,
            // the first 2 are dropped.
            var pointsToUse = pointsArray.Skip(pointsArray.Length - count);
            var capacity = Convert.ToInt32(_maxItemCount);
            // Capacity starts at the limit and is halved while the half still exceeds the point
            // count and the value is even. With a limit of 10000 and no points: 5000, 2500, 1250,
            // then 625, which is odd, so it stops. With 700 points it stops at 1250, since 625 is
            // not above 700.
            while ((capacity / 2) > count && (capacity % 2) == 0)
            {
                capacity /= 2;
            }
            var deque = new Deque<EnergyTrendPoint> { Capacity = capacity };
            deque.InsertRange(0, pointsToUse);
            return deque;
        }

        #endregion Private Functions

        #region Properties

        [DataMember(Name = "TrendType")]
        public TrendCurveType TrendType { get; private set; }

        [DataMember(Name = "ChannelType")]
        public SpectralMeasurementChannelType ChannelType { get; private set; }

        [DataMember(Name = "SpectralRange")]
        public SpectralRange SpectralRange { get; private set; }

        [DataMember(Name = "OperationBehavior")]
        public SpectralOperationBehavior OperationBehavior { get; private set; }

        [DataMember(Name = "Points")]
        public IEnumerable<EnergyTrendPoint> Points
        {
            get
            {
                return _points;
            }
            set
            {
                _points = InitializeFromCollection(value);
            }
        }

        #endregion Properties

        #region Public Functions

        public void Add(EnergyTrendPoint point)
        {
            // A full trend evicts its oldest point first, so Count never rises above MaxItemCount.
            if (_points.Count == MaxItemCount)
            {
                _points.RemoveFromFront();
            }

            _points.AddToBack(point);
        }

        #endregion Public Functions

        #region SerializableObjectBase

        protected override string XmlNamespace => "http://www.spectral-vendor.example/spectral/EnergyTrend/1_0";

        #endregion SerializableObjectBase

        public object Clone()
        {
            var points = Points.Select(trendPoint => new EnergyTrendPoint(trendPoint.X, trendPoint.Y)).ToList();
            return new EnergyTrend(TrendName, ResultId, TrendType, points, OperationBehavior, ChannelType, SpectralRange);
        }

        public void Add(Spectrum nettoEnergySpectrum)
        {
            // Integration time comes from the first metadata module; First throws if that list is
            // empty.
            var integrationMs = nettoEnergySpectrum.ExtendedInfo.MetaData.ListMetaInfoModule.First().IntegTimeMsOrFlashNumber;

            // The value is per millisecond of integration: a maximum of 30000 at 10 ms gives 3000.
            // A TrendType other than Max or Mean adds no point.
            if (TrendType == TrendCurveType.Max)
            {
                Add(new EnergyTrendPoint(nettoEnergySpectrum.TimeStamp, nettoEnergySpectrum.Max / integrationMs));
            }

            if (TrendType == TrendCurveType.Mean)
            {
                // The mean is taken over the first data row of the spectrum only.
                Add(new EnergyTrendPoint(nettoEnergySpectrum.TimeStamp, nettoEnergySpectrum.Data.First().Average() / integrationMs));
            }
        }
    }
}
