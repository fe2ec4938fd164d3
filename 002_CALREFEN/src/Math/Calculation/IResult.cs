using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using System;
using System.Numerics;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Base interface for all Results to allow for treatment as a generic Result.
    /// </summary>
    public interface IResult : ITimestamp
    {
        /// <summary>
        /// Gets the result value as generic object.
        /// </summary>
        object Value { get; }

        /// <summary>
        /// Gets the timestamp for when this was generated.
        /// </summary>
        DateTime TimeStamp { get; set; }

        /// <summary>
        /// A uniquely identifyable identifier for this instance.
        /// </summary>
        ulong Identifier { get; set; }

        /// <summary>
        /// The name of the process controller that generated this instance.
        /// </summary>
        string ProcessControllerName { get; set; }

        /// <summary>
        /// The information describing this result.
        /// </summary>
        ResultDescription Info { get; set; }

        /// <summary>
        /// Determines if false data is expected from this value.
        /// </summary>
        ToleranceLevel Error { get; set; }

        /// <summary>
        /// Additional data which is used to evaluate the value described.
        /// </summary>
        EvaluationDescription EvaluationData { get; set; }

        /// <summary>
        /// Determines what type this result is.
        /// </summary>
        ResultType ResultType { get; }

        /// <summary>
        /// Additional flags detailing the origin and reliability of this result.
        /// </summary>
		ResultFlags ResultFlags { get; set; }
        
        /// <summary>
        /// The reason this result may not be safe for calculations or invalid and not usable at all.
        /// </summary>
        InvalidOrUnsafeReasonFromCalculation InvalidOrUnsafeReason { get; set; }

        /// <summary>
        /// Creates a scalar result out of a generic result.
        /// </summary>
        /// <param name="description">A description of the measured data.</param>
        /// <param name="value">The value measured.</param>
        /// <returns>New scalar result with data set.</returns>
        IDoubleResult CreateDoubleResult(ResultDescription description, double value);

        /// <summary>
        /// Creates a complex result out of a generic result.
        /// </summary>
        /// <param name="description">A description of the measured data.</param>
        /// <param name="value">The value measured.</param>
        /// <returns>New complex result with data set.</returns>
        IComplexResult CreateComplexResult(ResultDescription description, Complex value);

        /// <summary>
        /// Creates a spectrum result out of a generic result.
        /// </summary>
        /// <param name="description">A description of the measured data.</param>
        /// <param name="value">The value measured.</param>
        /// <returns>New spectrum result with data set.</returns>
        ISpectrumResult CreateSpectrumResult(ResultDescription description, Spectrum value);

        /// <summary>
        /// Creates a string result out of a generic result.
        /// </summary>
        /// <param name="resultDescription">A description of the measured data.</param>
        /// <param name="value">The value measured.</param>
        /// <returns>New string result with data set.</returns>
        IStringResult CreateStringResult(ResultDescription resultDescription, string value);

        /// <summary>
        /// Creates a spectrum array result out of a generic result.
        /// </summary>
        /// <param name="description">A description of the measured data.</param>
        /// <param name="value">The value measured.</param>
        /// <returns>New spectrum array result with data set.</returns>
        ISpectrumArrayResult CreateSpectrumArrayResult(ResultDescription description, SpectrumCollection value);
        
        /// <summary>
        /// Creates a trend result out of a generic result.
        /// </summary>
        /// <param name="description">A description of the measured data.</param>
        /// <param name="value">The value measured.</param>
        /// <returns>New trend result with data set.</returns>
        ITrendResult CreateTrendResult(ResultDescription description, Trend value);
    }
}
