/*
 * Hosts calculations for several clients and returns results asynchronously through a callback.
 * AddClient builds, for each calculation description of a product, a pool of initialized
 * ICalculation instances keyed by the description's index. Calculate checks the client, counts the
 * request in the client's queued count and cost, and schedules CalculateInternal on a TaskFactory
 * sized by maxDegreeOfParallelism. CalculateInternal borrows an instance from the pool, runs it
 * under a lock on that instance, reports through the callback, and then returns the instance and
 * undoes the counters. RemoveClient cancels the client's token and deinitializes every instance
 * under the same per-instance lock, so a running calculation and DeInit never overlap.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Logging;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
    public class XSimpleCalculationService : IXCalculationService
    {
        /// <summary>
        /// A random per-instance id, returned by GetId and passed to OnCalculated so the receiver
        /// can tell which service produced a result.
        /// </summary>
        private readonly Guid _id = Guid.NewGuid();
        private readonly ICalculationProvider _calculationProvider;
        /// <summary>
        /// Every access to this map in this class happens inside lock(_clients).
        /// </summary>
        private readonly Dictionary<Guid, ClientData> _clients = new Dictionary<Guid, ClientData>();
        private readonly int _maxDegreeOfParallelism;
        private readonly int _maxClients;
        private readonly int _maxRequestsPerClient;
        private readonly string _name;
        private readonly string _tags;
        private readonly TaskFactory _taskFactory;

        public XSimpleCalculationService(ICalculationProvider calculationProvider, int maxDegreeOfParallelism, int maxClients, int maxRequestsPerClient, string name, string tags)
        {
            _calculationProvider = calculationProvider;
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
            _maxClients = maxClients;
            _maxRequestsPerClient = maxRequestsPerClient;
            _name = name;
            _tags = tags;
            // All calculation tasks are started through this factory, whose scheduler is built
            // from maxDegreeOfParallelism.
            _taskFactory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(maxDegreeOfParallelism));
        }

        /// <summary>
        /// When set, this callback is used instead of the callback channel of the current WCF
        /// operation.
        /// </summary>
        public IXCalculationServiceCallback LocalCallback { get; set; }

        public Guid GetId()
        {
            return _id;
        }

        public string GetName()
        {
            return _name;
        }

        public string GetTags()
        {
            return _tags;
        }

        public XCalculationServicePerClientUsageInfo[] GetCurrentUsageInfo()
        {
            lock (_clients)
            {
                // Builds the usage snapshot while holding the lock, so clients added or removed at
                // the same moment do not disturb the enumeration.
                return _clients.Values.Select(x => new XCalculationServicePerClientUsageInfo()
                {
                    ClientName = x.Name,
                    QueuedCost = x.QueuedCost,
                    NumberOfEnqueuedRequests = x.QueuedCount
                }).ToArray();
            }
        }

        public XCalculationServiceProductCalculationCapabilities GetCapabilities(Guid clientId)
        {
            // Guid.Empty asks only for the service-wide limits; an unknown or removed client
            // yields null rather than an exception.
            if (clientId == Guid.Empty)
            {
                return new XCalculationServiceProductCalculationCapabilities
                {
                    MaxNumberOfClients = _maxClients,
                    MaxDegreeOfParallelism = _maxDegreeOfParallelism,
                    MaxNumberOfEnqueuedRequestsPerClient = _maxRequestsPerClient,
                };
            }
            lock (_clients)
            {
                if (!_clients.TryGetValue(clientId, out var client) || client.CancellationTokenSource.IsCancellationRequested)
                {
                    return null;
                }
                return new XCalculationServiceProductCalculationCapabilities
                {
                    ClientId = client.Id,
                    MaxNumberOfClients = _maxClients,
                    MaxDegreeOfParallelism = _maxDegreeOfParallelism,
                    MaxNumberOfEnqueuedRequestsPerClient = _maxRequestsPerClient,
                    CalculationCapabilities = client.Capabilities.ToArray()
                };
            }
        }

        public Guid AddClient(string clientName, IProductDefinition product, bool calculationsMayCalculateResultFromInvalidInput)
        {
            lock (_clients)
            {
                // The limit check and the Add happen under the same lock, so concurrent AddClient
                // calls cannot push the count past _maxClients.
                if (_clients.Count >= _maxClients)
                {
                    throw new InvalidOperationException($"Too many clients: {_clients.Count}.");
                }

                var client = new ClientData { Id = Guid.NewGuid(), Name = clientName };
                _clients.Add(client.Id, client);

                // Each calculation is keyed by its position in this list. A description whose
                // creation fails gets no entry, so a later Calculate with that index fails with
                // KeyNotFoundException.
                var calculationDescriptions = product.Current.CalculationSetting.CalculationDescriptions;
                for (var index = 0; index < calculationDescriptions.Count; index++)
                {
                    try
                    {
                        var calculationDescription = calculationDescriptions[index];
                        var calculation = CreateAndInitCalculation(clientName, calculationDescription, calculationsMayCalculateResultFromInvalidInput);
                        // Null means creation or initialization failed and was already logged by
                        // CreateAndInitCalculation.
                        if (calculation == null)
                        {
                            continue;
                        }
                        var calculationData = new ClientData.CalculationData(calculation);
                        client.Calculations.Add(index, calculationData);
                        client.InitializedCalculations.Add(calculation);
                        if (calculation.CanExecuteConcurrently)
                        {
                            // A pool holds at most min(maxDegreeOfParallelism,
                            // MaxNumberOfInstancesCalculatingInParallel) instances. Example: 4 and
                            // 2 run the loop once (i = 1), adding one extra instance for 2 in
                            // total. Extras that fail are skipped, so the pool can be smaller.
                            var numberOfInstances = System.Math.Min(_maxDegreeOfParallelism, calculation.MaxNumberOfInstancesCalculatingInParallel);
                            for (var i = 1; i < numberOfInstances; i++)
                            {
                                var extraInstance = CreateAndInitCalculation(clientName, calculationDescription, calculationsMayCalculateResultFromInvalidInput);
                                if (extraInstance == null)
                                {
                                    continue;
                                }
                                calculationData.AvailableCalculations.Add(extraInstance);
                                client.InitializedCalculations.Add(extraInstance);
                            }
                        }
                        // The capability reports the number of instances actually in the pool, not
                        // the number requested.
                        client.Capabilities.Add(new XCalculationServiceCalculationCapability
                        {
                            CalculationIndex = index,
                            CanExecuteConcurrently = calculation.CanExecuteConcurrently,
                            EstimatedCost = calculation.EstimatedCost,
                            NumberOfInstancesAvailable = client.Calculations[index].AvailableCalculations.Count
                        });
                    }
                    catch (Exception ex)
                    {
                        // A failure in one description is logged as a warning and the loop moves
                        // on to the next index.
                        var message = new LocalizableText("WRN_CALCULATIONSERVICE_CALCULATIONADDFAILED {0}{1}{2}{3}", GetName(), clientName, calculationDescriptions[index].CalculationName, ex.GetLocalizableMessage());
                        SystemEvent.Fire(this, message, LogLevel.Warning, exception: ex);
                    }
                }
                return client.Id;
            }
        }

        private ICalculation CreateAndInitCalculation(string clientName, CalculationDescription calculationDescription, bool calculationsMayCalculateResultFromInvalidInput)
        {
            try
            {
                // Returns null after logging on any failure, so callers only receive instances
                // whose Init succeeded.
                var calculation = _calculationProvider.CreateCalculation(calculationDescription.CalculationType);
                calculation.MayCalculateResultFromInvalidInput = calculationsMayCalculateResultFromInvalidInput;
                // These two calculation types get their description before Init as well as after
                // it; every other type gets it only after Init.
                if (calculationDescription.CalculationType == "SCOUT" ||
                    calculationDescription.CalculationType == "SensoLogicPrediction")
                {
                    calculation.SetDescription(calculationDescription);
                }
                calculation.Init();
                calculation.SetDescription(calculationDescription);
                return calculation;
            }
            catch (Exception ex)
            {
                var message = new LocalizableText("WRN_CALCULATIONSERVICE_CALCULATIONINITFAILED {0}{1}{2}{3}", GetName(), clientName, calculationDescription.CalculationName, ex.GetLocalizableMessage());
                SystemEvent.Fire(this, message, LogLevel.Warning, exception: ex);
                return null;
            }
        }

        public void RemoveClient(Guid clientId)
        {
            lock (_clients)
            {
                // Unknown ids and clients already being removed are ignored, so repeated calls are
                // harmless.
                if (!_clients.TryGetValue(clientId, out var client) || client.CancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                _clients.Remove(clientId);
                // Cancelling stops tasks that have not started yet and makes waiting Take calls
                // throw. Requests already running finish but produce no callback.
                client.CancellationTokenSource.Cancel();
                foreach (var calculation in client.InitializedCalculations)
                {
                    // This lock is the one CalculateInternal holds while calculating, so DeInit
                    // waits for a running calculation on that instance to finish.
                    lock (calculation)
                    {
                        DeinitCalculation(client.Name, calculation);
                    }
                }
            }
        }

        /// <summary>
        /// Failures are logged and swallowed, so the remaining instances of the client are still
        /// deinitialized.
        /// </summary>
        private void DeinitCalculation(string clientName, ICalculation calculation)
        {
            try
            {
                calculation.DeInit();
            }
            catch (Exception ex)
            {
                var message = new LocalizableText("WRN_CALCULATIONSERVICE_CALCULATIONDEINITFAILED {0}{1}{2}{3}", GetName(), clientName, calculation.Name, ex.GetLocalizableMessage());
                SystemEvent.Fire(this, message, LogLevel.Warning, exception: ex);
            }
        }

        public void Calculate(Guid clientId, long requestId, int calculationIndex, ResultCollection inputs, bool calculateWithReset)
        {
            ClientData clientData;
            lock (_clients)
            {
                // Only the lookup needs the lock; the rest of Calculate works on the ClientData it
                // found.
                if (!_clients.TryGetValue(clientId, out clientData) || clientData.CancellationTokenSource.IsCancellationRequested)
                {
                    throw new InvalidOperationException("Client with given id does not exist or was removed.");
                }
            }
            var queuedCount = clientData.QueuedCount;
            // Rejects the request once the client's requests scheduled but not yet finished reach
            // the per-client limit.
            if (queuedCount >= _maxRequestsPerClient)
            {
                throw new InvalidOperationException($"Too many open requests: {queuedCount}.");
            }
            // The callback is resolved now, on the calling thread, and captured by the scheduled
            // task.
            var callback = LocalCallback ?? OperationContext.Current.GetCallbackChannel<IXCalculationServiceCallback>();
            if (callback == null)
            {
                throw new InvalidOperationException("No callback interface available.");
            }

            var calculationData = clientData.Calculations[calculationIndex];
            // Counters rise before scheduling and are lowered again in the finally block of
            // CalculateInternal.
            Interlocked.Add(ref clientData.QueuedCost, calculationData.EstimatedCost);
            Interlocked.Increment(ref clientData.QueuedCount);

            // Passing the client's token to StartNew lets a later RemoveClient keep a task that
            // has not started from running at all.
            _taskFactory.StartNew(() => CalculateInternal(clientData, calculationData, requestId, inputs, calculateWithReset, callback, clientData.CancellationTokenSource.Token), clientData.CancellationTokenSource.Token);
        }

        private void CalculateInternal(ClientData clientData, ClientData.CalculationData calculationData, long requestId, ResultCollection inputs, bool calculateWithReset, IXCalculationServiceCallback callback, CancellationToken token)
        {
            ICalculation calculation = null;
            try
            {
                // Blocks until an instance of this calculation is free, which limits the
                // calculation to as many parallel runs as its pool has instances. Cancellation
                // while waiting throws, leaving calculation null, so nothing is put back.
                calculation = calculationData.AvailableCalculations.Take(token);
                ResultCollection results = null;
                Exception exception = null;
                try
                {
                    lock (calculation)
                    {
                        // Instances already deinitialized by RemoveClient are skipped, leaving
                        // results null.
                        if (calculation.IsInitialized)
                        {
                            // A reset request casts the instance to ICalculationReset; an
                            // InvalidCastException from that lands in the catch below like any
                            // other failure.
                            results = calculateWithReset ? ((ICalculationReset)calculation).Reset() : calculation.Calculate(inputs, token);
                        }
                    }
                }
                catch (Exception ex)
                {
                    exception = ex;
                    var message = new LocalizableText("WRN_CALCULATIONSERVICE_CALCULATEFAILED {0}{1}{2}{3}", GetName(), clientData.Name, calculation.Name, ex.GetLocalizableMessage());
                    // The failure is logged under a suppressable id built from the service and
                    // calculation names, then sent to the client through the callback instead of
                    // being thrown.
                    SystemEvent.Fire(this, message, LogLevel.Warning, exception: ex, suppressableId: $"WRN_CALCULATIONSERVICE_CALCULATEFAILED {GetName()} {calculation.Name}");
                }
                // A removed client gets no callback, even for work that had already started.
                if (!token.IsCancellationRequested)
                {
                    callback.OnCalculated(_id, clientData.Id, requestId, results, exception);
                }
            }
            finally
            {
                // Runs on success, on failure and on cancellation during Take, so the queued count
                // and cost always return to their earlier values.
                Interlocked.Decrement(ref clientData.QueuedCount);
                if (calculation != null)
                {
                    // Returning the instance to the pool wakes the next task waiting in Take.
                    calculationData.AvailableCalculations.TryAdd(calculation);
                }
                Interlocked.Add(ref clientData.QueuedCost, -calculationData.EstimatedCost);
            }
        }

        private class ClientData
        {
            /// <summary>
            /// Public fields rather than properties, so Interlocked can update them by ref from
            /// several tasks.
            /// </summary>
            public long QueuedCost;
            public int QueuedCount;
            public Guid Id { get; set; }
            public string Name { get; set; }
            public CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();
            public List<ICalculation> InitializedCalculations { get; } = new List<ICalculation>();
            /// <summary>
            /// Keyed by the index of the calculation description in the product; indices whose
            /// calculation failed are absent.
            /// </summary>
            public Dictionary<int, CalculationData> Calculations { get; } = new Dictionary<int, CalculationData>();
            public List<XCalculationServiceCalculationCapability> Capabilities { get; } = new List<XCalculationServiceCalculationCapability>();

            /// <summary>
            /// Holds the pool of interchangeable instances for one description; the cost of the
            /// first instance is charged for every request, whichever instance serves it.
            /// </summary>
            public class CalculationData
            {
                public CalculationData(ICalculation calculation)
                {
                    EstimatedCost = calculation.EstimatedCost;
                    AvailableCalculations.TryAdd(calculation);
                }

                /// <summary>
                /// Uses the BlockingCollection default (a ConcurrentQueue), so free instances are
                /// handed out in first-in, first-out order.
                /// </summary>
                public BlockingCollection<ICalculation> AvailableCalculations { get; } = new BlockingCollection<ICalculation>();
                public int EstimatedCost { get; }
            }
        }
    }
}
