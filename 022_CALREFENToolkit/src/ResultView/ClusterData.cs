/*
 * Holds one cluster's summary statistics together with the identity, time, tolerance level, value
 * and evaluation data of the result they belong to, in a form DataContract serialization can
 * carry. It can be filled from a statistic result, where missing statistics become NaN. It can
 * also be filled from a plain double result plus statistics the caller computed, optionally with
 * the cluster's name, id and position. Clone produces a copy with its own EvaluationData, so the
 * copy's evaluation description can be changed without touching the original.
 */
namespace CALREFEN.Toolkit.ResultView
{
    using System;
    using System.Runtime.Serialization;
    using CALREFEN.Common;
    using CALREFEN.Common.Constants;
    using CALREFEN.Math;
    using CALREFEN.Math.Calculation;

    [DataContract]
    public class ClusterData : ICloneable<ClusterData>, ICloneable
    {
        /// <summary>
        /// None of the constructors set RunId, so it stays Guid.Empty until a caller assigns it;
        /// Clone carries it over.
        /// </summary>
        [DataMember]
        public Guid RunId { get; set; }

        [DataMember]
        public Guid ResultId { get; set; }

        [DataMember]
        public DateTime TimeStamp { get; set; }

        [DataMember]
        public ToleranceLevel Error { get; set; }

        [DataMember]
        public double Value { get; set; }

        [DataMember]
        public NumericalEvaluationDescription EvaluationData { get; set; }

        [DataMember]
        public string ClusterName { get; set; }

        [DataMember]
        public string ClusterId { get; set; }

        /// <summary>
        /// Nullable: the constructors that take no position leave it null rather than zero.
        /// </summary>
        [DataMember]
        public double? PositionMm { get; set; }

        [DataMember]
        public int Count { get; set; }

        [DataMember]
        public double Minimum { get; set; }

        [DataMember]
        public double Maximum { get; set; }

        [DataMember]
        public double Average { get; set; }

        [DataMember]
        public double Median { get; set; }

        [DataMember]
        public double Sigma { get; set; }

        [DataMember]
        public double First { get; set; }

        [DataMember]
        public double Last { get; set; }

        public ClusterData()
        {
        }

        /// <summary>
        /// Each nullable statistic that is absent is stored as NaN instead of zero, so a missing
        /// Min cannot be mistaken for a real minimum of 0.
        /// </summary>
        public ClusterData(IDoubleStatisticResult result)
        {
            this.ResultId = result.GetResultOrEmptyId();
            this.TimeStamp = result.TimeStamp;
            this.Error = result.Error;
            this.Value = result.Value;
            this.EvaluationData = result.EvaluationData;
            this.Count = result.Count;
            this.Minimum = result.Min ?? double.NaN;
            this.Maximum = result.Max ?? double.NaN;
            this.Average = result.Average ?? double.NaN;
            this.Median = result.Median ?? double.NaN;
            // Sigma is kept as a standard deviation, the square root of Variance: a variance of 4
            // gives 2. A missing variance goes into the root as NaN.
            this.Sigma = Math.Sqrt(result.Variance ?? double.NaN);
            this.First = result.First ?? double.NaN;
            this.Last = result.Last ?? double.NaN;
        }

        /// <summary>
        /// The statistics are taken as given with no checks, so the caller decides what minimum,
        /// sigma and the rest mean for this cluster.
        /// </summary>
        public ClusterData(
            IDoubleResult value,
            int count,
            double minimum,
            double maximum,
            double average,
            double median,
            double sigma,
            double first,
            double last)
        {
            this.ResultId = value.Info.ResultID;
            this.TimeStamp = value.TimeStamp;
            this.Error = value.Error;
            this.Value = value.Value;
            this.EvaluationData = value.EvaluationData;

            this.Count = count;
            this.Minimum = minimum;
            this.Maximum = maximum;
            this.Average = average;
            this.Median = median;
            this.Sigma = sigma;
            this.First = first;
            this.Last = last;
        }

        /// <summary>
        /// Runs the statistics constructor first, then adds the cluster's name, id and position.
        /// </summary>
        public ClusterData(
            IDoubleResult value,
            string clusterName,
            string clusterId,
            double? positionMm,
            int count,
            double minimum,
            double maximum,
            double average,
            double median,
            double sigma,
            double first,
            double last)
            : this(value, count, minimum, maximum, average, median, sigma, first, last)
        {
            this.ClusterName = clusterName;
            this.ClusterId = clusterId;
            this.PositionMm = positionMm;
        }

        public ClusterData Clone()
        {
            // Every data member is copied. EvaluationData is the only one cloned instead of
            // shared, and a null EvaluationData stays null.
            return new ClusterData()
                       {
                           Average = this.Average,
                           ClusterId = this.ClusterId,
                           ClusterName = this.ClusterName,
                           Count = this.Count,
                           Error = this.Error,
                           EvaluationData = this.EvaluationData != null ? (NumericalEvaluationDescription)this.EvaluationData.Clone() : null,
                           First = this.First,
                           Last = this.Last,
                           Maximum = this.Maximum,
                           Median = this.Median,
                           Minimum = this.Minimum,
                           PositionMm = this.PositionMm,
                           ResultId = this.ResultId,
                           RunId = this.RunId,
                           Sigma = this.Sigma,
                           TimeStamp = this.TimeStamp,
                           Value = this.Value
                       };
        }

        object ICloneable.Clone()
        {
            return this.Clone();
        }
    }
}
