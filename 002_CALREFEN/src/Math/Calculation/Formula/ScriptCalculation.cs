/*
 * Exposes a user-written script as a calculation. On refresh it declares the script's inputs and
 * outputs, has ScriptCalculatorFactory regenerate and compile the source, and keeps the compiled
 * calculator for later runs. OnRefresh must run before OnCalculate, because it is the only place
 * _calculator is set. OnCalculate initializes that calculator with the outputs on first use, and
 * OnDeInit releases it. Problems found during refresh are returned as model check results instead
 * of being thrown.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Composables;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Common.Reflection;
using CALREFEN.Math.Calculation;
using System.Threading;

namespace CALREFEN.Math.Calculation.Formula
{
    [CalculationAttribute("Script", "Other")]
    [ReflectionKnownTypeAttribute(typeof(ScriptInputOrOutputCollection))]
    [ReflectionKnownTypeAttribute(typeof(ScriptPartCollection))]
    public class ScriptCalculation : CalculationBase
    {
        /// <summary>
        /// Holds the compiled script instance; it is null until a refresh compiles successfully,
        /// and null again after OnDeInit.
        /// </summary>
        private IScriptCalculator _calculator;

        [Property("ScriptInputs", "ScriptInputs", "InputsAndOutputsDeclaration", "Input declarations for the script.")]
        public ScriptInputOrOutputCollection ScriptInputs { get; set; }

        [Property("ScriptOutputs", "ScriptOutputs", "InputsAndOutputsDeclaration", "Output declarations for the script.")]
        public ScriptInputOrOutputCollection ScriptOutputs { get; set; }

        [Property("GenerateValueWrapUnwrap", "GenerateValueWrapUnwrap", "Script", "Whether to generate value wrap and unwrap code for the calculate implementation.")]
        public bool GenerateValueWrapUnwrap { get; set; }

        [Property("SourceCodeParts", "SourceCodeParts", "Script", "The code.")]
        public ScriptPartCollection SourceCodeParts { get; set; }

        public ScriptCalculation()
        {
            ScriptInputs = new ScriptInputOrOutputCollection();
            ScriptOutputs = new ScriptInputOrOutputCollection();

            // On by default, so new scripts get generated value wrap and unwrap code.
            GenerateValueWrapUnwrap = true;

            SourceCodeParts = new ScriptPartCollection();
        }

        protected override bool OnInit()
        {
            return true;
        }

        protected override void OnDeInit()
        {
            // Lets the compiled calculator release its own state; clearing the field means
            // calculations return null until a refresh compiles again.
            if (_calculator != null)
            {
                _calculator.DeInit();
                _calculator = null;
            }
        }
        /// <returns>The model check results. The return value is optional and could be null.</returns> 
        protected override ModelCheckResult[] OnRefresh()
        {
            List<ModelCheckResult> modelCheckResults = new List<ModelCheckResult>();

            // Add inputs and outputs
            if (ScriptInputs != null)
            {
                foreach (ScriptInputOrOutput scriptInputOrOutput in ScriptInputs)
                {
                    AddInput(scriptInputOrOutput.Name, scriptInputOrOutput.Type);
                }
            }

            // Check required Input property
            if (ScriptInputs == null || !ScriptInputs.Any())
            {
                // A missing input declaration is reported as an error, but refresh still goes on
                // to compile the script.
                modelCheckResults.Add(new ModelCheckResult() { IsLocalized = false, Message = "Product_Calculation_NoInputDefined", Type = ModelCheckResultType.Error, Source = CalculationDescription.EncodeModelCheckResultGeneralSource(Name) });
            }

            if (ScriptOutputs != null)
            {
                foreach (ScriptInputOrOutput scriptInputOrOutput in ScriptOutputs)
                {
                    // Each declared output gets a result description built from its Id and Name
                    // plus this calculation's Name.
                    AddOutput(new ResultDescription(scriptInputOrOutput.Id, scriptInputOrOutput.Name, null, Name), scriptInputOrOutput.Type, true);
                }
            }

            // Compilation happens on every refresh, and the template may rewrite the code parts,
            // so SourceCodeParts is replaced with what was actually compiled.
            ScriptCalculatorFactory.CreateCalculatorResult createCalculatorResult = ScriptCalculatorFactory.CreateCalculator(this);

            SourceCodeParts = createCalculatorResult.SourceCodeParts;
            _calculator = createCalculatorResult.Calculator;
            
            if (createCalculatorResult.Errors != null && createCalculatorResult.Errors.Length > 0)
            {
                // Compiler messages are joined into one result and attached to the SourceCodeParts
                // property, so the error points at the code.
                modelCheckResults.Add(new ModelCheckResult() { IsLocalized = true, Message = string.Join(Environment.NewLine, createCalculatorResult.Errors), Source = CalculationDescription.EncodeModelCheckResultPropertySource(Name, "SourceCodeParts") });
            }

            if (!modelCheckResults.Any())
            {
                // Null means the refresh found nothing to report.
                return null;
            }

            return modelCheckResults.ToArray();
        }

        protected override ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken)
        {
            if (_calculator == null)
            {
                return null;
            }

            // Init runs lazily on the first calculation, using the output definitions registered
            // during refresh.
            if (!_calculator.IsInitialized)
            {
                _calculator.Init(Outputs);
            }

            return _calculator.Calculate(inputs);
        }
    }
}
