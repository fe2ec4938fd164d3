using System;
using System.Diagnostics.CodeAnalysis;
using System.Numerics;
using CALREFEN.Common.Constants;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// This class evaluates the results.
    /// </summary>
    public class EvaluationService : IEvaluationService
    {
        private readonly EvaluationDescriptionCollection _description;

        /// <summary>
        /// Initializes a new instance of the <see cref="EvaluationService"/> class.
        /// </summary>
        /// <param name="evaluationDescriptions">The evaluation descriptions.</param>
        /// <exception cref="ArgumentNullException">evaluationDescriptions</exception>
        public EvaluationService(EvaluationDescriptionCollection evaluationDescriptions)
        {
            _description = evaluationDescriptions ?? throw new ArgumentNullException("evaluationDescriptions");
        }

        /// <summary>
        /// Inits this instance.
        /// </summary>
        public void Init()
        {
        }

        /// <summary>
        /// Evaluates the specified result.
        /// </summary>
        /// <param name="result">The input result.</param>
        /// <returns><c>true</c> if the evaluating of all results is allowed, otherwise <c>false</c>.</returns>
        public bool Evaluate(IResult result)
        {
            if (result == null)
            {
                return false;
            }

            var evaluationDescription = _description[result.Info.ResultID];
            // Returns true and leaves the result unchanged when it has no description, is already
            // evaluated, is disabled, or uses the default description. Results that already have
            // evaluation data are never evaluated twice.
            if (evaluationDescription == null || result.EvaluationData != null || !evaluationDescription.IsEnabled || evaluationDescription.IsDefault)
            {
                return true;
            }


            return Evaluate(result, evaluationDescription);
        }

        /// <summary>
        /// Evaluates the specified result with the specified evaluation description.
        /// </summary>
        /// <param name="result">The input result.</param>
        /// <param name="description">The evaluation description.</param>
        /// <returns><c>true</c> if the evaluating of all results is allowed, otherwise <c>false</c>.</returns>
        public virtual bool Evaluate(IResult result, EvaluationDescription description)
        {
            // Each branch returns true when the result type does not match its description type.
            if (description is NumericalEvaluationDescription nd)
            {
                if (!(result is IDoubleResult dr))
                {
                    return true;
                }

                var newValue = dr.Value;
                bool ret = true;
                if (result.Error != ToleranceLevel.Invalid)
                {
                    // When a value falls outside the evaluation range, the result is set to NaN
                    // with the Invalid level and a reason showing which limit was crossed. It
                    // returns false only if out-of-range values are to be filtered.
                    if (newValue < nd.EvaluationRangeMin || newValue > nd.EvaluationRangeMax)
                    {
                        ret = !nd.FilterOutsideEvaluationRange;

                        dr.Error = ToleranceLevel.Invalid;
                        dr.Value = double.NaN;
                        dr.ResultFlags |= ResultFlags.NaN;
                        dr.InvalidOrUnsafeReason = newValue > nd.EvaluationRangeMax
                            ? InvalidOrUnsafeReasonFromCalculation.ValueExceedsEvaluationMaxLimit
                            : InvalidOrUnsafeReasonFromCalculation.ValueUnderrunsEvaluationMinLimit;
                    }
                    else
                    {
                        dr.Error = Evaluate(dr.Value, nd, out var newVal);
                        dr.Value = newVal;
                    }
                }
                else
                {
                    dr.Error = ToleranceLevel.Invalid;
                    dr.Value = double.NaN;
                }

                // A clone is stored so that later changes to the shared description do not change
                // evaluated results.
                dr.EvaluationData = (NumericalEvaluationDescription)description.Clone();
                return ret;
            }

            if (description is ComplexEvaluationDescription cd)
            {
                if (!(result is IComplexResult cr))
                {
                    return true;
                }

                if (result.Error != ToleranceLevel.Invalid)
                {
                    // Only results whose complex extended info is primarily polar get a tolerance
                    // level. All others are given Normal.
                    result.Error = Evaluate(cr.Value, cd, result.Info);
                }
                else
                {
                    cr.Value = new Complex(double.NaN, double.NaN);
                }

                cr.EvaluationData = (ComplexEvaluationDescription)description.Clone();
            }

            if (description is SpectralEvaluationDescription spd)
            {
                if (!(result is ISpectrumResult sr))
                {
                    return true;
                }


                // The description is first adapted to this spectrum. The spectrum is evaluated
                // even when it is already invalid, but then the invalid level is kept.
                var adaptedDescription = spd.CreateDescriptionAdaptedToSpectrum(sr.Value);
                var rt = adaptedDescription.Evaluate(sr.Value, ToleranceLevel.FullTolerance);
                if (sr.Error != ToleranceLevel.Invalid)
                {
                    sr.Error = rt;
                }

                sr.EvaluationData = adaptedDescription;
            }

            return true;
        }

        /// <summary>
        /// This methods evaluates the specified NIR measurement value of the results with the specified evaluation description.
        /// </summary>
        /// <param name="value">The value.</param>
        /// <param name="limits">The evaluation description.</param>
        /// <param name="newValue">The new value of the nir measurement result. The value might be rounded.</param>
        /// <returns></returns>
        public virtual ToleranceLevel Evaluate(double value, NumericalEvaluationDescription limits, out double newValue)
        {
            return limits.Evaluate(value, ToleranceLevel.Normal, out newValue);
        }

        /// <summary>
        /// Returns Normal when the description has no complex extended info or when the value is
        /// not primarily polar.
        /// </summary>
        private static ToleranceLevel Evaluate(Complex value, ComplexEvaluationDescription limits, ResultDescription info)
        {
            if (!(info.ResultTypeExtendedInfo is ResultTypeComplexExtendedInfo ext))
            {
                return ToleranceLevel.Normal;
            }

            if (!ext.IsPrimarilyPolar)
            {
                return ToleranceLevel.Normal;
            }

            return limits.EvaluatePolar(value, ToleranceLevel.Normal);
        }
    }
}
