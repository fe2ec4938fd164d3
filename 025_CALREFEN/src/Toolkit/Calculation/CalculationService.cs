/*
 * Runs a set of configured calculations over incoming results. The constructor builds each
 * calculation from its description and sorts it by whether it is fed by buffered results, only by
 * constant inputs, or by no inputs. Init decodes the constant input values and starts a background
 * thread. StartCalculate queues results for that thread, which drains the queue in batches, runs
 * Calculate and raises ResultAvailable. Calculate reads each calculation's other inputs from the
 * result buffer by identifier and writes the outputs back there, which also keeps a calculation
 * from running twice for one identifier. NewGroupStarted runs the constant and no-input
 * calculations, and DeInit stops the thread.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Interface;

namespace CALREFEN.Toolkit.Calculation
{
    public class CalculationService : ICalculationService
    {
        #region Private fields
        /// <summary>
        /// May be null. In that case GetResultFromBuffer finds nothing, not even constants, and
        /// AddResultToBuffer stores nothing.
        /// </summary>
        private readonly ICalculationResultBuffer _calculationResultBuffer;
        private readonly IResultFactory _resultFactory;
        private readonly CalculationDescriptionCollection _calculationDescriptions;
        private Thread _thread;
        /// <summary>
        /// Holds every calculation that was created, initialised and described without error.
        /// Calculate, Reset and DeInit iterate it.
        /// </summary>
        private readonly CalculationCollection _calculations = new CalculationCollection();
        /// <summary>
        /// Decoded constant values keyed by result ID, filled in Init and set to null in DeInit. It
        /// stays null if no description has a constant input. Together with the description
        /// dictionary below, it backs CreateConstantResult and NewGroupStarted.
        /// </summary>
        private Dictionary<Guid, object> _constantResultValues;
        private Dictionary<Guid, ConstantResultDescription> _constantResultDescriptions;
        /// <summary>
        /// Manual reset, so once DeInit sets it, every stop check in the worker loop sees it until
        /// Init resets it.
        /// </summary>
        private readonly ManualResetEvent _threadStopEvent = new ManualResetEvent(false);
        /// <summary>
        /// Auto reset: each Set wakes the worker at most once, and several StartCalculate calls
        /// made before it wakes are handled as one batch.
        /// </summary>
        private readonly AutoResetEvent _threadStartCalculateEvent = new AutoResetEvent(false);
        /// <summary>
        /// Results waiting for the worker thread. Both adding and draining happen under the lock
        /// object below.
        /// </summary>
        private readonly ResultCollection _startCalculateInputList = new ResultCollection();
        private readonly object _startCalculateInputListLockObject = new object();
        /// <summary>
        /// Both special lists are set to null by the constructor when empty, so later code tests
        /// for null instead of counting.
        /// </summary>
        private CalculationCollection _constantCalculations;
        private CalculationCollection _noInputCalculations;
        #endregion

        #region Properties
        /// <summary>
        /// Copied into each calculation's MayCalculateResultFromInvalidInput as it is created, so
        /// changing it later does not reach existing calculations.
        /// </summary>
        public bool CalculationsMayCalculateResultFromInvalidInput { get; protected set; }
        /// <summary>
        /// Values of the public static string fields declared directly on MathCalculationFactory,
        /// read by reflection in the constructor. A calculation type in this list is not treated as
        /// a no-input calculation even when it has no inputs.
        /// </summary>
        public List<string> ToolkitCalculationNames { get; }
        #endregion

        #region Constructors
        public CalculationService(
            ICalculationProvider calculationProvider,
            ICalculationResultBuffer calculationResultBuffer,
            CalculationDescriptionCollection calculationDescriptions,
            IResultFactory resultFactory,
            bool calculationsMayCalculateResultFromInvalidInput)
        {
            if (calculationProvider == null)
                throw new ArgumentNullException("calculationProvider");
            if (calculationDescriptions == null)
                throw new ArgumentNullException("calculationDescriptions");
            if (resultFactory == null)
                throw new ArgumentNullException(nameof(resultFactory));

            // An empty description collection is rejected, but the result buffer is not checked
            // and may be null.
            if (calculationDescriptions.Count < 1)
            {
                throw new ArgumentException("No calculations specified.", nameof(calculationDescriptions));
            }

                CalculationsMayCalculateResultFromInvalidInput = calculationsMayCalculateResultFromInvalidInput;
            _calculationResultBuffer = calculationResultBuffer;
            _calculationDescriptions = calculationDescriptions;
            _resultFactory = resultFactory;
            ToolkitCalculationNames = typeof(MathCalculationFactory).GetFields(BindingFlags.DeclaredOnly | BindingFlags.Static | BindingFlags.Public)
                .Where(x => x.FieldType == typeof(string))
                .Select(x => (string)x.GetValue(null))
                .ToList();

            _noInputCalculations = new CalculationCollection();
            _constantCalculations = new CalculationCollection();
            foreach (var calculationDescription in _calculationDescriptions)
            {
                ICalculation calculation;

                // A calculation that cannot be created, initialised or described is logged and
                // left out, so one bad description does not stop the others from loading.
                try
                {
                    calculation = calculationProvider.CreateCalculation(calculationDescription.CalculationType);
                    if (calculation == null)
                    {
                        throw new CalculationException("No calculation available for '{0}'", calculationDescription.CalculationType);
                    }

                    calculation.MayCalculateResultFromInvalidInput = CalculationsMayCalculateResultFromInvalidInput;
                    calculation.Init();
                    calculation.SetDescription(calculationDescription);
                }
                catch (Exception exception)
                {
                    calculation = null;
                    Logger.Error(exception);
                }

                if (calculation != null)
                {
                    _calculations.Add(calculation);
                    // A calculation with no inputs whose type is not in ToolkitCalculationNames
                    // goes to the no-input list; otherwise it goes to the constant list if every
                    // input is constant. All is true for an empty input list, so a no-input
                    // calculation whose type is in ToolkitCalculationNames lands in the constant
                    // list. A calculation with any buffered input is in neither list but stays in
                    // _calculations.
                    if (!calculation.Inputs.Any() && !ToolkitCalculationNames.Contains(calculation.CalculationType))
                    {
                        _noInputCalculations.Add(calculation);
                    }
                    else if (calculation.Inputs.All(x => x.Output is ConstantResultDescription))
                    {
                        _constantCalculations.Add(calculation);
                    }
                }
            }

            if (!_noInputCalculations.Any())
                _noInputCalculations = null;

            if (!_constantCalculations.Any())
                _constantCalculations = null;

            // The thread is created here but only started in Init. A Thread cannot be started a
            // second time, so Init creates a new one after DeInit.
            _thread = new Thread(CalculationThread)
            {
                Name = "CalculationService",
                IsBackground = true
            };
            IsInitialized = false;
        }
        #endregion

        #region Properties
        public bool IsInitialized { get; private set; }
        public IEventManager EventManager
        {
            get { return ServiceLocator.Get<IEventManager>(); }
        }
        #endregion

        #region Methods of ICalculationService

        public void Init()
        {
            // A second Init has no effect. After DeInit, Init decodes the constants again and
            // starts a new thread.
            if (IsInitialized)
                return;

            if (_resultFactory != null)
            {
                foreach (var calculationDescription in _calculationDescriptions)
                {
                    // Constants are collected from all descriptions, including those whose
                    // calculation failed to load in the constructor.
                    foreach (var constantResultDescription in calculationDescription.Inputs.Select(x => x.Output).OfType<ConstantResultDescription>())
                    {
                        if (_constantResultValues == null)
                        {
                            _constantResultValues = new Dictionary<Guid, object>();
                            _constantResultDescriptions = new Dictionary<Guid, ConstantResultDescription>();
                        }

                        object value = null;

                        try
                        {
                            value = ConstantResultValueDecoder.GetValue(constantResultDescription);
                        }
                        catch (Exception exception)
                        {
                            Logger.Error(exception);
                            InvokeSystemEvent("Error while trying to decode constant result value ".Localize() + constantResultDescription.GetResultName() + ".", LogLevel.Warning, exception);
                        }


                        // A value that fails to decode, or decodes to null, is left out of both
                        // dictionaries. CreateConstantResult then returns null for it, and
                        // NewGroupStarted skips calculations that need it.
                        if (value != null)
                        {
                            // The indexer is used so that the same constant used as an input by
                            // two calculations is stored once instead of making Init fail.
                            _constantResultValues[constantResultDescription.ResultID] = value;
                            _constantResultDescriptions[constantResultDescription.ResultID] = constantResultDescription;
                        }
                    }
                }
            }

            _threadStopEvent.Reset();
            // ThreadState has the Unstarted flag only before the first Start. The constructor's
            // thread serves the first Init, and a fresh thread is needed once that one has been
            // started.
            if ((_thread.ThreadState & ThreadState.Unstarted) == 0)
            {
                _thread = new Thread(CalculationThread)
                {
                    Name = "CalculationService",
                    IsBackground = true
                };
            }
            _thread.Start();
            IsInitialized = true;
        }


        public void DeInit()
        {
            if (!IsInitialized)
                return;

            // The start event is set after the stop event so the worker wakes from its 50 ms wait
            // at once; it checks the stop event right after waking.
            _threadStopEvent.Set();
            _threadStartCalculateEvent.Set();

            // The worker gets one second to leave its loop. If it is still running, Abort is tried
            // and any exception from it is logged.
            if (!_thread.Join(1000))
            {
                try { _thread.Abort(); }
                catch (Exception exception) { Logger.Error(exception); }
            }

            // Calculations are deinitialised only after the worker has ended or been aborted. The
            // constant dictionaries are cleared so the next Init decodes them again.
            foreach (var calculation in _calculations)
            {
                calculation.DeInit();
            }
            _constantResultValues = null;
            _constantResultDescriptions = null;
            IsInitialized = false;
        }


        public event ResultAvailableEventHandler ResultAvailable;
        public event CalculationCalculatedEventHandler CalculationCalculated;

        /// <summary>
        /// Runs every calculation that takes this result as an input and returns their outputs, or
        /// null when no calculation uses it. A calculation is skipped when any of its enabled
        /// outputs is already buffered for the input's identifier.
        /// </summary>
        public ResultCollection Calculate(IResult input)
        {
            var calculationsForInput = _calculations.GetCalculationsForInput(input);
            if (calculationsForInput == null || calculationsForInput.Count == 0)
                return null;

            ResultCollection allResults = new ResultCollection();
            foreach (ICalculation calculation in calculationsForInput)
            {
                if (OutputAlreadyCalculatedForInput(input, calculation))
                    continue;

                ResultCollection calculateResults = new ResultCollection();
                ResultCollection inputsForCurrentCalculation = new ResultCollection();

                int inputsUsedForCurrentCalculation = 0;
                // With a single input, the triggering result is the whole input set and the buffer
                // is not read.
                if (calculation.Inputs.Count == 1)
                {
                    inputsForCurrentCalculation = new ResultCollection
                    {
                        input
                    };
                    inputsUsedForCurrentCalculation++;
                }
                else
                {
                    // With several inputs, each is read from the buffer under the triggering
                    // result's identifier, and GetResultFromBuffer fills in constants.
                    // Unconfigured optional inputs are skipped and not counted. A required input
                    // with no output, or with no buffered result, is counted and ends the loop.
                    foreach (var inputDefinition in calculation.Inputs)
                    {
                        if (inputDefinition.IsOptional && inputDefinition.Output == null)
                        { 
                            continue; 
                        }
                        inputsUsedForCurrentCalculation++;
                        if (inputDefinition.Output == null)
                            break;

                        var inputResult = GetResultFromBuffer(inputDefinition.Output.ResultID, input.Identifier);
                        if (inputResult == null)
                            break;

                        inputsForCurrentCalculation.Add(inputResult);
                    }
                }

                // The counts match only when every counted input was found. Example: there are
                // three inputs, one of them optional without an output, so two are counted. If
                // only the first is buffered the list holds one, and nothing runs for this
                // trigger.
                if (inputsUsedForCurrentCalculation == inputsForCurrentCalculation.Count)
                {
                    calculateResults = Calculate(calculation, inputsForCurrentCalculation);
                    // Raised whenever the calculation ran, with an empty collection when it failed
                    // and returned null.
                    CalculationCalculated?.Invoke(this, calculation, inputsForCurrentCalculation, calculateResults ?? new ResultCollection());
                }

                if (calculateResults?.Count > 0)
                {
                    foreach (var result in calculateResults)
                    {
                        allResults.Add(result);
                        // Outputs are buffered so later calculations can read them as inputs and
                        // OutputAlreadyCalculatedForInput skips this calculation for the same
                        // identifier.
                        AddResultToBuffer(result);
                    }
                }
            }
            return allResults;
        }

        /// <summary>
        /// Resets each calculation that implements ICalculationReset, stamps its results with the
        /// given identifier and buffers them. It raises CalculationCalculated with no inputs even
        /// when the reset produced nothing.
        /// </summary>
        public ResultCollection Reset(UInt64 identifier)
        {
            ResultCollection allResults = new ResultCollection();
            foreach (var calculation in _calculations.OfType<ICalculationReset>())
            {
                var calculateResults = calculation.Reset();
                if (calculateResults?.Count > 0)
                {
                    foreach (var calculateResult in calculateResults)
                    {
                        calculateResult.Identifier = identifier;
                        allResults.Add(calculateResult);
                        AddResultToBuffer(calculateResult);
                    }
                }
                CalculationCalculated?.Invoke(this, (ICalculation)calculation, new ResultCollection(), calculateResults ?? new ResultCollection());
            }

            return allResults;
        }

        private bool OutputAlreadyCalculatedForInput(IResult input, ICalculation calculation)
        {
            // Disabled outputs are ignored. A single enabled output found for the identifier is
            // enough to report true.
            foreach (OutputResultDefinition result in calculation.Outputs)
            {
                if (!result.IsEnabled)
                    continue;

                if (GetResultFromBuffer(result.Output.ResultID, input.Identifier) != null)
                {
                    return true;
                }
            }
            return false;
        }
        #endregion

        #region Protected methods - default implementations
        protected void InvokeSystemEvent(SystemEvent systemEvent)
        {
            // Every system event raised through this class is marked as needing acknowledgement.
            systemEvent.NeedsAcknowledge = true;
            InvokeEvent("topic://ApplicationController/SystemEvent", new SystemEventArgs(systemEvent));
        }

        protected void InvokeSystemEvent(string message, LogLevel logLevel, Exception exception = null)
        {
            InvokeSystemEvent(new SystemEvent(message, logLevel, "Calculation".Localize(), exception));
        }

        protected void InvokeEvent(string eventTopicName, EventArgs eventArgs)
        {
            // The EventManager property resolves through ServiceLocator.Get on each access. When
            // that yields null, TryGet is tried as a second lookup.
            if (EventManager != null)
                EventManager.Fire(eventTopicName, this, eventArgs);
            else
                ServiceLocator.TryGet<IEventManager>()?.Fire(eventTopicName, this, eventArgs);
        }
        #endregion

        #region Private methods

        /// <summary>
        /// Runs one calculation with the current thread's culture and UI culture set to invariant,
        /// so number formatting and parsing inside it do not depend on the user's locale. The
        /// finally block restores both, even when the calculation throws.
        /// </summary>
        private ResultCollection Calculate(ICalculation calculation, ResultCollection inputsForCurrentCalculation)
        {
            var uiCultureInfo = Thread.CurrentThread.CurrentUICulture;
            var cultureInfo = Thread.CurrentThread.CurrentCulture;
            Thread.CurrentThread.CurrentCulture = System.Globalization.CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = System.Globalization.CultureInfo.InvariantCulture;
            try
            {
                return calculation.Calculate(inputsForCurrentCalculation);
            }
            catch (Exception exception)
            {
                // Any exception becomes a system event needing acknowledgement. It carries the
                // localized message of a LocalizableException, or the plain Message otherwise, and
                // null is returned so callers see no results.
                var castException = exception as LocalizableException;
                EventManager.Fire("topic://ApplicationController/SystemEvent", this,
                    new SystemEventArgs(new SystemEvent(
                        castException != null ?
                        new LocalizableText("ERR_FROM_CALCULATION_LOCALIZABLE {0}", castException.LocalizedMessage.LocalizedValue) :
                        new LocalizableText("ERR_FROM_CALCULATION_NON_LOCALIZABLE {0}", exception.Message),
                        LogLevel.Error,
                        new LocalizableText("ERR_CALCULATION_CATEGORY {0}", calculation.Name))
                    {
                        NeedsAcknowledge = true,
                        CategoryNeedsLocalization = true
                    }));

                return null;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = cultureInfo;
                Thread.CurrentThread.CurrentUICulture = uiCultureInfo;
            }

        }

        /// <summary>
        /// Runs Calculate for each non-null result and joins their outputs. Results that no
        /// calculation uses add nothing.
        /// </summary>
        public ResultCollection Calculate(ResultCollection inputCollection)
        {
            ResultCollection calculationResults = new ResultCollection();

            foreach (var result in inputCollection)
            {
                var calculateResults = result != null ? Calculate(result) : null;
                if (calculateResults?.Count > 0)
                {
                    foreach (var calculateResult in calculateResults)
                    {
                        calculationResults.Add(calculateResult);
                    }
                }
            }
            return calculationResults;
        }

        /// <summary>
        /// Produces results for a new group from the calculations that need no buffered inputs.
        /// These results are returned without being added to the buffer, and CalculationCalculated
        /// is not raised for them.
        /// </summary>
        public ResultCollection NewGroupStarted(GroupInfoBase groupInfo, UInt64 identifier)
        {
            ResultCollection allResults = new ResultCollection();
            if (_resultFactory == null)
                return allResults;

            if (_constantCalculations != null)
            {
                foreach (var calculation in _constantCalculations)
                {
                    // A calculation is skipped if any of its constants failed to decode in Init. A
                    // calculation with no inputs passes this check and runs with an empty input
                    // set.
                    if (calculation.Inputs.Any(x => !_constantResultDescriptions.ContainsKey(x.Output.ResultID)))
                        continue;

                    // Each constant becomes a result of the new group and identifier, built
                    // through the factory.
                    var calculateResults = Calculate(calculation, new ResultCollection(
                        calculation.Inputs.Select(x => _resultFactory.CreateResult(groupInfo, identifier, x.Output, _constantResultValues[x.Output.ResultID])).ToArray()));

                    if (calculateResults != null)
                    {
                        foreach (var result in calculateResults)
                        {
                            allResults.Add(result);
                        }
                    }
                }
            }

            if (_noInputCalculations != null)
            {
                foreach (var calculation in _noInputCalculations)
                {
                    var calculateResults = Calculate(calculation, new ResultCollection());
                    if (calculateResults != null)
                    {
                        foreach (var result in calculateResults)
                        {
                            // No-input results are rebuilt through the factory so they carry the
                            // new group info and identifier rather than whatever the calculation
                            // set.
                            allResults.Add(_resultFactory.CreateResult(groupInfo, identifier, result.Info, result.Value));
                        }
                    }
                }
            }
            return allResults;
        }

        /// <summary>
        /// Queues one result for the worker thread and throws if Init has not run or DeInit has.
        /// Adding and signalling happen under the same lock the worker uses to drain the queue.
        /// </summary>
        public void StartCalculate(IResult input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (!IsInitialized)
                throw new NotInitializedException("Calculation service not initialized");

            lock (_startCalculateInputListLockObject)
            {
                _startCalculateInputList.Add(input);
                _threadStartCalculateEvent.Set();
            }
        }

        /// <summary>
        /// An empty collection is ignored. Null entries are skipped, and each remaining result is
        /// queued and signalled separately.
        /// </summary>
        public void StartCalculate(ResultCollection input)
        {
            if (input == null)
                throw new ArgumentNullException("input");

            if (input.Count == 0)
                return;

            foreach (var result in input)
            {
                if (result != null)
                {
                    StartCalculate(result);
                }
            }
        }

        /// <summary>
        /// Worker loop: it waits up to 50 ms for a signal, takes the whole queue under the lock,
        /// and calculates outside the lock, so StartCalculate callers are not blocked while
        /// calculations run. The timeout makes the loop poll the stop event at least every 50 ms
        /// even without a signal.
        /// </summary>
        private void CalculationThread()
        {
            try
            {
                while (!_threadStopEvent.WaitOne(0))
                {
                    _threadStartCalculateEvent.WaitOne(50);
                    if (_threadStopEvent.WaitOne(0))
                        break;

                    ResultCollection input;

                    lock (_startCalculateInputListLockObject)
                    {
                        // Leaving the lock statement through continue still releases the lock.
                        if (_startCalculateInputList.Count == 0)
                            continue;

                        input = new ResultCollection();
                        foreach (var result in _startCalculateInputList)
                        {
                            input.Add(result);
                        }

                        _startCalculateInputList.Clear();
                    }

                    ResultCollection output = null;
                    // An exception in one batch is logged and that batch's results are lost, but
                    // the loop goes on to the next batch.
                    try
                    {
                        output = Calculate(input);
                    }
                    catch (Exception exception)
                    {
                        Logger.Warning("Error in calculation service: '" + exception.Message + "'");
                    }

                    if (output != null && output.Count > 0)
                    {
                        // Raised on the worker thread, and only when the batch produced output.
                        ResultAvailable?.Invoke(this, output);
                    }
                }
            }
            catch (Exception exception)
            {
                // An exception outside the per-batch handler is logged and ends the worker thread;
                // IsInitialized stays true.
                Logger.Warning("Error in calculation service: '" + exception.Message + "'");
            }
        }

        /// <summary>
        /// A buffered result takes priority. A constant decoded in Init is used only when the
        /// buffer has none for that ID.
        /// </summary>
        protected virtual IResult GetResultFromBuffer(Guid resultId, UInt64 identifier)
        {
            if (_calculationResultBuffer == null)
                return null;
            return _calculationResultBuffer.GetResult(resultId, identifier) ?? CreateConstantResult(resultId, identifier);
        }

        protected virtual void AddResultToBuffer(IResult result)
        {
            _calculationResultBuffer?.AddResult(result);
        }

        /// <summary>
        /// Builds a result for a decoded constant using the factory's DefaultGroupInfo, since no
        /// group is known here. It returns null when Init has not decoded this ID or there is no
        /// factory.
        /// </summary>
        private IResult CreateConstantResult(Guid resultId, UInt64 identifier)
        {
            if (_constantResultValues == null || _constantResultDescriptions == null || _resultFactory == null)
            {
                return null;
            }

            object value;
            ConstantResultDescription description;

            if (!_constantResultValues.TryGetValue(resultId, out value) ||
                !_constantResultDescriptions.TryGetValue(resultId, out description))
                return null;

            return _resultFactory.CreateResult(_resultFactory.DefaultGroupInfo, identifier, description, value);
        }
        #endregion
    }
}
