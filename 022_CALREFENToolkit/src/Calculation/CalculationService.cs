using System;
using System.Collections.Generic;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using System.Reflection;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Events;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// service class for calculation logic
    /// </summary>
    public class CalculationService : ICalculationService
    {
        /// <summary>
        /// Holds every calculation that was created and initialized without error. The no-input and
        /// constant subsets below refer to the same instances.
        /// </summary>
        private readonly CalculationCollection _calculations = new CalculationCollection();
        private readonly ICalculationResultBuffer _calculationResultBuffer;
        private Thread _thread;
        /// <summary>
        /// Calculations with no inputs that are not toolkit calculations. They run once per group
        /// start in NewGroupStarted. Set to null when empty so that callers can test for null
        /// instead of counting.
        /// </summary>
        private readonly CalculationCollection _noInputCalculations;
        /// <summary>
        /// Calculations whose inputs are all constant result descriptions. Set to null when empty,
        /// the same as the no-input subset.
        /// </summary>
        private readonly CalculationCollection _constantCalculations;
        private readonly IResultFactory _resultFactory;
        private readonly CalculationDescriptionCollection _calculationDescriptions;
        /// <summary>
        /// Created lazily in Init only when some input is a constant result description. Cleared in
        /// DeInit. Stays null when no constants exist, and CreateConstantResult checks for that.
        /// </summary>
        private Dictionary<Guid, object> _constantResultValues;
        private Dictionary<Guid, ConstantResultDescription> _constantResultDescriptions;
        /// <summary>
        /// Manual reset so that once the stop signal is set, every later check in the worker loop
        /// still sees it.
        /// </summary>
        private readonly ManualResetEvent _threadStopEvent = new ManualResetEvent(false);
        /// <summary>
        /// Auto reset: each wake consumes the signal. The worker also polls every 50 ms, so a
        /// missed set only delays the work.
        /// </summary>
        private readonly AutoResetEvent _threadStartCalculateEvent = new AutoResetEvent(false);
        private readonly ResultCollection _startCalculateInputList = new ResultCollection();
        /// <summary>
        /// Guards _startCalculateInputList between the callers of StartCalculate and the worker
        /// thread.
        /// </summary>
        private readonly object _startCalculateInputListLockObject = new Object();

        /// <summary>
        /// Gets a value indicating whether the calculation service has already been initialized.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the calculation service has been initialized; otherwise, <c>false</c>.
        /// </value>
        public bool IsInitialized { get; private set; }


        /// <summary>
        /// Initializes a new instance of the <see cref="CalculationService"/> class.
        /// </summary>
        /// <param name="calculationProvider">The calculation provider.</param>
        /// <param name="calculationResultBuffer">The calculation result buffer.</param>
        /// <param name="calculationDescriptions">The calculation descriptions.</param>
        /// <param name="resultFactory">The result factory.</param>
        /// <param name="calculationsMayCalculateResultFromInvalidInput">set to <c>true</c> if the calculations should calculate a result even though the result contains an invalid input.</param>
        /// <exception cref="System.ArgumentNullException">
        /// </exception>
        /// <exception cref="System.ArgumentException">No calculations specified.;calculationDescriptions</exception>
        public CalculationService(ICalculationProvider calculationProvider,
            ICalculationResultBuffer calculationResultBuffer,
            CalculationDescriptionCollection calculationDescriptions,
            IResultFactory resultFactory, bool calculationsMayCalculateResultFromInvalidInput)
        {
            if (calculationProvider == null)
            {
                throw new ArgumentNullException("calculationProvider");
            }

            if (calculationDescriptions == null)
            {   
                throw new ArgumentNullException("calculationDescriptions");
            }

            if (resultFactory == null)
            {
                throw new ArgumentNullException("resultFactory");
            }

            // An empty description collection is rejected. Descriptions whose calculation fails to
            // build are only logged, so the service can still end up with no calculations.
            if (calculationDescriptions.Count < 1)
            {
                throw new ArgumentException("No calculations specified.", "calculationDescriptions");
            }

            CalculationsMayCalculateResultFromInvalidInput = calculationsMayCalculateResultFromInvalidInput;
            _calculationResultBuffer = calculationResultBuffer;
            _calculationDescriptions = calculationDescriptions;
            _resultFactory = resultFactory;
            // Collects the values of the public static string fields declared on
            // MathCalculationFactory. A calculation with no inputs whose type is in this list is
            // not treated as a no-input calculation.
            ToolkitCalculationNames = typeof (MathCalculationFactory).GetFields(BindingFlags.DeclaredOnly | BindingFlags.Public | BindingFlags.Static).Where(x => x.FieldType == typeof (string)).Select(x => (string) x.GetValue(null)).ToList();

            _noInputCalculations = new CalculationCollection();
            _constantCalculations = new CalculationCollection();
            foreach (var desc in _calculationDescriptions)
            {
                ICalculation calc;
                // A failure for one description is logged and that calculation is skipped, so the
                // other calculations still get built.
                try
                {
                    calc = calculationProvider.CreateCalculation(desc.CalculationType);

                    if (calc == null)
                    {
                        throw new CalculationException("No calculation available for '{0}'", desc.CalculationType);
                    }
                    // Must be set before Init so the calculation initializes with the configured
                    // invalid-input behaviour.
                    calc.MayCalculateResultFromInvalidInput = CalculationsMayCalculateResultFromInvalidInput;
                    calc.Init();

                    calc.SetDescription(desc);
                }
                catch (Exception ex)
                {
                    calc = null;
                    Logger.Error(ex);
                }

                if (calc != null)
                {
                    _calculations.Add(calc);

                    // A calculation with zero inputs also passes All() below. This branch must
                    // come first so that non-toolkit no-input calculations are not classed as
                    // constant.
                    if (!calc.Inputs.Any() && !ToolkitCalculationNames.Contains(calc.CalculationType))
                    {
                        _noInputCalculations.Add(calc);
                    }
                    else if (calc.Inputs.All(x => x.Output is ConstantResultDescription))
                    {
                        _constantCalculations.Add(calc);
                    }
                }
            }

            if (!_noInputCalculations.Any())
            {
                _noInputCalculations = null;
            }

            if (!_constantCalculations.Any())
            {
                _constantCalculations = null;
            }

            // The worker thread is created here but started only in Init. Being a background
            // thread, it does not keep the process alive.
            _thread = new Thread(CalculationThread) {Name = "CalculationService", IsBackground = true};
            IsInitialized = false;
        }


        /// <summary>
        /// Gets a value indicating whether the calculations calculate even if a result contains an invalid input.
        /// </summary>
        /// <value>
        ///   <c>true</c> if the calculations should calculate a result even though the result contains an invalid input.
        /// </value>
        public bool CalculationsMayCalculateResultFromInvalidInput { get; protected set; }

        /// <summary>
        /// Gets the list of all calculation names that are implemented by the toolkit.
        /// </summary>
        /// <value>
        /// The calculation names.
        /// </value>
        public List<string> ToolkitCalculationNames { get; }


        /// <summary>
        /// Gets the event manager.
        /// </summary>
        /// <value>
        /// The event manager.
        /// </value>
        public IEventManager EventManager => ServiceLocator.Get<IEventManager>();


        /// <summary>
        /// Initializes this instance of the calculation service.
        /// </summary>
        public void Init()
        {
            if (IsInitialized)
            {
                return;
            }

            // Constant values are decoded once here rather than on each calculation. A value that
            // fails to decode is reported as a warning system event and left out. Any calculation
            // that depends on it is then skipped in NewGroupStarted.
            if (_resultFactory != null)
            {
                foreach (var desc in _calculationDescriptions)
                {
                    foreach (var input in desc.Inputs.Select(x => x.Output).OfType<ConstantResultDescription>())
                    {
                        if (_constantResultValues == null)
                        {
                            _constantResultValues = new Dictionary<Guid, object>();
                            _constantResultDescriptions = new Dictionary<Guid, ConstantResultDescription>();
                        }

                        object constantResultValue = null;
                        try
                        {
                            constantResultValue = ConstantResultValueDecoder.GetValue(input);
                        }
                        catch (Exception ex)
                        {
                            Logger.Error(ex);
                            InvokeSystemEvent("Error while trying to decode constant result value ".Localize() + input.GetResultName() + ".",LogLevel.Warning,ex);
                        }
                        if (constantResultValue!=null)
                        {
                            // Several descriptions may share the same constant input ResultID;
                            // the entry for that ResultID is simply overwritten.
                            _constantResultValues[input.ResultID] = constantResultValue;
                            _constantResultDescriptions[input.ResultID] = input;
                        }

                    }
                }
            }

            _threadStopEvent.Reset();
            // Thread.Start can only be called once per Thread object, so a new worker thread is
            // created for each Init.
            _thread = new Thread(CalculationThread) {Name = "CalculationService", IsBackground = true};
            _thread.Start();
            IsInitialized = true;
        }


        /// <summary>
        /// De-Inits the calculation service.
        /// </summary>
        public void DeInit()
        {
            // Order matters here: setting the stop event first and then the start event wakes the
            // worker immediately so it can see the stop.
            if (!IsInitialized)
            {
                return;
            }

            _threadStopEvent.Set();
            _threadStartCalculateEvent.Set();
            // The worker gets one second to finish its current batch before it is interrupted.
            if (!_thread.Join(1000))
            {
                try
                {
                    _thread.Interrupt();
                }
                catch (Exception ex)
                {
                    Logger.Error(ex);
                }
            }

            // Calculations are de-initialized after the worker has been signalled. If the join
            // timed out, a calculation may still be running at this point.
            foreach (var calculation in _calculations)
            {
                calculation.DeInit();
            }

            _constantResultValues = null;
            _constantResultDescriptions = null;
            IsInitialized = false;
        }


        /// <summary>
        /// Calculates the results for the specified input result.
        /// </summary>
        /// <param name="input">the input result</param>
        /// <returns>a result collection containing the resulting results of the calculations involved.</returns>
        public ResultCollection Calculate(IResult input)
        {
            // Returns null, not an empty collection, when no calculation consumes this input. The
            // collection overload relies on that null check.
            var calcs = _calculations.GetCalculationsForInput(input);
            if (calcs == null || calcs.Count == 0)
            {
                return null;
            }

            var ret = new ResultCollection();
            foreach (var currentCalc in calcs)
            {
                // Skips a calculation if any of its enabled outputs is already in the buffer for
                // this identifier. This stops a calculation from running twice when several of its
                // inputs arrive one after another.
                if (OutputAlreadyCalculatedForInput(input, currentCalc))
                {
                    continue;
                }

                var newResultCollection = new ResultCollection();
                var inputsForCurrentCalculation = new ResultCollection();
                // Counts the inputs that are required and present or expected. The calculation
                // runs only when every one of them was found. For example, with 3 inputs where the
                // second is missing from the buffer, count is 2 and the collection holds 1, so the
                // calculation is skipped.
                int count = 0;
                // A single-input calculation uses the incoming result directly, without looking in
                // the buffer.
                if (currentCalc.Inputs.Count == 1)
                {
                    inputsForCurrentCalculation = new ResultCollection {input};
                    count++;
                }
                else
                {
                    foreach (var inputDef in currentCalc.Inputs)
                    {
                        // An optional input with no configured output is left out of both the
                        // count and the input list.
                        if (inputDef.IsOptional && inputDef.Output == null)
                        {
                            continue;
                        }

                        count++;

                        // A required input with no configured output stops the collection loop.
                        // Because count is already one ahead, the calculation will not run.
                        if (inputDef.Output == null)
                        {
                            break;
                        }

                        IResult inputResult = GetResultFromBuffer(inputDef.Output.ResultID, input.Identifier);
                        if (inputResult == null)
                        {
                            break;
                        }
                        inputsForCurrentCalculation.Add(inputResult);
                    }
                }

                if (count==inputsForCurrentCalculation.Count)
                {
                    newResultCollection = Calculate(currentCalc, inputsForCurrentCalculation);
                    // Raised whenever the calculation ran, even if it failed. A null result is
                    // passed on as an empty collection so that handlers never get null.
                    CalculationCalculated?.Invoke(this, currentCalc, inputsForCurrentCalculation, newResultCollection ?? new ResultCollection());
                }

                // add new results to the collection
                if (newResultCollection!=null && newResultCollection.Count>0)
                {
                    foreach (var res in newResultCollection)
                    {
                        ret.Add(res);
                        // Buffering each output lets later inputs with the same identifier find it
                        // and lets OutputAlreadyCalculatedForInput skip the calculation.
                        AddResultToBuffer(res);
                    }
                }
            }
            return ret;
        }

        /// <summary>
        /// Resets all calculations that implement the ICalculationReset interface.
        /// </summary>
        /// <param name="identifier">The identifier.</param>
        /// <returns>an result collection containing the resulting results</returns>
        public ResultCollection Reset(ulong identifier)
        {
            var ret = new ResultCollection();
            foreach (var calcReset in _calculations.OfType<ICalculationReset>())
            {
                var tempRet = calcReset.Reset();

                if (tempRet != null && tempRet.Count>0)
                {
                    foreach (var res in tempRet)
                    {
                        // Reset results get the caller's identifier so that they are buffered
                        // under the current cycle.
                        res.Identifier = identifier;
                        ret.Add(res);
                        AddResultToBuffer(res);
                    }
                }

                // Raised for every resettable calculation, including ones whose reset returned
                // nothing.
                CalculationCalculated?.Invoke(this, (ICalculation)calcReset, new ResultCollection(), tempRet ?? new ResultCollection());
            }

            return ret;
        }

        private bool OutputAlreadyCalculatedForInput(IResult input, ICalculation calculation)
        {
            foreach (var outputResultDefinition in calculation.Outputs)
            {
                if (outputResultDefinition.IsEnabled)
                {
                    // Only enabled outputs count. A disabled output being present in the buffer
                    // does not stop the calculation from running again.
                    if (GetResultFromBuffer(outputResultDefinition.Output.ResultID, input.Identifier) != null)
                    {
                        return true;
                    }
                }
            }

            return false;
        }

        /// <summary>
        /// Invokes the system event "topic://ApplicationController/SystemEvent" using the specified system event.
        /// </summary>
        /// <param name="systemEvent">The system event.</param>
        protected void InvokeSystemEvent(SystemEvent systemEvent)
        {
            systemEvent.NeedsAcknowledge = true;
            InvokeEvent("topic://ApplicationController/SystemEvent", new SystemEventArgs(systemEvent));
        }

        /// <summary>
        /// Invokes the system event using the specified log at specified log level. Category is set to "Calculation".
        /// </summary>  
        /// <param name="message">The message or message template.</param>
        /// <param name="logLevel">The log level.</param>
        /// <param name="exception">The exception (optional).</param>
        protected void InvokeSystemEvent(String message, LogLevel logLevel, Exception exception = null)
        {
            InvokeSystemEvent(new SystemEvent(message, logLevel, "Calculation".Localize(), exception));
        }

        /// <summary>
        /// Invokes an event with the specified even topic name and event arguments. 
        /// </summary>
        /// <param name="eventTopicName">The event name.</param>
        /// <param name="eventArgs">The event arguments.</param>
        [SuppressMessage("Microsoft.Design", "CA1061:DoNotHideBaseClassMethods"),
         SuppressMessage("Microsoft.Design", "CA1062:Validate arguments of public methods",
             MessageId = "3#")]
        protected void InvokeEvent(String eventTopicName, EventArgs eventArgs)
        {
            // EventManager resolves through the service locator on every access.
            if (EventManager != null)
            {
                EventManager.Fire(eventTopicName, this, eventArgs);
            }
            else
            {
                ServiceLocator.TryGet<IEventManager>()?.Fire(eventTopicName, this, eventArgs);
            }
        }

        /// <summary>
        /// Any exception thrown by the calculation becomes an acknowledged error system event, and
        /// the method returns null. Callers must treat null as "no results".
        /// </summary>
        private ResultCollection Calculate(ICalculation calculation, ResultCollection inputsForCurrentCalculation)
        {
            //Set the current culture to the invariant culture to guarantee that the calculations are UI languge independent
            var originalCulture = Thread.CurrentThread.CurrentCulture;
            var originalUiCulture = Thread.CurrentThread.CurrentUICulture;
            // The culture is switched for the duration of the calculation and put back in finally,
            // so the caller's thread culture is restored even on failure.
            Thread.CurrentThread.CurrentCulture = CultureInfo.InvariantCulture;
            Thread.CurrentThread.CurrentUICulture = CultureInfo.InvariantCulture;

            try
            {
                return calculation.Calculate(inputsForCurrentCalculation, default(CancellationToken));
            }
            catch (Exception ex)
            {
                var localizableExc = ex as LocalizableException;
                // A localizable exception uses its localized message, and any other exception uses
                // its plain message. The category names the failing calculation.
                EventManager.Fire("topic://ApplicationController/SystemEvent", this,
                    new SystemEventArgs(new SystemEvent((string)(localizableExc != null ? new LocalizableText("ERR_FROM_CALCULATION_LOCALIZABLE {0}", localizableExc.LocalizedMessage.LocalizedValue) : new LocalizableText("ERR_FROM_CALCULATION_NON_LOCALIZABLE {0}", ex.Message)),
                        LogLevel.Error , (string)new LocalizableText("ERR_CALCULATION_CATEGORY {0}", calculation.Name)){NeedsAcknowledge = true, CategoryNeedsLocalization = true}));
                return null;
            }
            finally
            {
                Thread.CurrentThread.CurrentCulture = originalCulture;
                Thread.CurrentThread.CurrentUICulture = originalUiCulture;
            }
        }

        /// <summary>
        /// Performs all calculations that are affected by the inputs and returns all (new) calculated results.
        /// </summary>
        /// <param name="inputCollection">the input collection</param>
        /// <returns>an result collection with (new) calculated results or <c>null</c></returns>
        public ResultCollection Calculate(ResultCollection inputCollection)
        {
            var ret = new ResultCollection();
            // Null entries are skipped. The results of all inputs are merged into one collection,
            // which may be empty but is never null.
            foreach (var input in inputCollection)
            {
                if (input == null)
                {
                    continue;
                }
                var coll = Calculate(input);

                if (coll!=null && coll.Count>0)
                {
                    foreach (var res in coll)
                    {
                        ret.Add(res);
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Called when a group is started. 
        /// If the group is of the type SpectrumAcquisitionGroup the calculations with constant inputs are handled.
        /// </summary>
        /// <param name="groupInfo">A group info for an DSO group.</param>
        /// <param name="identifier">A identifier used by the result manager.</param>
        /// <returns>
        /// an result collection with (new) calculated results or <c>null</c>
        /// </returns>
        public ResultCollection NewGroupStarted(GroupInfoBase groupInfo, ulong identifier)
        {
            var ret = new ResultCollection();
            if (_resultFactory == null)
            {
                return ret;
            }

            if (_constantCalculations != null)
            {
                foreach (var calc in _constantCalculations)
                {
                    // Skips a constant calculation when any of its constants failed to decode in
                    // Init.
                    if (calc.Inputs.Any(x => !_constantResultDescriptions.ContainsKey(x.Output.ResultID)))
                    {
                        continue;
                    }
                    // Builds the inputs from the values decoded in Init. Each input is a fresh
                    // result bound to this group and identifier.
                    var results = Calculate(calc, new ResultCollection(calc.Inputs.Select(x => _resultFactory.CreateResult(groupInfo, identifier, x.Output, _constantResultValues[x.Output.ResultID])).ToArray()));

                    if (results!=null)
                    {
                        foreach (var result in results)
                        {
                            ret.Add(result);
                        }

                    }
                }
            }

            if (_noInputCalculations != null)
            {
                foreach (var calc in _noInputCalculations)
                {
                    // The results of no-input calculations are rebuilt through the factory so that
                    // they carry this group and identifier. Unlike constant results, they are not
                    // buffered here.
                    var results = Calculate(calc, new ResultCollection());

                    if (results != null)
                    {
                        foreach (var res in results)
                        {
                            ret.Add(_resultFactory.CreateResult(groupInfo, identifier, res.Info, res.Value));
                        }
                    }
                }
            }

            return ret;
        }

        /// <summary>
        /// Starts the calculations for the specified input result asynchronously.
        /// </summary>
        /// <param name="input">the input result</param>
        /// <exception cref="ArgumentNullException">input</exception>
        /// <exception cref="NotInitializedException"></exception>
        public void StartCalculate(IResult input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            // Checked before the input is queued, so inputs are never queued while the worker is
            // stopped.
            if (!IsInitialized)
            {
                throw new NotInitializedException("Calculation service not initialized");
            }

            lock (_startCalculateInputListLockObject)
            {
                _startCalculateInputList.Add(input);
                // Setting the event inside the lock keeps the signal paired with the add. The
                // worker then drains everything queued so far in a single batch.
                _threadStartCalculateEvent.Set();
            }
        }

        /// <summary>
        /// Starts the calculations for the specified input result collection asynchronously.
        /// </summary>
        /// <param name="input">the input results</param>
        /// <exception cref="ArgumentNullException">input</exception>
        public void StartCalculate(ResultCollection input)
        {
            if (input == null)
            {
                throw new ArgumentNullException("input");
            }

            if (input.Count==0)
            {
                return;
            }

            foreach (var result in input)
            {
                if (result==null)
                {
                    continue;
                }

                StartCalculate(result);
            }
        }

        private void CalculationThread()
        {
            try
            {
                // A stop check at the top and another right after the wait both lead out of the
                // loop. The second check avoids running one more batch after DeInit has woken the
                // thread.
                while (!_threadStopEvent.WaitOne(0))
                {
                    // The 50 ms timeout is a fallback poll. Inputs are found even if a signal was
                    // consumed earlier.
                    _threadStartCalculateEvent.WaitOne(50);
                    if (_threadStopEvent.WaitOne(0))
                    {
                        break;
                    }

                    ResultCollection inputs;
                    lock (_startCalculateInputListLockObject)
                    {
                        if (_startCalculateInputList.Count == 0)
                        {
                            continue;
                        }

                        // The queue is copied and cleared while the lock is held, so callers can
                        // keep queuing while the calculation runs outside the lock.
                        inputs = new ResultCollection();
                        foreach (var result in _startCalculateInputList)
                        {
                            inputs.Add(result);
                        }
                        _startCalculateInputList.Clear();
                    }

                    ResultCollection results = null;
                    try
                    {
                        results = Calculate(inputs);
                    }
                    catch (Exception ex)
                    {
                        // Errors from a single batch are logged and the loop continues. Only an
                        // exception outside this try ends the thread.
                        Logger.Warning("Error in calculation service: '" + ex.Message + "'");
                    }

                    if (results != null && results.Count > 0)
                    {
                        ResultAvailable?.Invoke(this, results);
                    }
                }
            }
            catch (Exception ex)
            {
                Logger.Warning("Error in calculation service: '" + ex.Message + "'");
            }
        }

        /// <summary>
        /// Tries to get the result with the specified result id and identifier from the result buffer or, if not buffered, as a constant result.
        /// </summary>
        /// <param name="resultId">The result identifier.</param>
        /// <param name="identifier">The identifier.</param>
        /// <returns>the found <see cref="IResult"/> or <c>null</c> if no result is available or the result buffer is not set</returns>
        protected virtual IResult GetResultFromBuffer(Guid resultId, ulong identifier)
        {
            if (_calculationResultBuffer == null)
            {
                return null;
            }

            // A buffered result takes precedence. Otherwise the decoded constant with this
            // ResultID is used, if there is one.
            return _calculationResultBuffer.GetResult(resultId, identifier) ?? CreateConstantResult(resultId, identifier);
        }

        /// <summary>
        /// Add an result to (if a result buffer is set).
        /// </summary>
        /// <param name="result">The result.</param>
        protected virtual void AddResultToBuffer(IResult result)
        {
            _calculationResultBuffer?.AddResult(result);
        }

        /// <summary>
        /// Occurs when the calculations have calculated a new result or results.
        /// </summary>
        public event ResultAvailableEventHandler ResultAvailable;

        /// <summary>
        /// Occurs when a calculation has been calculated.
        /// </summary>
        public event CalculationCalculatedEventHandler CalculationCalculated;



        // ReSharper disable once SuggestBaseTypeForParameter
        private IResult CreateConstantResult(Guid resultId, ulong identifier)
        {
            if (_constantResultValues == null || _constantResultDescriptions == null || _resultFactory == null)
            {
                return null;
            }

            if (!_constantResultValues.TryGetValue(resultId, out var value) || !_constantResultDescriptions.TryGetValue(resultId, out var desc))
            {
                return null;
            }

            // The default group info is used because no group is available when looking up the
            // buffer.
            return _resultFactory.CreateResult(_resultFactory.DefaultGroupInfo, identifier, desc, value);
        }
    }  
}
