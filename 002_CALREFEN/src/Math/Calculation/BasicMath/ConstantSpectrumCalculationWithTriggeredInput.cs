/*
 * Defines a calculation with one triggering input, which accepts a spectrum or a double, and a
 * spectrum given as file bytes through a property. OnRefresh declares the input and then checks
 * the property. An unset or empty value returns an attention-required check result. Otherwise the
 * bytes are written to a temporary file, the first spectrum in it is loaded into
 * RawResultSpectrum, and the file is deleted. Any exception in that step becomes an inconsistent
 * check result that carries the exception message. OnCalculate returns an empty result collection.
 */
using System;
using System.CodeDom.Compiler;
using System.ComponentModel.DataAnnotations;
using System.IO;
using System.Threading;
using MathNet.Numerics.LinearAlgebra;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.IO.Extensions;
using CALREFEN.Common.IO;

namespace CALREFEN.Math.Calculation.BasicMath
{
    /// <summary>Class ConstantSpectrumCalculationWithTriggeredInput.</summary>
    /// <seealso cref="CALREFEN.Composables.CalculationBase" />
    public class ConstantSpectrumCalculationWithTriggeredInput : CalculationBase
    {
        private static class Constants
        {
            public const string TriggerInput = "Triggering Input";
            public const string Wobble = "Wobble";
            public const string NormalizationType = "Normalization Type";
            public const string OutputSpectrum = "CALREFEN.Math.ConstantSpectrumCalculation.OutputSpectrum";
        }

        /// <summary>
        /// Exposes the bytes as a file property limited to dat and csv files, under the same key
        /// that the refresh check results refer to.
        /// </summary>
        [Property("CALREFEN.Math.ConstantSpectrumCalculation.OutputSpectrum", "Output spectrum file", "File",
            FileExtensions = new[] {"Spectral Files", "dat;csv"})]
        public NamedByteDataCollection InputSpectrum { get; set; }

        /// <summary>
        /// Set on each refresh that gets past the empty check. It keeps its old value if loading
        /// throws and becomes null if the file holds no spectrum.
        /// </summary>
        private Spectrum RawResultSpectrum { get; set; }

        /// <summary>Called when initialized.</summary>
        /// <returns><see langword="true" /> if intialized successfully.</returns>
        protected override bool OnInit()
        {
            return true;
        }

        /// <summary>Called when deinitialized.</summary>
        protected override void OnDeInit()
        {
        }

        /// <summary>
        /// Refreshes the calculation model
        /// </summary>
        /// <returns>An array of inconsistencies or null.</returns>
        protected override ModelCheckResult[] OnRefresh()
        {
            // Declared before the property check, so the input exists even when refresh reports a
            // problem.
            AddInput(Constants.TriggerInput, ResultType.Spectrum, ResultType.Double);

            if (InputSpectrum == null || InputSpectrum.IsEmpty)
            {
                return new[]
                {
                    CreateRefreshResult("CALREFEN.Math.ConstantSpectrumCalculation.OutputSpectrumNotSet",
                        "CALREFEN.Math.ConstantSpectrumCalculation.OutputSpectrum",
                        ModelCheckResultType.AttentionRequired)
                };
            }

            try
            {
                var path = InputSpectrum.SaveToTemp();

                if (!CalrefenFile.Exists(path))
                {
                    throw new ApplicationException($"File '{path}' not found.");
                }

                RawResultSpectrum = path.LoadFirstSpectrumFromFile();
                // The temporary file is deleted before the null check, so it is removed even when
                // no spectrum was found. An exception while loading skips this deletion.
                CalrefenFile.Delete(path);
                if (RawResultSpectrum == null)
                {
                    throw new ApplicationException($"File '{path}' is empty.");
                }

            }
            catch (Exception ex)
            {
                // The exception message fills the format placeholder of the localizable text.
                return new[]
                {
                    CreateRefreshResult(
                        new LocalizableText("CALREFEN.Math.ConstantSpectrumCalculation.ErrorLoadingInputSpectrum {0}",
                            ex.Message), "CALREFEN.Math.ConstantSpectrumCalculation.OutputSpectrum",
                        ModelCheckResultType.Inconsistent)
                };
            }

            // An empty array reports that the model has no inconsistencies.
            return new ModelCheckResult[0];
        }

        /// <summary>Performns the calculation.</summary>
        /// <param name="inputs">The inputs for the calculation.</param>
        /// <param name="cancellationToken"></param>
        /// <returns>ResultCollection.</returns>
        protected override ResultCollection OnCalculate(ResultCollection inputs,
            CancellationToken cancellationToken)
        {
            return new ResultCollection();
        }
    }
}
