/*
 * Routes result-processing calculations to calculation services and hands their results back to
 * per-cycle data. It also defines the data and output-queue items that travel with those
 * calculations. The dispatcher keeps a table of services, starting with an in-process service that
 * reports back through this object's callback. StartRun adds one client per service for a run, and
 * StopRun removes those clients. Dispatched items reach Calculate, which sends each one to the
 * service with the lowest queued cost; OnCalculated later releases that cost and passes the
 * calculation on. Table and cost changes happen under a lock on the service dictionary, and every
 * path drops work whose process controller has moved to another run.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

using ExceptionExtensions = CALREFEN.Babel.ExceptionExtensions;



namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// Dispatcher item handler and calculation-service callback in one; the same object is both the
    /// sender of requests and the receiver of their completions.
    /// </summary>
    public class XResultProcessingServiceCalculateDispatcher : XResultProcessingServiceDispatcherBase, IXCalculationServiceCallback
    {
        /// <summary>
        /// Per-service bookkeeping: the service itself, its clients per run, and a running cost
        /// figure used to balance load across services.
        /// </summary>
        private class CalculationServiceData
        {
            /// <summary>
            /// Both maps hold the same client objects, keyed two ways: by run id for outgoing
            /// requests and by client id for incoming callbacks. StartRun and StopRun keep the two
            /// maps in step.
            /// </summary>
            public Dictionary<Guid, CalculationServiceClientData> ClientDataByRunId { get; } = new Dictionary<Guid, CalculationServiceClientData>();
            public Dictionary<Guid, CalculationServiceClientData> ClientDataByClientId { get; } = new Dictionary<Guid, CalculationServiceClientData>();
            public string ServiceName
            {
                get; set;
            }
            public IXCalculationService Service
            {
                get; set;
            }
            /// <summary>
            /// Fixed overhead added to every request's estimated cost, so even calculations with an
            /// estimated cost of zero raise the queue cost by one.
            /// </summary>
            public long RequestCost
            {
                get;
            } = 1;

            /// <summary>
            /// Sum of RequestCost plus estimated cost over this service's outstanding requests. It
            /// is raised in Calculate and lowered in OnCalculated or StopRun, so each request must
            /// be released exactly once.
            /// </summary>
            public long QueuedCost
            {
                get; set;
            }              
        }

        /// <summary>
        /// One client registration of a run on one service, with its capabilities and its
        /// outstanding requests keyed by request id.
        /// </summary>
        private class CalculationServiceClientData
        {
            public Guid ClientId
            {
                get; set;
            }
            public XResultProcessingServiceProductData ProductData
            {
                get; set;
            }
            public XCalculationServiceProductCalculationCapabilities Capabilities
            {
                get; set;
            }

            /// <summary>
            /// Id for the next request of this client; it is only advanced after a successful send,
            /// so ids of failed sends are reused.
            /// </summary>
            public long NextRequestId
            {
                get; set;
            }
            /// <summary>
            /// Outstanding requests; the count is compared against
            /// MaxNumberOfEnqueuedRequestsPerClient to limit how many requests one client may have
            /// queued.
            /// </summary>
            public readonly ConcurrentDictionary<long, XResultProcessingServiceCalculateCalculateDispatcherItem> Requests = new ConcurrentDictionary<long, XResultProcessingServiceCalculateCalculateDispatcherItem>();
        }

        private readonly bool _calculationsMayCalculateResultFromInvalidInput;
        private readonly Dictionary<Guid, CalculationServiceData> _calculationServices;

        /// <summary>
        /// Key of the in-process service, which Calculate always considers first and StartRun
        /// relies on for its return value.
        /// </summary>
        private readonly Guid _internalServiceId;

        public XResultProcessingServiceCalculateDispatcher(XResultProcessingService parent, ICalculationProvider calculationProvider, bool calculationsMayCalculateResultFromInvalidInput, int maxDegreeOfParallelismForInternalCalculationService)
            : base(2, 1000, "CalculateDispatcher")
        {
            this._calculationsMayCalculateResultFromInvalidInput = calculationsMayCalculateResultFromInvalidInput;
            Parent = parent;

            // The in-process service reports completions directly to this dispatcher through
            // LocalCallback, which leads into OnCalculated.
            XSimpleCalculationService internalCalculationService = new XSimpleCalculationService(calculationProvider, maxDegreeOfParallelismForInternalCalculationService, 100, 1000, "InternalCalculationService", "")
            {
                LocalCallback = this
            };
            _internalServiceId = internalCalculationService.GetId();
            _calculationServices = new Dictionary<Guid, CalculationServiceData>
            {
                {_internalServiceId, new CalculationServiceData{ ServiceName = "InternalCalculationService", Service = internalCalculationService} }
            };
        }

        public XResultProcessingService Parent
        {
            get; 
        }

        /// <summary>
        /// Counts requests sent but not yet completed, summed over every client of every service.
        /// </summary>
        public int OpenCalculateRequestsCount
        {
            get
            {
                lock (_calculationServices)
                {
                    return _calculationServices.Values.SelectMany(x => x.ClientDataByRunId.Values).Sum(x => x.Requests.Count);
                }
            }
        }

        /// <summary>
        /// Registers the product with each service as a new client for this run and stores that
        /// client's capabilities. A service that fails to register is logged and skipped, so the
        /// run only uses the services that accepted it.
        /// </summary>
        internal XResultProcessingServiceProductData StartRun(Guid runId, IProductDefinition product)
        {
            lock (_calculationServices)
            {
                foreach (CalculationServiceData data in _calculationServices.Values)
                {
                    try
                    {
                        Guid clientId = data.Service.AddClient(ApplicationControllerBase.Current?.DisplayName ?? "Client", product, _calculationsMayCalculateResultFromInvalidInput);
                        XCalculationServiceProductCalculationCapabilities capabilities = data.Service.GetCapabilities(clientId);
                        CalculationServiceClientData clientData = new CalculationServiceClientData{ ClientId = clientId, ProductData = new XResultProcessingServiceProductData(capabilities), Capabilities = capabilities};
                        data.ClientDataByRunId[runId] = clientData;
                        data.ClientDataByClientId[clientId] = clientData;
                    }
                    catch (Exception ex)
                    {
                        SystemEvent.Fire(this, new LocalizableText("WRN_CALCULATIONSERVICE_ADDCLIENTFAILED {0}{1}", data.ServiceName, ex.GetLocalizableMessage()), CALREFEN.Common.Logging.LogLevel.Warning, true, ex);
                    }
                }
                // The caller gets the in-process service's product data; if that service failed to
                // register above, this lookup throws instead.
                return _calculationServices[_internalServiceId].ClientDataByRunId[runId].ProductData;
            }
        }

        /// <summary>
        /// Removes this run's client from every service that has one, releasing queued cost and
        /// dropping both map entries. A failure on one service is logged and the loop goes on with
        /// the others.
        /// </summary>
        internal void StopRun(Guid runId)
        {
            lock (_calculationServices)
            {
                foreach (CalculationServiceData service in _calculationServices.Values.Where(x => x.ClientDataByRunId.ContainsKey(runId)))
                {
                    try
                    {
                        CalculationServiceClientData clientData = service.ClientDataByRunId[runId];
                        service.Service.RemoveClient(clientData.ClientId);
                        // Requests still outstanding release their cost here, as their callbacks
                        // no longer find the client.
                        foreach (var request in clientData.Requests.Values)
                        {
                            service.QueuedCost -= service.RequestCost + clientData.ProductData.GetEstimatedCost(request.Calculation.CalculationIndex);
                        }
                        service.ClientDataByRunId.Remove(runId);
                        service.ClientDataByClientId.Remove(clientData.ClientId);
                    }
                    catch (Exception ex)
                    {
                        SystemEvent.Fire(this, new LocalizableText("WRN_CALCULATIONSERVICE_REMOVECLIENTFAILED {0}{1}", service.ServiceName, ex.GetLocalizableMessage()), CALREFEN.Common.Logging.LogLevel.Warning, true, ex);
                    }
                }
            }
        }

        /// <summary>
        /// Queues the calculation on the dispatcher; the actual send happens later in Calculate.
        /// </summary>
        internal void OnCalculate(string processControllerName, Guid runId, XResultProcessingServiceCalculationData calculation)
        {
            Dispatch(new XResultProcessingServiceCalculateCalculateDispatcherItem(this, processControllerName, runId, calculation));
        }

        /// <summary>
        /// Handles one dispatched item by picking the cheapest service with free capacity and
        /// sending it there. If no service is free, the item is requeued. If the send fails, the
        /// calculation is marked Failed and passed straight to its cycle data.
        /// </summary>
        internal void Calculate(XResultProcessingServiceCalculateCalculateDispatcherItem item)
        {
            XResultProcessingServiceProcessControllerData pcData = Parent.TryGetProcessControllerData(item.ProcessControllerName);
            // The controller has gone away or started another run, so the calculation belongs to a
            // stale run and is dropped.
            if (pcData == null || pcData.RunId != item.RunId)
            {
                return;
            }

            Guid runId = item.RunId;
            XResultProcessingServiceCalculationData calculation = item.Calculation;
            int calculationIndex = calculation.CalculationIndex;

            CalculationServiceData selectedService = null;
            lock (_calculationServices)
            {
                long selectedCost = long.MaxValue;

                CalculationServiceData internalService = _calculationServices[_internalServiceId];
                CalculationServiceClientData internalClientData;
                if (!internalService.ClientDataByRunId.TryGetValue(runId, out internalClientData))
                {
                    return;
                }
                // The in-process service is considered without an IsCalculationAvailable check,
                // only its queue limit.
                if (internalClientData.Requests.Count < internalClientData.Capabilities.MaxNumberOfEnqueuedRequestsPerClient)
                {
                    selectedService = internalService;
                    // Cost of choosing a service = its queued cost + RequestCost + this
                    // calculation's estimate. For example, a queued cost of 10 plus 1 plus an
                    // estimate of 5 gives 16.
                    selectedCost = internalService.QueuedCost + internalService.RequestCost + internalClientData.ProductData.GetEstimatedCost(calculationIndex);
                }

                // Other services are only considered for calculations that may run concurrently;
                // the rest always go to the in-process service.
                if (item.Calculation.CanExecuteConcurrently)
                {
                    foreach (CalculationServiceData service in _calculationServices.Values.Skip(1))
                    {
                        CalculationServiceClientData clientData;
                        if (service.ClientDataByRunId.TryGetValue(runId, out clientData) && clientData.ProductData.IsCalculationAvailable(calculationIndex)
                            && clientData.Requests.Count < clientData.Capabilities.MaxNumberOfEnqueuedRequestsPerClient)
                        {
                            long cost = service.QueuedCost + service.RequestCost + clientData.ProductData.GetEstimatedCost(calculationIndex);
                            // Strict comparison: if another service gets queued cost 3, giving
                            // 3+1+5=9, it beats 16. On a tie the service already chosen, usually
                            // the in-process one, is kept.
                            if (cost < selectedCost)
                            {
                                selectedService = service;
                                selectedCost = cost;
                            }
                        }
                    }
                }

                // Every eligible service is at its queue limit: the item goes back on the
                // dispatcher with priority 1 and the thread pauses 50 ms before the next item.
                if (selectedService == null)
                {
                    item.Priority = 1;
                    Dispatch(item);
                    Thread.Sleep(50);
                    return;
                }
                else
                {
                    CalculationServiceClientData clientData = selectedService.ClientDataByRunId[runId];
                    // The request is stored before the service is called so that a completion
                    // arriving at any time can find it by id.
                    if (clientData.Requests.TryAdd(clientData.NextRequestId, item))
                    {
                        // With reset, no inputs are sent. Without reset, the inputs are taken from
                        // Inputs in the order of RequiredInputs.
                        if (!calculation.CalculateWithReset)
                        {
                            calculation.InputResultCollection = new ResultCollection(calculation.RequiredInputs.Select(x => calculation.Inputs[x]));
                        }
                        else
                        {
                            calculation.InputResultCollection = new ResultCollection();
                        }

                        try
                        {
                            // The state, next id and queued cost are only updated once the service
                            // has accepted the request.
                            selectedService.Service.Calculate(clientData.ClientId, clientData.NextRequestId, calculationIndex, calculation.InputResultCollection, calculation.CalculateWithReset);
                            calculation.State = XResultProcessingServiceCalculationState.Calculating;
                            clientData.NextRequestId++;
                            selectedService.QueuedCost += selectedService.RequestCost + clientData.ProductData.GetEstimatedCost(calculationIndex);
                            return;
                        }
                        catch (Exception ex)
                        {
                            // The send failed, so the stored request is taken out again under the
                            // same id. No cost was added, so none needs releasing.
                            clientData.Requests.TryRemove(clientData.NextRequestId, out var _);
                            calculation.Error = ex;
                            calculation.State = XResultProcessingServiceCalculationState.Failed;
                        }
                    }
                }
            }

            // Reached when the send failed or the request id was already in use; the calculation
            // is handed to its cycle data outside the lock.
            XResultProcessingServiceCycleData cycleData = pcData.TryGetCycleData(calculation.CycleIdentifier);
            if (cycleData == null)
            {
                return;
            }
            cycleData.HandleCalculatedResults(calculation);
        }

        /// <summary>
        /// Completion callback from any service. The matching request is looked up by service,
        /// client and request id, and its cost is released. Unknown ids, such as those of a stopped
        /// run, are ignored. The result or error is then stored on the calculation and handed to
        /// its cycle data.
        /// </summary>
        public void OnCalculated(Guid serviceId, Guid clientId, Int64 requestId, ResultCollection results, Exception error)
        {
            XResultProcessingServiceCalculateCalculateDispatcherItem item;

            lock (_calculationServices)
            {
                CalculationServiceData serviceData;
                CalculationServiceClientData clientData;
                if (!_calculationServices.TryGetValue(serviceId, out serviceData) || !serviceData.ClientDataByClientId.TryGetValue(clientId, out clientData))
                {
                    return;
                }

                // A request that is no longer stored, for example after StopRun, has already had
                // its cost released and is ignored.
                if (!clientData.Requests.TryRemove(requestId, out item))
                {
                    return;
                }

                serviceData.QueuedCost -= serviceData.RequestCost + clientData.ProductData.GetEstimatedCost(item.Calculation.CalculationIndex);
            }

            // The request is dropped only after its cost is released, so a stale run still keeps
            // QueuedCost balanced.
            XResultProcessingServiceProcessControllerData pcData = Parent.TryGetProcessControllerData(item.ProcessControllerName);
            if (pcData == null || pcData.RunId != item.RunId)
            {
                return;
            }

            XResultProcessingServiceCalculationData calculation = item.Calculation;
            if (error != null)
            {
                calculation.Error = error;
                calculation.State = XResultProcessingServiceCalculationState.Failed;
            }
            else
            {
                calculation.OutputResultCollection = results;
                calculation.State = XResultProcessingServiceCalculationState.Finished;
            }

            XResultProcessingServiceCycleData cycleData = pcData.TryGetCycleData(calculation.CycleIdentifier);
            if (cycleData == null)
            {
                return;
            }
            cycleData.HandleCalculatedResults(calculation);
        }
    }

    /// <summary>
    /// Output-queue item announcing one finished calculation with its inputs and outputs.
    /// </summary>
    internal class XResultProcessingServiceCalculationCalculatedOutputQueueItem : XResultProcessingServiceOutputQueueItemBase
    {
        public XResultProcessingServiceCalculationCalculatedOutputQueueItem(XResultProcessingServiceOutputQueue queue, string processControllerName, Guid runId, string calculationName,
            IList<Guid> expectedOutputs, ResultCollection inputs, ResultCollection outputs)
            :base(queue, processControllerName, runId)
        {
            CalculationName = calculationName;
            ExpectedOutputs = expectedOutputs;
            Inputs = inputs;
            Outputs = outputs;
        }

        public string CalculationName { get; }

        public IList<Guid> ExpectedOutputs { get; }

        public ResultCollection Inputs { get; }

        public ResultCollection Outputs { get; }

        public override string Name
        {
            get
            {
                return $"CalculationCalculated: From '{ProcessControllerName}', Calculation: '{CalculationName}', ExpectedOutputs: {ExpectedOutputs.Count}, Outputs: {Outputs.Count}";
            }
        }

        /// <summary>
        /// Raises the queue's event only if the controller is still on the run this item was made
        /// for.
        /// </summary>
        public override void Run()
        {
            XResultProcessingServiceProcessControllerData data = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
            if (data == null || data.RunId != RunId)
            {
                return;
            }

            Queue.InvokeCalculationCalculated(ProcessControllerName, RunId, CalculationName, ExpectedOutputs, Inputs, Outputs);
        }
    }

    /// <summary>
    /// Calculation description, used both as a shared template and as a per-cycle instance built
    /// from that template.
    /// </summary>
    public class XResultProcessingServiceCalculationData
    {
        public XResultProcessingServiceCalculationData(string calculationName, int calculationIndex, Dictionary<InputResultDefinition, object> constantValues,
            Dictionary<Guid, List<InputResultDefinition>> requiredLiveInputs, List<InputResultDefinition> requiredHistoricInputs, List<InputResultDefinition> requiredDatabaseImportInputs, List<InputResultDefinition> requiredInputs,
            List<Guid> expectedOutputs, bool canExecuteConcurrently)
        {
            CalculationName = calculationName;
            CalculationIndex = calculationIndex;
            ConstantValues = constantValues;
            RequiredLiveInputs = requiredLiveInputs;
            RequiredHistoricInputs = requiredHistoricInputs;
            RequiredDatabaseImportInputs = requiredDatabaseImportInputs;
            RequiredInputs = requiredInputs;
            ExpectedOutputs = expectedOutputs;
            CanExecuteConcurrently = canExecuteConcurrently;
        }

        /// <summary>
        /// Per-cycle copy: the definition lists and maps are the template's own objects, shared
        /// between copies. Only Inputs is new for each cycle, sized to the number of required
        /// inputs.
        /// </summary>
        public XResultProcessingServiceCalculationData(ulong cycleIdentifier, XResultProcessingServiceCalculationData template)
        {
            CycleIdentifier = cycleIdentifier;
            CalculationName = template.CalculationName;
            CalculationIndex = template.CalculationIndex;
            ConstantValues = template.ConstantValues;
            RequiredLiveInputs = template.RequiredLiveInputs;
            RequiredHistoricInputs = template.RequiredHistoricInputs;
            RequiredDatabaseImportInputs = template.RequiredDatabaseImportInputs;
            RequiredInputs = template.RequiredInputs;
            Inputs = new Dictionary<InputResultDefinition, IResult>(RequiredInputs.Count);
            ExpectedOutputs = template.ExpectedOutputs;
            CanExecuteConcurrently = template.CanExecuteConcurrently;
        }

        public XResultProcessingServiceCalculationState State
        {
            get; set;
        }

        public ulong CycleIdentifier { get; }

        public string CalculationName { get; }

        public int CalculationIndex { get; }

        public Dictionary<InputResultDefinition, object> ConstantValues { get; }

        public Dictionary<Guid, List<InputResultDefinition>> RequiredLiveInputs { get; }

        public List<InputResultDefinition> RequiredHistoricInputs { get; }

        public List<InputResultDefinition> RequiredDatabaseImportInputs { get; }

        public List<InputResultDefinition> RequiredInputs { get; }

        public Dictionary<InputResultDefinition, IResult> Inputs { get; }

        public List<Guid> ExpectedOutputs { get; }

        public bool CanExecuteConcurrently { get; }

        public ResultCollection InputResultCollection
        {
            get; set;
        }

        public ResultCollection OutputResultCollection
        {
            get; set;
        }

        public Exception Error
        {
            get; set;
        }

        /// <summary>
        /// Ready once it is waiting and either runs with reset or has an entry for every required
        /// input, judged by count only. For example, 3 of 3 inputs makes it ready, while 2 of 3
        /// does not.
        /// </summary>
        public bool IsReadyForDispatch => State == XResultProcessingServiceCalculationState.WaitingForInputsOrReset && (CalculateWithReset || Inputs.Count == RequiredInputs.Count);

        public bool CalculateWithReset { get; set; }

        public override string ToString()
        {
            return $"{CalculationName}, CycleId = {CycleIdentifier}, State = {State}";
        }
    }

    /// <summary>
    /// Output-queue item announcing a finished cycle or super-cycle, with its results and the
    /// results that are missing.
    /// </summary>
    internal class XResultProcessingServiceCycleCalculatedOutputQueueItem : XResultProcessingServiceOutputQueueItemBase
    {
        public XResultProcessingServiceCycleCalculatedOutputQueueItem(XResultProcessingServiceOutputQueue queue, string processControllerName, Guid runId, ulong cycleIdentifier, XCycleLevel cycleLevel, string cycleName, IList<IResult> results, IList<ResultDescription> missingResults, IProductDefinition product)
            : base(queue, processControllerName, runId)
        {
            CycleIdentifier = cycleIdentifier;
            CycleLevel = cycleLevel;
            CycleName = cycleName;
            Results = results;
            MissingResults = missingResults;
            Product = product;
        }

        public override string Name
        {
            get
            {
                // Results may be null here, in which case the count shows as empty.
                return $"CycleCalculated: For '{ProcessControllerName}', CycleId: '{CycleIdentifier}', CycleLevel: '{CycleLevel}', CycleName: '{CycleName}', Results count: {Results?.Count}";
            }
        }

        public ulong CycleIdentifier { get; }

        public XCycleLevel CycleLevel { get; }

        public string CycleName { get; }

        public IList<IResult> Results { get; }

        public IList<ResultDescription> MissingResults { get; }

        public IProductDefinition Product { get; }

        public override void Run()
        {
            XResultProcessingServiceProcessControllerData data = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
            if (data == null || data.RunId != RunId)
            {
                return;
            }

            // A cycle id already delivered is rejected with a warning, except when it was last
            // delivered as a Cycle and now comes as a SuperCycle. For example, after 7/Cycle,
            // 7/SuperCycle passes but 7/Cycle again is dropped.
            if (data.LastCalculatedCycleIdentifier != null)
            {
                if (data.LastCalculatedCycleIdentifier.Value == CycleIdentifier && !(data.LastCalculatedCycleLevel == XCycleLevel.Cycle && CycleLevel == XCycleLevel.SuperCycle))
                {
                    SystemEvent.Fire(null, new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CYCLECYLCULATEDMORETHANONCE {0}{1}{2}{3}", ProcessControllerName, Name, CycleIdentifier, CycleLevel.ToLocalizableText()), CALREFEN.Common.Logging.LogLevel.Warning, true, null, "XResultProcessingServiceCycleCalculatedOutputQueueItem.Run");
                    return;
                }
            }
            // An id lower than the last one is only warned about and is still delivered. For
            // example, after 7, cycle 5 is sent and becomes the new last id.
            if (data.LastCalculatedCycleIdentifier != null)
            {
                if (data.LastCalculatedCycleIdentifier.Value > CycleIdentifier)
                {
                    SystemEvent.Fire(null, new LocalizableText("WRN_RESULTPROCESSINGSERVICE_CYCLECALCULATEDAFTERLATERCYCLEWASCALCULATED {0}{1}{2}{3}{4}", ProcessControllerName, Name, CycleIdentifier, CycleLevel.ToLocalizableText(), data.LastCalculatedCycleIdentifier.Value ), CALREFEN.Common.Logging.LogLevel.Warning, true, null, "XResultProcessingServiceCycleCalculatedOutputQueueItem.Run");
                }
            }
            // Recorded before the event is raised, so the next item is checked against this cycle.
            data.LastCalculatedCycleIdentifier = CycleIdentifier;
            data.LastCalculatedCycleLevel = CycleLevel;
            Queue.InvokeCycleCalculated(ProcessControllerName, Product, RunId, CycleIdentifier, CycleLevel, CycleName, Results, MissingResults);
        }
    }
}
