/*
 * Checks the order of a numerical evaluation's limit values and shows a localized error on each
 * text box view model whose value breaks that order, clearing the error otherwise. Each limit is
 * checked in a fixed chain against the others and gets at most one error, from the first
 * comparison in its chain that fails. Evaluation range and input range pairs are checked only when
 * both of their view models are passed, and input ranges only for OMS descriptions.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;
using CALREFEN.UI.WPF.Base;

namespace CALREFEN.UI.WPF.ViewModels.Pages.ProductSetup
{
    public static class EvaluationStepUtils
    {
        /// <summary>
        /// Each check either sets or clears its box's error, so errors from an earlier call
        /// disappear once the values are corrected. onActivate is passed unchanged to every error.
        /// </summary>
        public static void SetModelCheckResults(NumericalEvaluationDescription model, DoubleTextBoxViewModel maxErrorValue, DoubleTextBoxViewModel maxWarningValue, DoubleTextBoxViewModel nominalValue, DoubleTextBoxViewModel minWarningValue, DoubleTextBoxViewModel minErrorValue,
            DoubleTextBoxViewModel evaluationRangeMin, DoubleTextBoxViewModel evaluationRangeMax, DoubleTextBoxViewModel inputRangeMin, DoubleTextBoxViewModel inputRangeMax, Action onActivate)
        {
            // A limit counts as set only when it is finite; NaN or infinity marks it as unset, so
            // it takes part in no comparison and its own box is cleared.
            var maxErrorValueHasValue = !double.IsNaN(model.MaxErrorValue) && !double.IsInfinity(model.MaxErrorValue);
            var maxWarningValueHasValue = !double.IsNaN(model.MaxWarningValue) && !double.IsInfinity(model.MaxWarningValue);
            var nominalValueHasValue = !double.IsNaN(model.NominalValue) && !double.IsInfinity(model.NominalValue);
            var minWarningValueHasValue = !double.IsNaN(model.MinWarningValue) && !double.IsInfinity(model.MinWarningValue);
            var minErrorValueHasValue = !double.IsNaN(model.MinErrorValue) && !double.IsInfinity(model.MinErrorValue);

            // Max error must not lie below max warning, min warning or min error. Example:
            // MaxErrorValue 10 with MaxWarningValue 12 flags the max error box with
            // "'MaxErrorValue' must be greater or equal to 'MaxWarningValue'", and the max warning
            // box is not flagged for this pair.
            if (maxErrorValueHasValue)
            {
                if (maxWarningValueHasValue && model.MaxWarningValue > model.MaxErrorValue)
                {
                    SetModelCheckResult(maxErrorValue, nameof(NumericalEvaluationDescription.MaxErrorValue), nameof(NumericalEvaluationDescription.MaxWarningValue), onActivate);
                }
                else if (minWarningValueHasValue && model.MinWarningValue > model.MaxErrorValue)
                {
                    SetModelCheckResult(maxErrorValue, nameof(NumericalEvaluationDescription.MaxErrorValue), nameof(NumericalEvaluationDescription.MinWarningValue), onActivate);
                }
                else if (minErrorValueHasValue && model.MinErrorValue > model.MaxErrorValue)
                {
                    SetModelCheckResult(maxErrorValue, nameof(NumericalEvaluationDescription.MaxErrorValue), nameof(NumericalEvaluationDescription.MinErrorValue), onActivate);
                }
                else
                {
                    maxErrorValue.ModelCheckResult = null;
                }
            }
            else
            {
                maxErrorValue.ModelCheckResult = null;
            }

            // Max warning is compared only with min warning here; its relation to max error is
            // reported on the max error box.
            if (maxWarningValueHasValue)
            {
                if (minWarningValueHasValue && model.MinWarningValue > model.MaxWarningValue)
                {
                    SetModelCheckResult(maxWarningValue, nameof(NumericalEvaluationDescription.MaxWarningValue), nameof(NumericalEvaluationDescription.MinWarningValue), onActivate);
                }
                else
                {
                    maxWarningValue.ModelCheckResult = null;
                }

                // NOTE: check against Max error value is done above
            }
            else
            {
                maxWarningValue.ModelCheckResult = null;
            }

            // Nominal must lie between the warning limits and between the error limits, and the
            // first bound that fails decides the message. For the upper bounds the names are
            // passed in reverse order, so the message still reads upper limit must be greater or
            // equal to 'NominalValue'. Example: NominalValue 5 with MinWarningValue 6 flags the
            // nominal box against MinWarningValue.
            if (nominalValueHasValue)
            {
                if (minWarningValueHasValue && model.MinWarningValue > model.NominalValue)
                {
                    SetModelCheckResult(nominalValue, nameof(NumericalEvaluationDescription.NominalValue), nameof(NumericalEvaluationDescription.MinWarningValue), onActivate);
                }
                else if (minErrorValueHasValue && model.MinErrorValue > model.NominalValue)
                {
                    SetModelCheckResult(nominalValue, nameof(NumericalEvaluationDescription.NominalValue), nameof(NumericalEvaluationDescription.MinErrorValue), onActivate);
                }
                else if (maxWarningValueHasValue && model.MaxWarningValue < model.NominalValue)
                {
                    SetModelCheckResult(nominalValue, nameof(NumericalEvaluationDescription.MaxWarningValue), nameof(NumericalEvaluationDescription.NominalValue), onActivate);
                }
                else if (maxErrorValueHasValue && model.MaxErrorValue < model.NominalValue)
                {
                    SetModelCheckResult(nominalValue, nameof(NumericalEvaluationDescription.MaxErrorValue), nameof(NumericalEvaluationDescription.NominalValue), onActivate);
                }
                else
                {
                    nominalValue.ModelCheckResult = null;
                }
            }
            else
            {
                nominalValue.ModelCheckResult = null;
            }

            // Only max warning is checked here; a min warning below min error is reported on the
            // min error box instead.
            if (minWarningValueHasValue)
            {
                if (maxWarningValueHasValue && model.MaxWarningValue < model.MinWarningValue)
                {
                    SetModelCheckResult(minWarningValue, nameof(NumericalEvaluationDescription.MaxWarningValue), nameof(NumericalEvaluationDescription.MinWarningValue), onActivate);
                }
                else
                {
                    minWarningValue.ModelCheckResult = null;
                }
            }
            else
            {
                minWarningValue.ModelCheckResult = null;
            }

            // Min error must not exceed min warning, max warning or max error; the message names
            // the field expected to be larger first.
            if (minErrorValueHasValue)
            {
                if (minWarningValueHasValue && model.MinWarningValue < model.MinErrorValue)
                {
                    SetModelCheckResult(minErrorValue, nameof(NumericalEvaluationDescription.MinWarningValue), nameof(NumericalEvaluationDescription.MinErrorValue), onActivate);
                }
                else if (maxWarningValueHasValue && model.MaxWarningValue < model.MinErrorValue)
                {
                    SetModelCheckResult(minErrorValue, nameof(NumericalEvaluationDescription.MaxWarningValue), nameof(NumericalEvaluationDescription.MinErrorValue), onActivate);
                }
                else if (maxErrorValueHasValue && model.MaxErrorValue < model.MinErrorValue)
                {
                    SetModelCheckResult(minErrorValue, nameof(NumericalEvaluationDescription.MaxErrorValue), nameof(NumericalEvaluationDescription.MinErrorValue), onActivate);
                }
                else
                {
                    minErrorValue.ModelCheckResult = null;
                }
            }
            else
            {
                minErrorValue.ModelCheckResult = null;
            }

            // Range checks are skipped when either view model is missing, which leaves those
            // boxes' errors as they were. When min exceeds max, both ends get the same message.
            if (evaluationRangeMax != null && evaluationRangeMin != null)
            {
                var evaluationRangeMaxHasValue = !double.IsNaN(model.EvaluationRangeMax) && !double.IsInfinity(model.EvaluationRangeMax);
                var evaluationRangeMinHasValue = !double.IsNaN(model.EvaluationRangeMin) && !double.IsInfinity(model.EvaluationRangeMin);
                if (evaluationRangeMaxHasValue)
                {
                    if (evaluationRangeMinHasValue && model.EvaluationRangeMin > model.EvaluationRangeMax)
                    {
                        SetModelCheckResult(evaluationRangeMax, nameof(NumericalEvaluationDescription.EvaluationRangeMax), nameof(NumericalEvaluationDescription.EvaluationRangeMin), onActivate);
                    }
                    else
                    {
                        evaluationRangeMax.ModelCheckResult = null;
                    }
                }
                else
                {
                    evaluationRangeMax.ModelCheckResult = null;
                }

                if (evaluationRangeMinHasValue)
                {
                    if (evaluationRangeMaxHasValue && model.EvaluationRangeMax < model.EvaluationRangeMin)
                    {
                        SetModelCheckResult(evaluationRangeMin, nameof(NumericalEvaluationDescription.EvaluationRangeMax), nameof(NumericalEvaluationDescription.EvaluationRangeMin), onActivate);
                    }
                    else
                    {
                        evaluationRangeMin.ModelCheckResult = null;
                    }
                }
                else
                {
                    evaluationRangeMin.ModelCheckResult = null;
                }
            }

            if (inputRangeMax != null && inputRangeMin != null)
            {
                // Descriptions that are not OMS have no input range, so the input range boxes keep
                // whatever error they had.
                if (model is OMSNumericalEvaluationDescription omsNumericalEvaluation)
                {
                    var inputRangeMaxHasValue = !double.IsNaN(omsNumericalEvaluation.InputRangeMax) && !double.IsInfinity(omsNumericalEvaluation.InputRangeMax);
                    var inputRangeMinHasValue = !double.IsNaN(omsNumericalEvaluation.InputRangeMin) && !double.IsInfinity(omsNumericalEvaluation.InputRangeMin);
                    if (inputRangeMaxHasValue)
                    {
                        if (inputRangeMinHasValue && omsNumericalEvaluation.InputRangeMin > omsNumericalEvaluation.InputRangeMax)
                        {
                            SetModelCheckResult(inputRangeMax, nameof(OMSNumericalEvaluationDescription.InputRangeMax), nameof(OMSNumericalEvaluationDescription.InputRangeMin), onActivate);
                        }
                        else
                        {
                            inputRangeMax.ModelCheckResult = null;
                        }
                    }
                    else
                    {
                        inputRangeMax.ModelCheckResult = null;
                    }

                    if (inputRangeMinHasValue)
                    {
                        if (inputRangeMaxHasValue && omsNumericalEvaluation.InputRangeMax < omsNumericalEvaluation.InputRangeMin)
                        {
                            SetModelCheckResult(inputRangeMin, nameof(OMSNumericalEvaluationDescription.InputRangeMax), nameof(OMSNumericalEvaluationDescription.InputRangeMin), onActivate);
                        }
                        else
                        {
                            inputRangeMin.ModelCheckResult = null;
                        }
                    }
                    else
                    {
                        inputRangeMin.ModelCheckResult = null;
                    }
                }
            }
        }

        /// <summary>
        /// Sets an error saying that the first named property must be greater than or equal to the
        /// second; both names are inserted into the template as localizable text.
        /// </summary>
        private static void SetModelCheckResult(DoubleTextBoxViewModel viewModel, string first, string second, Action onActivate)
        {
            viewModel.SetError(onActivate, (string)new LocalizableText("'{0}' must be greater or equal to '{1}'.", first.ToLocalizableText(), second.ToLocalizableText()));
        }
    }
}
