using System;
using System.Collections.Generic;
using System.ComponentModel;
using System.Linq;
using System.Threading;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Math.Calculation
{
    /// <summary>
    /// Base for configurable calculations: derived classes declare inputs, outputs and options in
    /// OnInit and OnRefresh, and Calculate wraps OnCalculate with configuration checks,
    /// invalid-input handling and flag propagation.
    /// </summary>
    public abstract class CalculationBase: ICalculation
    {
        #region Core

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        protected abstract bool OnInit();

        /// <summary>
        /// Deinitializes this instance.
        /// </summary>
        protected abstract void OnDeInit();

        /// <summary>
        /// Refreshes this instance.
        /// </summary>
        /// <returns>
        /// Array of <see cref="ModelCheckResult"/>, otherwise <c>null</c>.
        /// </returns>
        protected abstract ModelCheckResult[] OnRefresh();

        /// <summary>
        /// Calculates the specified inputs.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The calculation results.</returns>
        protected abstract ResultCollection OnCalculate(ResultCollection inputs, CancellationToken cancellationToken);

        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationBase"/> class.
        /// </summary>
        protected CalculationBase()
        {
            Inputs = new InputResultDefinitionCollection();
            Outputs = new OutputResultDefinitionCollection();
            // Options are read before the calculation attribute so that SetDefaultOptions below
            // can write defaults into a collection that already exists.
            Options = CalculationReflector.GetDefaultOptions(this);

            // CalculationType and Name start out equal; Name changes later only through
            // SetDescription or a derived class.
            var details = CalculationReflector.GetCalculationAttribute(this);
            CalculationType = details.CalculationType;
            Name = details.CalculationType;
            CalculationCategory = details.Category;
            Importance = details.Importance;

            // Defaults are applied last, after the identity fields are set, so reflection sees a
            // fully identified instance.
            CalculationReflector.SetDefaultOptions(this);
        }

        #endregion

        /// <summary>
        /// Type of the calculation.
        /// </summary>
        /// <value>
        /// The type of the calculation.
        /// </value>
        public string CalculationType { get; }

        /// <summary>
        /// Name of the calculation.
        /// </summary>
        /// <value>
        /// The name.
        /// </value>
        public string Name { get; protected set; }

        /// <summary>
        /// Calculation category.
        /// </summary>
        public string CalculationCategory { get; }

        /// <summary>
        /// Calculation importance, when multiple calculations are possible. The higher the number the more important the calculation is.
        /// </summary>
        public int Importance { get; }

        /// <summary>
        /// "<c>true</c>" if this instance can calculate even if there are invalid inputs.
        /// </summary>
        public virtual bool MayCalculateResultFromInvalidInput { get; set; } = false;

        /// <summary>
        /// "<c>true</c>" if this instance can calculate even if there are invalid inputs.
        /// </summary>
        public virtual bool CanCalculateResultFromInvalidInput => true;

        /// <summary>
        /// "<c>true</c>" if this instance can execute concurrently.
        /// </summary>
        public virtual bool CanExecuteConcurrently => !(this is ICalculationReset);

        /// <summary>
        /// Indicates how many instances can execute concurrently.
        /// </summary>
        /// <remarks>
        /// Note: <see cref="CanExecuteConcurrently"/> is not available anymore, please use <see cref="MaxNumberOfInstancesCalculatingInParallel"/> instead. 
        /// "<see cref="Int32.MaxValue"/>" indicates, that there is no limitation for executing a calculation in parallel.
        /// </remarks>
        public virtual int MaxNumberOfInstancesCalculatingInParallel => Int32.MaxValue;

        /// <summary>
        /// Estimated cost of the <see cref="M:CalculationBase.Calculate"/> method.
        /// Calculations are executed in parallel, but the result collection is only signed, when all calculations are done.
        /// "<see cref="Int32.MaxValue"/>" declares the calculation to be expensive. This will trigger certain optimizations within the scheduler.
        /// Negative values are not allowed!
        /// </summary>
        /// <remarks>
        /// Note: <see cref="CanExecuteConcurrently"/> is not available anymore, please use <see cref="MaxNumberOfInstancesCalculatingInParallel"/> instead. 
        /// </remarks>
        public virtual int EstimatedCost => 100;

        /// <summary>
        /// Gets if this instance is initialized.
        /// </summary>
        public bool IsInitialized { get; private set; }

        /// <summary>
        /// Gets or sets the options.
        /// </summary>
        public CalculationOptions Options { get; protected set; }

        /// <summary>
        /// Gets or sets the inputs.
        /// </summary>
        public InputResultDefinitionCollection Inputs { get; protected set; }

        /// <summary>
        /// Gets or sets the outputs.
        /// </summary>
        public OutputResultDefinitionCollection Outputs { get; protected set; }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public virtual void Init()
        {
            // Init without a description rebuilds everything from scratch: inputs and outputs are
            // cleared and options reset, so OnInit must declare them again.
            Inputs.Clear();
            Outputs.Clear();
            Options = CalculationReflector.GetDefaultOptions(this);
            CalculationReflector.SetDefaultOptions(this);
            // IsInitialized is exactly what OnInit returns; when it is false, Calculate throws
            // until Init succeeds.
            IsInitialized = OnInit();
            // The model check results of this refresh are discarded; only SetDescription reports
            // them.
            OnRefresh();
        }

        /// <summary>
        /// Initializes this instance.
        /// </summary>
        public virtual void Init(CalculationDescription description)
        {
            // The description is applied before OnInit, so OnInit sees the configured inputs,
            // outputs and options.
            SetDescription(description);
            IsInitialized = OnInit();
        }

        /// <summary>
        /// Deinitializes this instance.
        /// </summary>
        public virtual void DeInit()
        {
            OnDeInit();
            IsInitialized = false;
        }

        /// <summary>
        /// Sets the specified description.
        /// </summary>
        /// <param name="calculationDescription">The calculation description.</param>
        /// <returns>
        /// The model check results, otherwise <c>null</c>.
        /// </returns>
        public virtual ModelCheckResult[] SetDescription(CalculationDescription calculationDescription)
        {
            // Name must be set before the refresh, because CreateRefreshResult encodes Name into
            // the source of each result.
            Name = calculationDescription.CalculationName;

            // Inputs and outputs are cleared and options set here, so OnRefresh declares them
            // again against the configured option values.
            UpdateCalculationBeforeRefresh(calculationDescription);

            // Refresh
            var refreshResults = OnRefresh();

            var result = new List<ModelCheckResult>();

            if(refreshResults != null)
            {
                result.AddRange(refreshResults);
            }

            // create inputs
            foreach(var input in Inputs)
            {
                // Inputs are matched by label only. If the description has two entries with the
                // same label, the first one wins.
                var calcInput = calculationDescription.Inputs.FirstOrDefault(x => x.ResultLabel == input.ResultLabel);
                if(calcInput?.Output != null)
                {
                    // The referenced output is cloned so that later edits to the description do
                    // not change this calculation.
                    input.Output = calcInput.Output.Clone();
                }
                else
                {
                    // A missing optional input leaves Output null, which Calculate accepts; a
                    // missing required input is reported here but is only enforced at Calculate
                    // time.
                    if (!input.IsOptional)
                    {
                        result.Add(new ModelCheckResult()
                        {
                            IsLocalized = false,
                            Message = "Product_Calculation_InputNotSet",
                            Type = ModelCheckResultType.Error,
                            Source = CalculationDescription.EncodeModelCheckResultSource(calculationDescription, input),
                        });
                    }
                }
            }

            // at least one input may not be a constant
            if(calculationDescription.Inputs.All(i => i.Output is ConstantResultDescription) && calculationDescription.Inputs.Any())
            {
                // The Any() check keeps a description with no inputs from being reported, since
                // All() is true on an empty sequence.
                result.Add(new ModelCheckResult()
                {
                    IsLocalized = false,
                    Message = "Product_Calculation_InputAllConstant",
                    Type = ModelCheckResultType.Error,
                    Source = CalculationDescription.EncodeModelCheckResultSource(calculationDescription),
                });
            }

            foreach(var output in calculationDescription.Outputs)
            {
                // Outputs are matched by label and category together, the same key that AddOutput
                // keeps unique. An entry without Output matches nothing.
                var matching = Outputs.Where(x => x.Output != null).FirstOrDefault(x => (output.Output != null) && (x.Output.ResultLabel == output.Output.ResultLabel) && (x.Output.ResultCategory == output.Output.ResultCategory));
                if(matching != null)
                {
                    if(output.Output != null)
                    {
                        // Only identity and display fields are copied from the description; the
                        // result type and other fields declared by OnRefresh are kept.
                        matching.Output.ResultID = output.Output.ResultID;
                        matching.Output.GlobalResultId = output.Output.GlobalResultId;
                        matching.Output.TrendID = output.Output.TrendID;
                        matching.Output.UnitLabel = output.Output.UnitLabel;
                        matching.Output.CustomLabel = output.Output.CustomLabel;
                    }
                    // Outputs in the description that have no declared match are ignored silently.
                    matching.IsEnabled = output.IsEnabled;
                }
            }

            // Every output records the distinct result IDs of all configured inputs. Example: two
            // inputs bound to the same result yield one ID.
            var inputResults = Inputs.Where(x => x.Output != null).Select(x => x.Output.ResultID).Distinct().ToList();
            foreach(var res in Outputs)
            {
                res.Output.Inputs = inputResults;
            }

            // Null rather than an empty array means there is nothing to report.
            return !result.Any() ? null : result.ToArray();
        }
        

        /// <summary>
        /// Updates calculation before <see cref="OnRefresh"/> is called in <see cref="SetDescription"/>.
        /// </summary>
        /// <param name="calculationDescription">Calculation description.</param>
        protected virtual void UpdateCalculationBeforeRefresh(CalculationDescription calculationDescription)
        {
            Inputs.Clear();
            Outputs.Clear();
            CalculationReflector.SetProperties(this, calculationDescription.Options);
        }

        /// <summary>
        /// Gets the description.
        /// </summary>
        /// <returns>Description of the calculation.</returns>
        public virtual CalculationDescription GetDescription()
        {
            // Inputs and outputs are cloned, so the caller can change the description without
            // affecting this instance.
            var description = new CalculationDescription()
            {
                CalculationType = CalculationType,
                CalculationName = Name,
                CalculationCategory = CalculationCategory,
                Importance = Importance,
                Options = CalculationReflector.GetCalculationOptions(this),
                Inputs = Inputs.Clone(),
                Outputs = Outputs.Clone(),
            };
            return description;
        }

        /// <summary>
        /// Calculates the specified signal.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <param name="cancellationToken">Cancellation token.</param>
        /// <returns>The calculation results according to <see cref="Outputs"/>.</returns>
        public ResultCollection Calculate(ResultCollection inputs, CancellationToken cancellationToken)
        {
            // check
            if(!IsInitialized)
            {
                throw new NotInitializedException("Calculation is not initialized. Please call Init() first.");
            }

            // check inputs

            foreach(var input in Inputs)
            {
                // This is the enforcement point for required inputs that SetDescription only
                // reported.
                if(!input.IsOptional && input.Output == null)
                {
                    throw new ArgumentException("Input result with name '" + input.ResultLabel + "' not configured.");
                }

                // Each configured input must be present in the supplied collection by ResultID;
                // optional unconfigured inputs are skipped.
                if(input.Output != null && !inputs.Any(x => x.Info.ResultID.Equals(input.Output.ResultID)))
                {
                    throw new ArgumentException("Input result with name '" + input.ResultLabel + "' missing.");
                }
            }

            ResultCollection results;
            // OnCalculate is skipped unless the calculation both allows and supports invalid
            // input. Any input flagged Inaccurate then produces placeholder results.
            if(!(MayCalculateResultFromInvalidInput && CanCalculateResultFromInvalidInput) && !IsInputDataValid(inputs))
            {
                // return invalid results
                List<IResult> outputs = new List<IResult>();
                foreach(var output in Outputs)
                {
                    if(!output.IsEnabled)
                    {
                        continue;
                    }

                    // Only Double, Spectrum and SpectrumArray outputs get placeholders; disabled
                    // outputs and other types are left out of the result.
                    switch (output.OutputType)
                    {
                        case ResultType.Double:
                        {
                            // Placeholders are derived from inputs[0], so this path needs at least
                            // one input in the collection.
                            var res = inputs[0].CreateDoubleResult(output.Output.Clone(), Double.NaN);
                            res.Error = ToleranceLevel.Inaccurate;
                            outputs.Add(res);
                        }
                            break;

                        case ResultType.Spectrum:
                        {
                            var res = inputs[0].CreateSpectrumResult(output.Output.Clone(), new Spectrum(Array.Empty<double>(), Array.Empty<double>()));
                            res.Error = ToleranceLevel.Inaccurate;
                            outputs.Add(res);
                        }
                            break;

                        case ResultType.SpectrumArray:
                        {
                            var res = inputs[0].CreateSpectrumArrayResult(output.Output.Clone(), new SpectrumCollection());
                            res.Error = ToleranceLevel.Inaccurate;
                            outputs.Add(res);
                        }
                            break;
                    } 
                }

                results = new ResultCollection(outputs.ToArray());
            }
            else
            {
                results = OnCalculate(inputs, cancellationToken);
            }

            // A null from OnCalculate is passed through without flag handling.
            if(results == null)
            {
                return null;
            }

            if(!AssignsInputResultFlagsInOnCalculate)
            {
                var inputFlags = GetInputResultFlags(inputs);
                // Input flags sit in the low byte and the matching output flags sit one byte
                // higher. Example: 0x04 becomes 0x0400.
                inputFlags = (ResultFlags)(((int)inputFlags & 0xFF) << 8); // translate all "InputXyz" flags to "Xyz" flags.

                foreach(IResult result in results)
                {
                    // This replaces any flags that OnCalculate set on the result; overriding
                    // AssignsInputResultFlagsInOnCalculate keeps them.
                    ApplyInputResultFlags(result, inputFlags);
                }
            }

            return results;
        }

        /// <summary>
        /// Derived classes return true when OnCalculate sets the result flags itself, which
        /// suppresses the overwrite in Calculate.
        /// </summary>
        protected virtual bool AssignsInputResultFlagsInOnCalculate
        {
            get { return false; }
        }

        protected virtual ResultFlags GetInputResultFlags(ResultCollection inputs)
        {
            // ORs together the flags of all inputs; an empty input collection gives None.
            return inputs.Select(x => x.ResultFlags).Aggregate(ResultFlags.None, (x, a) => x | a);
        }

        protected static void ApplyInputResultFlags(IResult result, ResultFlags inputFlags)
        {
            // assign flags
            result.ResultFlags = inputFlags;
            // assign invalid reason
            if (result.InvalidOrUnsafeReason.IsInvalidReason() || inputFlags.HasFlag(ResultFlags.InputInvalid))
            {
                result.ResultFlags |= ResultFlags.Invalid;
            }
            else if (result.InvalidOrUnsafeReason.IsUnsafeReason() || inputFlags.HasFlag(ResultFlags.InputUnsafe))
            {
                result.ResultFlags |= ResultFlags.Unsafe;
            }

            // assign path evaluation flag
            if (inputFlags.HasFlag(ResultFlags.InputSimulated))
            {
                result.ResultFlags |= ResultFlags.Simulated;
            }
        }

        /// <summary>
        /// Returns a <see cref="String"/> that represents this instance.
        /// </summary>
        /// <returns>
        /// A <see cref="String"/> that represents this instance.
        /// </returns>
        public override string ToString()
        {
            return CalculationType;
        }

        /// <summary>
        /// Creates a refresh result.
        /// </summary>
        /// <param name="message">The message.</param>
        /// <param name="targetPropertyName">The target property name.</param>
        /// <param name="severity">The severity.</param>
        /// <returns>A new instance of <see cref="ModelCheckResult"/>.</returns>
        protected ModelCheckResult CreateRefreshResult(string message, string targetPropertyName,
           ModelCheckResultType severity = ModelCheckResultType.Warning)
        {
            return new ModelCheckResult
            {
                Message = message,
                Source = CalculationDescription.EncodeModelCheckResultPropertySource(Name, targetPropertyName),
                Type = severity,
            };
        }

        /// <summary>
        /// Adds the option.
        /// </summary>
        /// <typeparam name="T">Type of the value.</typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="category">The category.</param>
        /// <param name="sortOrder">the sort oder of the property.</param>
        /// <remarks>
        /// If the specified option already exists the old one will NOT be overwritten.
        /// </remarks>
        protected void AddOption<T>(string propertyName, string category = "", uint sortOrder = 100)
        {
            // The first declaration wins. A second AddOption with the same name, even with a
            // different type, is ignored.
            if (Options.Contains(propertyName))
            {
                return;
            }

            Property option = new Property(propertyName, typeof(T))
            {
                Category = category,
                SortOrder = sortOrder
            };
            Options.Add(option);
        }

        /// <summary>
        /// Adds the option.
        /// </summary>
        /// <typeparam name="T"></typeparam>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">The value.</param>
        /// <param name="category">The category.</param>
        /// <param name="sortOrder">the sort oder of the property.</param>
        /// <remarks>
        /// If the specified option already exits the old one will NOT be overwritten.
        /// </remarks>
        protected void AddOption<T>(string propertyName, T value, string category = "", uint sortOrder = 100)
        {
            if (Options.Contains(propertyName))
            {
                return;
            }

            Property option = new Property(propertyName, typeof(T), value)
            {
                Category = category,
                SortOrder = sortOrder
            };
            Options.Add(option);
        }

        /// <summary>
        /// Removes the option.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        protected void RemoveOption(string propertyName)
        {
            if(Options.Contains(propertyName))
            {
                Options.Remove(propertyName);
            }
        }

        /// <summary>
        /// Adds an input.
        /// </summary>
        /// <param name="resultInfo">The result info.</param>
        /// <param name="possibleInputTypes">The possible input types.</param>
        protected void AddInput(string resultInfo, params ResultType[] possibleInputTypes)
        {
            this.AddInput(resultInfo, false, possibleInputTypes);
        }

        /// <summary>
        /// Adds an input.
        /// </summary>
        /// <param name="resultInfo">The result info.</param>
        /// <param name="isOptional">"<c>true</c>" if input is optional.</param>
        /// <param name="possibleInputTypes">The possible input types.</param>
        protected void AddInput(string resultInfo, bool isOptional, params ResultType[] possibleInputTypes)
        {
            AddInput(resultInfo, null, isOptional, possibleInputTypes);
        }

        /// <summary>
        /// Adds an input.
        /// </summary>
        /// <param name="resultInfo">The result info.</param>
        /// <param name="category">The category.</param>
        /// <param name="possibleInputTypes">The possible input types.</param>
        protected void AddInput(string resultInfo, string category, params ResultType[] possibleInputTypes)
        {
            this.AddInput(resultInfo, category, false, possibleInputTypes);
        }

        /// <summary>
        /// Adds an input.
        /// </summary>
        /// <param name="resultInfo">The result info.</param>
        /// <param name="category">The category.</param>
        /// <param name="isOptional">"<c>true</c>" if input is optional.</param>
        /// <param name="possibleInputTypes">The possible input types.</param>
        protected void AddInput(string resultInfo, string category, bool isOptional, params ResultType[] possibleInputTypes)
        {
            // Inputs are unique by label; a repeated call keeps the first definition, including
            // its optionality and types.
            if (Inputs.All(x => x.ResultLabel != resultInfo))
            {
                Inputs.Add(new InputResultDefinition(resultInfo, category, isOptional, possibleInputTypes, null));
            }
        }

  
        /// <summary>
        /// Adds an output.
        /// </summary>
        /// <param name="resultName">Name of the result.</param>
        /// <param name="resultType">Type of the result.</param>
        /// <param name="category">The category.</param>
        /// <param name="enabled">"<c>true</c>" calculates the output instead of returning invalid value.</param>
        /// <param name="unitLabel">Unit label.</param>
        /// <returns>A resul description with an unique id.</returns>
        protected OutputResultDefinition AddOutput(string resultName, ResultType resultType, string category = null, bool enabled = true, string unitLabel = null)
        {
            // Each call creates a new ResultID, so IDs are not stable across refreshes unless
            // SetDescription copies them back.
            return AddOutput(new ResultDescription(Guid.NewGuid(), resultName, category, Name) { UnitLabel = unitLabel }, resultType, enabled);
        }

        /// <summary>
        /// Adds an output.
        /// </summary>
        /// <param name="resultName">Name of the result.</param>
        /// <param name="resultType">Type of the result.</param>
        /// <param name="category">The category.</param>
        /// <param name="extendedInfo">Extended info about result.</param>
        /// <param name="calculate">"<c>true</c>" calculates the output instead of returning invalid value.</param>
        /// <param name="sourceType">Source type of the result description.</param>
        /// <returns>A resul description with an unique id.</returns>
        protected OutputResultDefinition AddOutput(string resultName, ResultType resultType, string category, ResultTypeExtendedInfoBase extendedInfo, bool calculate = true, ResultSourceType sourceType = ResultSourceType.ProcessController)
        {
            return AddOutput(new ResultDescription(Guid.NewGuid(), resultName, category, Name) { ResultTypeExtendedInfo = extendedInfo, ResultSourceType = sourceType }, resultType, calculate);
        }

        /// <summary>
        /// Adds an output.
        /// </summary>
        /// <param name="resultDescription">Result description.</param>
        /// <param name="resultType">Type of the result.</param>
        /// <param name="calculate">"<c>true</c>" calculates the output instead of returning invalid value.</param>
        /// <returns>A result description with an unique id.</returns>
        protected OutputResultDefinition AddOutput(ResultDescription resultDescription, ResultType resultType, bool calculate)
        {
            // Duplicates are rejected both by ID and by the label-plus-category pair, because
            // SetDescription matches outputs by that pair.
            if(Outputs.Any(x => x.Output.ResultID == resultDescription.ResultID))
            {
                throw new Exception($"Result description with ID '{resultDescription.ResultID}' has already been added.");
            }

            if(Outputs.Any(x => (x.Output.ResultLabel == resultDescription.ResultLabel) && (x.Output.ResultCategory == resultDescription.ResultCategory)))
            {
                throw new Exception("Result description with label '" + resultDescription.ResultLabel + "' in category '" + resultDescription.ResultCategory + "' has already been added.");
            }

            if (resultType == ResultType.Double)
            {
                // Only Double outputs get a trend ID; SetDescription may later overwrite it with
                // the stored one.
                resultDescription.TrendID = Guid.NewGuid();
            }

            var result = new OutputResultDefinition(resultType, calculate, resultDescription);
            Outputs.Add(result);
            return result;
        }

        /// <summary>
        /// Removes the input.
        /// </summary>
        /// <param name="resultLabel">The result info.</param>
        protected void RemoveInput(string resultLabel)
        {
            var info = Inputs.FirstOrDefault(x => x.ResultLabel == resultLabel);
            if (info != null)
            {
                Inputs.Remove(info);
            }
        }

        /// <summary>
        /// Removes the output.
        /// </summary>
        /// <param name="resultLabel">Name of the result.</param>
        protected void RemoveOutput(string resultLabel)
        {
            // Removes by label alone; when categories differ, the first match is taken.
            var info = Outputs.FirstOrDefault(x => x.Output.ResultLabel == resultLabel);
            if (info != null)
            {
                Outputs.Remove(info);
            }
        }

        /// <summary>
        /// Determines whether the result for the specified name is enabled.
        /// </summary>
        /// <param name="resultLabel">Name of the result.</param>
        /// <returns>
        /// "<c>true</c>" if the result is enabled; "<c>false</c>" otherwise.
        /// </returns>
        protected bool IsEnabled(string resultLabel)
        {
            // Compares labels only, so labels repeated across categories resolve to the first
            // output.
            var output = Outputs.FirstOrDefault(x => x.Output.ResultLabel.Equals(resultLabel));
            return output != null && output.IsEnabled;
        }

        /// <summary>
        /// Clear the <see cref="Outputs"/>.
        /// </summary>
        protected void ClearOutput()
        {
            this.Outputs.Clear();
        }

        /// <summary>
        /// Gets the input <see cref="IResult"/>, specified by the input definition.
        /// </summary>
        /// <param name="inputs">Input list.</param>
        /// <param name="inputResult">Input <see cref="IResult"/> definition.</param>
        /// <returns><see cref="IResult"/>, otherwise "<c>null</c>."</returns>
        protected static IResult GetInput(ResultCollection inputs, InputResultDefinition inputResult)
        {
            if (inputs == null || inputResult?.Output == null)
            {
                return null;
            }

            var resultId = inputResult.Output.ResultID;
            return inputs[resultId];
        }

        /// <summary>
        /// Changes the property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="isEnabled">"<c>true</c>" if result is enabled.</param>
        /// <param name="isWritable">"<c>true</c>" if value can be changed.</param>
        protected void ChangeProperty(string propertyName, bool isEnabled, bool isWritable)
        {
            ChangeProperty(propertyName, isEnabled, isWritable, null);
        }

        /// <summary>
        /// Changes the property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="isEnabled">"<c>true</c>" if result is enabled.</param>
        /// <param name="isWritable">"<c>true</c>" if value can be changed.</param>
        /// <param name="availableValues">The list of available values.</param>
        protected void ChangeProperty(string propertyName, bool isEnabled, bool isWritable, object[] availableValues)
        {
            // The indexer on Options is expected to return null for an unknown name, which becomes
            // an ArgumentException here.
            var prop = Options[propertyName];
            if (prop == null)
            {
                throw new ArgumentException("Property with name " + propertyName + " not available.", "propertyName");
            }

            prop.IsReadOnly = !isWritable;
            prop.IsVisible = isEnabled;
            // Passing null for availableValues clears any previous list.
            prop.AvailableValues = availableValues;
        }

        /// <summary>
        /// Changes the property.
        /// </summary>
        /// <param name="propertyName">Name of the property.</param>
        /// <param name="value">New value</param>
        /// <exception cref="System.ArgumentException">if property does not exist in <see cref="Options"/>.</exception>
        protected void ChangePropertyValue(string propertyName, object value)
        {
            var prop = Options[propertyName];
            if (prop == null)
            {
                throw new ArgumentException("Property with name " + propertyName + " not available.", "propertyName");
            }

            prop.Value = value;
        }

        /// <summary>
        /// Checks for valid inputs.
        /// </summary>
        /// <param name="inputs">The input results.</param>
        /// <param name="results">The results. "<c>ToleranceLevel.Inaccurate</c>" is set to every result.</param>
        /// <returns>"<c>true</c>" if inputs are valid.</returns>
        protected static bool CheckForValidInputs(ResultCollection inputs, ResultCollection results)
        {
            foreach(var input in inputs)
            {
                if(input.Error == ToleranceLevel.Inaccurate)
                {
                    // Marks every result Inaccurate as soon as one input is Inaccurate, and
                    // returns false.
                    foreach(var result in results)
                    {
                        result.Error = ToleranceLevel.Inaccurate;
                    }
                    return false;
                }
            }

            return true;
        }

        /// <summary>
        /// Determines whether input data are valid.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <returns>"<c>true</c>" if valid.</returns>
        protected static bool IsInputDataValid(ResultCollection inputs)
        {
            return !inputs.Any(input => input.Error == ToleranceLevel.Inaccurate);
        }

        /// <summary>
        /// Gets the <see cref="IResult"/> to use for creating new <see cref="IResult"/>s in the calculation.
        /// By default the first input <see cref="IResult"/> that is not a <see cref="ConstantResultDescription"/>
        /// or, if all inputs (if any) are constants, the first input <see cref="IResult"/>(if any) is used.
        /// If no inputs are specified <c>null</c> is returned.
        /// </summary>
        /// <param name="inputs">The inputs.</param>
        /// <returns>An input <see cref="IResult"/>that may be used for creating new <see cref="IResult"/>s in the calculation.</returns>
        protected static IResult GetInputToDeriveResultsFrom(ResultCollection inputs)
        {
            // Prefers a non-constant input so that derived results inherit real measurement
            // context. Returns null only for an empty collection.
            return inputs.FirstOrDefault(x => !(x.Info is ConstantResultDescription)) ?? inputs.FirstOrDefault();
        }
    }
}
