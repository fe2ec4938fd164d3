namespace CALREFEN.Math.Calculation
{
  using Math = System.Math;
  using System;
  using System.Collections.Generic;
  using System.Linq;
  using System.Runtime.Serialization;
  using System.Xml.Serialization;
  using CALREFEN.Common;
  using CALREFEN.Common.Constants;
  using CALREFEN.Common.Data;

  /// <summary>
  /// Represents a <see cref="IDoubleResult" /> implementation that contains statistical evaluated information of a specified <see cref="IDoubleResult" /> instance.
  /// Stores all the results attributes, expecpt the ResultValue. Instead the stored average-value is returned, if the result value is requested.
  /// Provides methods to update a statistics instance if new results are available
  /// </summary>
  [Serializable]
  [DataContract]
  public class DoubleStatisticResult : IDoubleStatisticResult
  {
    #region Implementation of IStatisticalResult

    /// <summary>
    /// Gets or sets the number of values inserted into the statistic
    /// </summary>
    [DataMember]
    public int NumValues { get; set; }

    /// <summary>
    /// Gets or sets the number of valid values inserted into the statistic
    /// </summary>
    [DataMember]
    public int NumValidValues { get; set; }

    /// <summary>
    /// Gets or sets the maximum of the result values belonging to this statistic
    /// </summary>
    [DataMember]
    public double? Max { get; set; }

    /// <summary>
    /// Gets or sets the minimum of the result values belonging to this statistic
    /// </summary>
    [DataMember]
    public double? Min { get; set; }

    /// <summary>
    /// Gets or sets the sum of the result values belonging to this statistic
    /// </summary>
    [DataMember]
    public double? Sum { get; set; }

    /// <summary>
    /// Gets the average of the result values belonging to this statistic
    /// </summary>
    public double? Average => Sum == null ? (double?) null : Sum.Value / NumValidValues;

    /// <summary>
    /// Gets or sets the variance of the result values belonging to this statistic
    /// </summary>
    [DataMember]
    public double? Variance { get; set; }

    /// <summary>
    /// Gets or sets the median of the result values belonging to this statistic
    /// </summary>
    [DataMember]
    public double? Median { get; set; }

    /// <summary>
    /// Gets or sets the first value of the result values belonging to this statistic
    /// </summary>
    [DataMember]
    public double? First { get; set; }

    /// <summary>
    /// Gets or sets the last value of the result values belonging to this statistic
    /// </summary>
    [DataMember]
    public double? Last { get; set; }

    /// <summary>
    /// Gets or sets the count of the result values belonging to this statistic
    /// </summary>
    [DataMember]
    public int Count { get; set; }

    /// <summary>
    /// Gets or sets the time stamp of the latest result of this statistic.
    /// The total statistic time is defined by the earliest and latest timestamp.
    /// </summary>
    [DataMember]
    public DateTime TimeStamp { get; set; }

    #endregion

    #region Implementation of IResult

    /// <summary>
    /// The untyped value is the boxed average, or NaN when no valid value has been added yet.
    /// </summary>
    object IResult.Value => Value;

    /// <summary>
    /// Gets the value of this result. Always returns the Average.
    /// </summary>
    [XmlIgnore]
    [IgnoreDataMember]
    public double Value
    {
     // Example: with Sum 9 and NumValidValues 3 this returns 3; with no valid values Sum is null,
     // so it returns NaN.
     get => Average ?? double.NaN;
     // Assigned values are discarded on purpose, because Value is always derived from the
     // statistic.
     set => _ = value;
    }

    /// <summary>
    /// Gets the spread (maximum minus minimum) of the result values belonging to this statistic
    /// </summary>
    public double? Spread => Max.HasValue && Min.HasValue ? Max.Value - Min.Value : (double?) null;

    /// <summary>
    /// Gets or sets the ResultID
    /// </summary>
    [DataMember]
    public ulong Identifier { get; set; }

    /// <summary>
    /// Gets or sets the name of teh process where the result was created
    /// </summary>
    [DataMember]
    public string ProcessControllerName { get; set; }

    /// <summary>
    /// Gets or set the information describing the result
    /// </summary>
    [DataMember]
    public ResultDescription Info { get; set; }

    /// <summary>
    /// Gets or sets the error of the measurement
    /// </summary>
    [DataMember]
    public ToleranceLevel Error { get; set; }

    /// <summary>
    /// Gets or sets the evaluation description
    /// </summary>
    public EvaluationDescription EvaluationData { get; set; }

    /// <summary>
    /// Creates a scalar result that carries this statistic's identifier.
    /// </summary>
    public virtual IDoubleResult CreateDoubleResult(ResultDescription description, double value)
    {
      return new DoubleResult(value, description) { Identifier = this.Identifier };
    }

    public virtual IComplexResult CreateComplexResult(ResultDescription description, System.Numerics.Complex value)
    {
      return new ComplexResult(value, description) { Identifier = this.Identifier };
    }

    public virtual ISpectrumResult CreateSpectrumResult(ResultDescription description, Spectrum value)
    {
      return new SpectrumResult(value, description) { Identifier = this.Identifier };
    }

    public virtual IStringResult CreateStringResult(ResultDescription resultDescription, string value)
    {
      return new StringResult(value, resultDescription) { Identifier = this.Identifier };
    }

    public virtual ISpectrumArrayResult CreateSpectrumArrayResult(ResultDescription description, SpectrumCollection value)
    {
      return new SpectrumArrayResult(value, description) { Identifier = this.Identifier };
    }

    public virtual ITrendResult CreateTrendResult(ResultDescription description, Trend value)
    {
      return new TrendResult(value, description) { Identifier = this.Identifier };
    }

    #endregion

    #region Implementation of IDoubleResult

    /// <summary>
    /// Gets or sets the specific evaluation data
    /// </summary>
    [XmlIgnore]
    [IgnoreDataMember]
    NumericalEvaluationDescription IDoubleResult.EvaluationData
    {
     // If the stored description is another subtype, this returns null.
     get => EvaluationData as NumericalEvaluationDescription;
     set => EvaluationData = value;
    }
    #endregion

    #region Result type

    /// <summary>
    /// Gets the type of the result
    /// </summary>
    public ResultType ResultType => ResultType.Double;
    #endregion

    #region Result flags
    /// <summary>
    /// Gets or sets the result flags to indicate if the result has special properties such as being used for calibration correction
    /// </summary>
    [DataMember]
    public ResultFlags ResultFlags { get; set; }

    /// <summary>
    /// Gets or sets a list of reasons from the CO2 calculation about a why a result is suspicuous
    /// </summary>
    [DataMember]
    public InvalidOrUnsafeReasonFromCalculation InvalidOrUnsafeReason { get; set; }

    /// <inheritdoc />
    public IList<NamedSource> Sources { get; set; }
    #endregion

    /// <summary>
    /// Creates a new instance of a <see cref="DoubleStatisticResult" />
    /// </summary>
    /// <param name="result">a valid instance of a <see cref="IDoubleResult" /></param>
    public DoubleStatisticResult(IDoubleResult result)
    {
      // Only descriptive data is copied. Values are not counted until AddResult is called, so pass
      // the same result to AddResult if it should be counted.
      this.ProcessControllerName = result.ProcessControllerName;
      this.EvaluationData = result.EvaluationData;
      this.Info = result.Info;
      // Error starts at Undefined, so the first result's error can raise it through the comparison
      // in AddResult.
      this.Error = ToleranceLevel.Undefined;
    }

    /// <summary>
    /// Inserts a <see cref="IDoubleResult" />. Statistic values are only updated, if the ResultID of the provided result matches the statistic id.
    /// </summary>
    /// <param name="result">a valid result instance</param>
    public virtual DoubleStatisticResult AddResult(IDoubleResult result)
    {
      // Info must be set on both objects, or this throws a NullReferenceException before the id
      // check.
      if (result.Info.ResultID != this.Info.ResultID)
      {
        throw new InvalidOperationException("The provided result id does not match the statistics id");
      }

      // Only a later timestamp replaces the stored one, so results may arrive in any order.
      if (result.TimeStamp > this.TimeStamp)
      {
        this.TimeStamp = result.TimeStamp;
      }
      // Count includes invalid results; NumValidValues counts only those used for Sum, Min and
      // Max.
      this.Count++;

      //statistics contains the "worst" tolerance from all result values.
      //when a single result fails, the whole stastics fails.
      if (result.Error > this.Error)
      {
        this.Error = result.Error;
      }
      var value = result.Value;

      // A value with Unknown error, or a NaN or infinite value, still counts and can still worsen
      // Error, but it never affects Sum, Min or Max.
      if (result.Error != ToleranceLevel.Unknown && !double.IsNaN(value) && !double.IsInfinity(value))
      {
        this.NumValidValues++;
        this.Max = this.Max.HasValue ? Math.Max(this.Max.Value, value) : value;
        this.Min = this.Min.HasValue ? Math.Min(this.Min.Value, value) : value;
        // A null Sum starts at zero, so the first valid value becomes the sum.
        this.Sum = this.Sum.GetValueOrDefault() + value;
      }

      return this;
    }

    /// <summary>
    /// Providees a method to calculate the variance and median of a sequence of <see cref="IDoubleResult" />
    /// </summary>
    /// <param name="doubleResults"></param>
    public virtual void CalculateVarianceAndMedian(IEnumerable<IDoubleResult> doubleResults)
    {
      // Unlike AddResult, only NaN and infinite values are dropped here; results with Unknown
      // error are still included.
      double[] values = doubleResults
                        .Where(r => !double.IsNaN(r.Value) && !double.IsInfinity(r.Value))
                        .Select(r => r.Value).ToArray();

      if (values.Length == 0)
      {
        // With no usable values, the previous Variance and Median stay unchanged.
        return;
      }

      this.Variance = StatisticsExtensions.Variance(values);

      // Min and max from this call are discarded; the stored Min and Max come only from AddResult.
      StatisticsExtensions.MinMaxMedian(values, out var min, out var max, out var med);
      this.Median = med;
    }
  }
}
