/*
 * Routes measurement results per process controller through an optional evaluation step and an
 * optional calculation step. A product change from the event manager builds or removes a bag
 * holding the evaluation and calculation services for that controller, and a lock guards that
 * dictionary. Incoming results are filtered by the evaluation service and stored in a result
 * buffer that every calculation service shares, then each one is started in the controller's
 * calculation service. Results produced by a calculation service go back through the same
 * evaluate-and-calculate path. The results that pass evaluation are raised as an event.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit.Calculation
{
    using CALREFEN.Math.Calculation;
    using CALREFEN.Toolkit.Product;

    public class ResultProcessingService
    {
        /// <summary>
        /// Either service may be null when the product defines no descriptions of that kind, and
        /// every caller checks for this.
        /// </summary>
        protected class ResultProcessingServiceBag
        {
            public ResultProcessingServiceBag(ICalculationService calculationService, IEvaluationService evaluationService)
            {
                CalculationService = calculationService;
                EvaluationService = evaluationService;
            }

            public ICalculationService CalculationService { get; }

            public IEvaluationService EvaluationService { get; }
        }

        private readonly ICalculationProvider _calculationProvider;
        private readonly IResultFactory _resultFactory;
        
        public static string LoggingCategory => "ResultProcessingService";

        
        private CALREFEN.Toolkit.IEventManager _eventManager;
        
        public CALREFEN.Toolkit.IEventManager EventManager
        {
            get => _eventManager;
            set => SetEventManager(value);
        }

        #region Events

        public event EvaluatedResultAvailableEventHandler EvaluatedResultAvailable;

        #endregion

        #region ctor's

        public ResultProcessingService(ICalculationProvider calculationProvider, IResultFactory resultFactory)
        {
            _calculationProvider = calculationProvider;
            _resultFactory = resultFactory;

            // The buffer is created before any product is loaded, because each calculation service
            // built later is handed this same instance.
            CalculationResultBuffer = CreateResultBuffer();
        }

        #endregion



        #region Event Management

        /// <summary>
        /// Detaches the handlers from the previous manager before attaching them to the new one, so
        /// events are never handled twice; the new manager must be non-null because Register is
        /// called on it.
        /// </summary>
        protected virtual void SetEventManager(IEventManager eventManager)
        {
            if (_eventManager != null)
            {
                _eventManager.ProductChanged -= OnEventManagerProductChanged;
                _eventManager.MeasurementGroupStarted -=
                    OnEventManagerMeasurementCycleStarted;

                _eventManager.Unregister(this);
            }

            _eventManager = eventManager;

            _eventManager.Register(this);
            EventManager.ProductChanged += OnEventManagerProductChanged;
            EventManager.MeasurementGroupStarted +=
                OnEventManagerMeasurementCycleStarted;
        }

        private void OnEventManagerMeasurementCycleStarted(object sender,
            ProcessControllerMeasurementGroupEventArgs args)
        {
            // NewGroupStarted is only called when the controller has a calculation service; any
            // results it returns are evaluated and calculated like results that arrive from
            // outside.
            var results = GetCalculationService(args.ProcessControllerName)?.NewGroupStarted(args.GroupInfo, args.CycleId);

            if(results != null)
                ResultsAvailable(args.ProcessControllerName, results.ToList());

        }



        /// <summary>
        /// Evaluation runs first, so only results that pass are buffered and calculated, and the
        /// event carries that filtered cluster, which may be empty.
        /// </summary>
        public void ResultsAvailable(string processControllerName, List<IResult> results)
        {
            var finalResults = Evaluate(results, processControllerName);

            Calculate(finalResults.Results, processControllerName);

            var evaluatedResultAvailableEventArgs = new EvaluatedResultAvailableEventArgs(processControllerName, finalResults);
            EvaluatedResultAvailable?.Invoke(this, evaluatedResultAvailableEventArgs);
        }

        private void OnEventManagerProductChanged(object sender, ProductChangeEventArgs args)
        {
            if (args == null) return;

            // A null product means the controller's product was unloaded, so its services are torn
            // down.
            if (args.Product == null)
            {
                RemoveProduct(args.ProcessControllerName);
                return;
            }

            AddProduct(args.ProcessControllerName, args.Product);
            
        }

        #endregion

        #region CalculationCalculated Event

        public event CalculationCalculatedEventHandler CalculationCalculated;

        #endregion

        protected ICalculationResultBuffer CalculationResultBuffer;

        protected virtual ICalculationResultBuffer CreateResultBuffer()
        {
            return new SimpleCalculationResultBuffer();
        }

        /// <summary>
        /// Adding and removing products are serialized, and the lookups used while processing
        /// results take the same lock.
        /// </summary>
        protected object AddRemoveProductLock = new object();
        protected readonly Dictionary<string, ResultProcessingServiceBag> Services = new Dictionary<string, ResultProcessingServiceBag>();
        /// <summary>
        /// The same controller name can be loaded again, because RemoveProduct runs first; it takes
        /// the same lock again, which works since C# locks are reentrant, and Services.Add
        /// therefore never meets an existing key.
        /// </summary>
        private void AddProduct(string processControllerName, IProductDefinition productDefinition)
        {
            lock (AddRemoveProductLock)
            {
                if (productDefinition == null)
                    throw new ArgumentNullException(nameof(productDefinition));

                if (string.IsNullOrWhiteSpace(productDefinition.Description.Name))
                    throw new ArgumentException("Product name not set");

                if (CalculationResultBuffer == null)
                    CalculationResultBuffer = CreateResultBuffer();

                Logger.Information(LoggingCategory, "Loading product \"" + productDefinition.Description.Name + "\" for process controller \"" + processControllerName + "\"");

                RemoveProduct(processControllerName);
                ICalculationService calculationService = null;
                // With no calculation descriptions, no calculation service is created, and
                // Calculate then skips this controller.
                if (productDefinition.Current.CalculationSetting.CalculationDescriptions.Count > 0)
                {
                    calculationService = CreateCalculationService(_calculationProvider, productDefinition.Current.CalculationSetting.CalculationDescriptions, _resultFactory);
                    calculationService.ResultAvailable += OnCalculationServiceResultAvailable;
                    calculationService.CalculationCalculated += OnCalculationServiceCalculationCalculated;
                    calculationService.Init();
                }
               
                IEvaluationService evaluationService = null;
                if (productDefinition.Current.EvaluationSetting.EvaluationDescriptions.Count > 0)
                {
                    evaluationService = CreateEvaluationService(productDefinition.Current.EvaluationSetting.EvaluationDescriptions);
                    evaluationService.Init();
                }

                Services.Add(processControllerName, new ResultProcessingServiceBag(calculationService, evaluationService));

            }
        }

        private void OnCalculationServiceCalculationCalculated(object sender, ICalculation calculation,
            ResultCollection inputs, ResultCollection outputs)
        {
            CalculationCalculated?.Invoke(sender, calculation, inputs, outputs);
        }

        protected virtual ICalculationService CreateCalculationService(
            ICalculationProvider calculationProvider, CalculationDescriptionCollection calculationDescriptions,
            IResultFactory resultFactory)
        {
            // Every calculation service receives the shared CalculationResultBuffer, the same one
            // that Evaluate adds accepted results to.
            return new CalculationService(_calculationProvider, CalculationResultBuffer,
                calculationDescriptions, _resultFactory, false);
        }

        protected virtual IEvaluationService CreateEvaluationService(
            EvaluationDescriptionCollection evaluationDescriptions)
        {
            return new EvaluationService(evaluationDescriptions);
        }

        public void RemoveProduct(string processControllerName)
        {
            lock (AddRemoveProductLock)
            {
                // A controller with no loaded product is left alone, so removing it twice is
                // harmless.
                Services.TryGetValue(processControllerName, out var bag);
                if(bag == null)
                    return;

                Logger.Information(LoggingCategory, "Unloading current product for process controller \"" + processControllerName + "\"");

                var calculationService = Services[processControllerName].CalculationService;

                if (calculationService != null)
                {
                    // Handlers are detached before DeInit, so whatever the service raises while
                    // shutting down is no longer forwarded.
                    calculationService.ResultAvailable -= OnCalculationServiceResultAvailable;

                    calculationService.CalculationCalculated -= OnCalculationServiceCalculationCalculated;

                    calculationService.DeInit();
                    
                }

                Services.Remove(processControllerName);


            }
        }

        private ResultCluster Evaluate(IEnumerable<IResult> input, string processControllerName)
        {
            var cluster = new ResultCluster();
            if (input == null)
                return cluster;

            foreach (var result in input)
            {
                if (result == null)
                    continue;

                // Without an evaluation service every result counts as accepted; for example, a
                // controller whose product has only calculation descriptions keeps all its
                // results.
                var evaulationResult = GetEvaluationService(processControllerName)?.Evaluate(result) ?? true;
                if (evaulationResult)
                {
                    cluster.Add(result);
                    CalculationResultBuffer.AddResult(result);
                }
            }

            return cluster;
        }

        private void Calculate(IEnumerable<IResult> input, string processControllerName)
        {
            if (input == null)
                return;

            // The service is looked up once under the lock, so a product change that happens
            // during the loop does not change which service receives these results.
            var calcService = GetCalculationService(processControllerName);

            if (calcService == null)
                return;

            foreach (var result in input)
            {
                if (result == null)
                    continue;

                calcService.StartCalculate(result);


            }
        }

        private IEvaluationService GetEvaluationService(string product)
        {
            // A blank name has no entry, so results for it skip evaluation and are accepted.
            if (string.IsNullOrWhiteSpace(product))
                return null;

            lock (AddRemoveProductLock)
            {
                if(Services.ContainsKey(product))
                    return Services[product].EvaluationService;
            }

            return null;
        }

        private ICalculationService GetCalculationService(string product)
        {
            if (string.IsNullOrWhiteSpace(product))
                return null;

            lock (AddRemoveProductLock)
                return Services.ContainsKey(product) ? Services[product].CalculationService : null;
        }

        private void OnCalculationServiceResultAvailable(object sender, ResultCollection results)
        {
            if (_eventManager == null || results == null || results.Count == 0)
                return;


            // The sending service is mapped back to its controller by reference. If it has already
            // been removed, the name is null: the results still pass evaluation unfiltered and go
            // into the buffer, but nothing is calculated.
            var service = (ICalculationService)sender;

            string processControllerName;
            lock (AddRemoveProductLock)
                processControllerName = Services.Where(x => x.Value.CalculationService == service).Select(x => x.Key)
                    .FirstOrDefault();

            var finalResults = Evaluate(results, processControllerName);
            Calculate(finalResults.Results, processControllerName);
        }

        public void ClearResultBuffer()
        {
            // The buffer is shared by every controller's calculation service, so clearing it
            // affects all of them.
            CalculationResultBuffer.Clear();
        }
    }
}
