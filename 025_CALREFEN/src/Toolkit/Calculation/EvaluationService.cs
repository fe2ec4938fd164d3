/*
 * Checks results against their configured limits and records the outcome on the result.
 * Evaluate(IResult) finds the description by result ID and decides whether to evaluate at all. The
 * overload with a description handles numerical, complex and spectral kinds, writes the tolerance
 * level into the result's Error and attaches evaluation data.
 */
using System;
using System.Numerics;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
    public class EvaluationService : IEvaluationService
    {
        private readonly EvaluationDescriptionCollection _description;

        public EvaluationService(EvaluationDescriptionCollection evaluationDescriptions)
        {
            if (evaluationDescriptions == null)
                throw new ArgumentNullException("evaluationDescriptions");

            _description = evaluationDescriptions;
        }

        public void Init()
        { }

        /// <summary>
        /// Returns false only for a null result. Every other path returns true, whether or not
        /// anything was evaluated.
        /// </summary>
        public bool Evaluate(IResult result)
        {
            if (result == null)
                return false;

            var evaluationDescription = _description[result.Info.ResultID];
            // Evaluation is skipped when no description exists for the result ID, or when the
            // result already has evaluation data and the description is disabled or default.
            // Without evaluation data, a disabled or default description is still applied.
            if (evaluationDescription == null || 
                (result.EvaluationData != null && (!evaluationDescription.IsEnabled || evaluationDescription.IsDefault)))
                return true; //Do not evaluate result

            return Evaluate(result, evaluationDescription);
        }

        public virtual bool Evaluate(IResult result, EvaluationDescription description)
        {
            var numericalDescription = description as NumericalEvaluationDescription;
            if (numericalDescription != null)
            {
                var numericalResult = result as IDoubleResult;
                if (numericalResult == null)
                    return true;

                // A result already marked InvalidData keeps that level and its value becomes NaN.
                // Otherwise the limits give the tolerance level and a new value, which replaces
                // the old one.
                if (numericalResult.Error != ToleranceLevel.InvalidData)
                {
                    double newValue;
                    numericalResult.Error = Evaluate(numericalResult.Value, numericalDescription, out newValue);
                    numericalResult.Value = newValue;
                }
                else
                {
                    numericalResult.Error = ToleranceLevel.InvalidData;
                    numericalResult.Value = double.NaN;
                }
                numericalResult.EvaluationData = (NumericalEvaluationDescription)description.Clone();
                return true;
            }
            var complexLimits = description as ComplexEvaluationDescription;
            if (complexLimits != null)
            {
                var complexResult = result as IComplexResult;
                if (complexResult == null)
                    return true;

                if (complexResult.Error != ToleranceLevel.InvalidData)
                {
                    complexResult.Error = Evaluate(complexResult.Value, complexLimits, result.Info);
                }
                else
                {
                    // An InvalidData complex result gets NaN in both parts and keeps its Error.
                    complexResult.Value = new Complex(double.NaN, double.NaN);
                }
                complexResult.EvaluationData = (ComplexEvaluationDescription)description.Clone();
            }

            var spectralDescription = description as SpectralEvaluationDescription;
            if (spectralDescription != null)
            {
                var spectralResult = result as ISpectrumResult;
                if (spectralResult == null)
                    return true;

                // The description is first adapted to this spectrum, and the adapted description
                // is the one stored as evaluation data. Its level overwrites Error only when the
                // result is not already InvalidData.
                var adaptedEvaluationDescription = spectralDescription.CreateDescriptionAdaptedToSpectrum(spectralResult.Value);

                var toleranceLevel = adaptedEvaluationDescription.Evaluate(spectralResult.Value, ToleranceLevel.InvalidEvaluationData);
                if (spectralResult.Error != ToleranceLevel.InvalidData)
                {
                    spectralResult.Error = toleranceLevel;
                }

                spectralResult.EvaluationData = adaptedEvaluationDescription;
            }

            return true;
        }

        /// <summary>
        /// Overridable hook for numerical limits; by default evaluation starts from Neutral.
        /// </summary>
        public virtual ToleranceLevel Evaluate(double value, NumericalEvaluationDescription limits, out double newValue)
        {
            return limits.Evaluate(value, ToleranceLevel.Neutral, out newValue);
        }

        /// <summary>
        /// Only results whose type info says primarily polar are checked, against polar limits. All
        /// others, including results without complex extended info, get Neutral.
        /// </summary>
        private static ToleranceLevel Evaluate(Complex value, ComplexEvaluationDescription limits, ResultDescription info)
        {
            var complexExtendedInfo = info.ResultTypeExtendedInfo as ResultTypeComplexExtendedInfo;
            if (complexExtendedInfo == null)
                return ToleranceLevel.Neutral;

            if (!complexExtendedInfo.IsPrimarilyPolar)
                return ToleranceLevel.Neutral;

            return limits.EvaluatePolar(value, ToleranceLevel.Neutral);
        }
    }
}
