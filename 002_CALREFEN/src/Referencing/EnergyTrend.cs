namespace CALREFEN.Referencing
{
    using Math = System.Math;
    using CALREFEN.Collections;
    using CALREFEN.Common.Constants;
    using CALREFEN.Common.Data;
    using CALREFEN.Common.Reflection;
    using CALREFEN.Common.Serialization;
    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Runtime.Serialization;

    /// <summary>
    /// Trend data for the subtle energy.
    /// </summary>
    [Serializable]
    [DataContract(Name = "EnergyTrend", Namespace = "http://schemas.datacontract.org/2004/07/CALREFEN.Toolkit.Process.Referencing")]
    [ReflectionKnownType]
    public class EnergyTrend : SerializableObjectBase<EnergyTrend>, ICloneable
    {
        /// <summary>
        ///     The trend points
        /// </summary>
        private Deque<EnergyTrendPoint> _points;

        /// <summary>
        ///     The maximum number of points in the trend
        /// </summary>
        private uint _maxItemCount;

        /// <summary>
        ///     Gets or sets the name of the trend.
        /// </summary>
        /// <value>
        ///     The name of the trend.
        /// </value>
        [DataMember(Name = "TrendName")]
        public string TrendName { get; private set; }

        /// <summary>
        /// Gets or sets the result where points are from.
        /// </summary>
        [DataMember(Name = "ResultId")]
        public Guid ResultId { get; private set; }

        /// <summary>
        /// Gets or sets the maximum item count before the trend wraps.
        /// </summary>
        /// <value>
        /// The maximum number of items contained in the trend.
        /// </value>
        [DataMember(Name = "MaxItemCount")]
        public uint MaxItemCount
        {
            get
            {
                return _maxItemCount;
            }

            set
            {
                _maxItemCount = value;

                // Shrinks the stored points only when they no longer fit, keeping the newest ones;
                // raising the limit leaves the deque as it is.
                if (_points != null && _points.Count > _maxItemCount)
                {
                    // During deserialization this setter may run before or after Points is set,
                    // which is why a null deque is tolerated here.
                    _points = InitializeFromCollection(_points);
                }
            }
        }

        public EnergyTrend()
        {
            // Assigned before the deque is built because InitializeFromCollection reads
            // _maxItemCount to trim and size it.
            MaxItemCount = 10000;
            _points = InitializeFromCollection(Enumerable.Empty<EnergyTrendPoint>());
        }

        /// <summary>
        ///     Initializes a new instance of the <see cref="EnergyTrend" /> class.
        /// </summary>
        public EnergyTrend(string trendName, Guid resultId, TrendCurveType trendCurveType, IEnumerable<EnergyTrendPoint> trendPoints, SpectralOperationBehavior spectralOperationBehavior, SpectralMeasurementChannelType spectralMeasurementChannelType, SpectralRange spectralRange)
        {
            this.TrendName = trendName;
            this.ResultId = resultId;
            this.TrendType = trendCurveType;
            // Must stay before the point initialization below; with _maxItemCount still zero every
            // supplied point would be dropped.
            this.MaxItemCount = 20000;
            this._points = this.InitializeFromCollection(trendPoints);
            this.OperationBehavior = spectralOperationBehavior;
            this.ChannelType = spectralMeasurementChannelType;
            this.SpectralRange = spectralRange;
        }

        /// <summary>
        /// Keeps only the newest points that fit, in their original order. Example: 5 points with a
        /// limit of 3 keep the last 3.
        /// </summary>
        private Deque<EnergyTrendPoint> InitializeFromCollection(IEnumerable<EnergyTrendPoint> points)
        {
            // tmp collection for energy trend points
            EnergyTrendPoint[] tmpPoints = points.ToArray();

            // Determine how many points can be stored in the trend
            int numberOfPoints = Math.Min((int)this._maxItemCount, tmpPoints.Length);

            // get points from the array which can be stored in the trend
            var visiblePoints = tmpPoints.Skip(tmpPoints.Length - numberOfPoints);

            // trend capacity must be capacity (2^n), otherwise deque maybe performs less efficient
            int capacity = (int)_maxItemCount;
            // Halves the capacity while the halved value still exceeds the point count and the
            // current value is even. Example: limit 20000 with 100 points gives 20000, 10000,
            // 5000, 2500, 1250, 625, then stops because 625 is odd.
            while (capacity / 2 > numberOfPoints && capacity % 2 == 0)
            {
                capacity /= 2;
            }

            // now create deque instance with calculated capacity in order to optimize efficiency
            var trendPoints = new Deque<EnergyTrendPoint>()
                                  {
                                      Capacity = capacity
                                  };

            // Add all initial points to the trend
            // use wisely insert operation start position 0 on a deque is in most cases better
            // so deque instance is empty and will be filled from start to end
            trendPoints.InsertRange(0, visiblePoints);

            // An empty input is valid and yields an empty deque with the reduced capacity.
            return trendPoints;
        }

        /// <summary>
        ///     Gets or sets the calculation data type.
        /// </summary>
        /// <value>
        ///     The calculation data type.
        /// </value>
        [DataMember(Name = "TrendType")]
        public TrendCurveType TrendType { get; private set; }

        /// <summary>
        ///     Gets or sets the measurement channel type of the trend.
        /// </summary>
        /// <value>
        ///     The measurement channel type.
        /// </value>
        [DataMember(Name = "ChannelType")]
        public SpectralMeasurementChannelType ChannelType { get; private set; }

        /// <summary>
        ///     Gets or sets the spectral range type of the trend.
        /// </summary>
        /// <value>
        ///     The spectral range type.
        /// </value>
        [DataMember(Name = "SpectralRange")]
        public SpectralRange SpectralRange { get; private set; }

        /// <summary>
        ///     Gets or sets the trend operation behavior.
        /// </summary>
        /// <value>
        ///     The trend operation behavior.
        /// </value>
        [DataMember(Name = "OperationBehavior")]
        public SpectralOperationBehavior OperationBehavior { get; private set; }

        /// <summary>
        ///     Gets or sets all points of the trend.
        /// </summary>
        /// <value>
        ///     A enumerable that contains all points of the trend.
        /// </value>
        [DataMember(Name = "Points")]
        public IEnumerable<EnergyTrendPoint> Points
        {
            get
            {
                return _points;
            }

            set
            {
                // Replaces the deque instead of copying into it, so an oversized sequence is
                // trimmed to the newest MaxItemCount points.
                _points = InitializeFromCollection(value);
            }
        }

        /// <summary>
        ///     Adds the specified point to the trend.
        /// </summary>
        /// <param name="point">The point.</param>
        public void Add(EnergyTrendPoint point)
        {
            // Equality is enough because Add never lets the count exceed MaxItemCount; with a
            // limit of zero the front removal runs on an empty deque.
            if (_points.Count == MaxItemCount)
            {
                _points.RemoveFromFront();
            }

            _points.AddToBack(point);
        }

        /// <summary>
        ///     Gets the trend XML namespace.
        /// </summary>
        /// <value>
        ///     The trend XML namespace.
        /// </value>
        protected override string XmlNamespace => "http://www.zenlelio.com/spectral/EnergyTrend/1_0";

        /// <summary>
        /// Creates a new object that is a copy of the current instance.
        /// </summary>
        public object Clone()
        {
            // Rebuilds each point from X and Y so the copy shares no point storage with this
            // trend.
            var ps = Points.Select(trendPoint => new EnergyTrendPoint(trendPoint.X, trendPoint.Y)).ToList();

            // The clone goes through the full constructor, so its limit is 20000 regardless of
            // this instance's MaxItemCount.
            return new EnergyTrend(
                TrendName,
                ResultId,
                TrendType,
                ps,
                OperationBehavior,
                ChannelType,
                SpectralRange);
        }

        public void Add(Spectrum nettoEnergySpectrum)
        {
            // Only the first meta info module's integration time is used; a zero time yields
            // infinity or NaN in Y.
            var exposureTime = nettoEnergySpectrum.ExtendedInfo.ListMetaInfoModule.First().IntegTimeMs;

            // Only Max and Mean produce a point; any other trend type silently ignores the
            // spectrum.
            if (this.TrendType == TrendCurveType.Max)
            {
                this.Add(new EnergyTrendPoint(nettoEnergySpectrum.TimeStamp, nettoEnergySpectrum.Max / exposureTime));
            }

            if (this.TrendType == TrendCurveType.Mean)
            {
                // The mean is taken over the first data row only.
                this.Add(new EnergyTrendPoint(nettoEnergySpectrum.TimeStamp, nettoEnergySpectrum.Data[0].Average() / exposureTime));
            }
        }
    }
}
