/*
 * Runs calculations for registered clients on a task factory whose scheduler is given
 * maxDegreeOfParallelism. AddClient creates and initializes the product's calculations for a new
 * client, pooling extra instances for those that can run concurrently. Calculate checks the client
 * and its request limit, charges the estimated cost and schedules CalculateInternal.
 * CalculateInternal borrows an instance from the pool, runs it, reports through the callback and
 * returns the instance. RemoveClient cancels the client's token so queued work stops reporting,
 * then deinitializes every instance created for it. _clients is guarded by locking it, and
 * per-client counters change through Interlocked.
 */
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.ServiceModel;
using System.Threading;
using System.Threading.Tasks;

namespace CALREFEN.Toolkit.Calculation
{
    public class XSimpleCalculationService : IXCalculationService
    {
        /// <summary>
        /// Per-client state. QueuedCost and QueuedCount are plain fields so Interlocked can update
        /// them by reference.
        /// </summary>
        private class ClientData
        {
            public long QueuedCost;
            public int QueuedCount;

            public Guid Id { get; set; }
            public string Name { get; set; }

            public CancellationTokenSource CancellationTokenSource { get; } = new CancellationTokenSource();

            public List<ICalculation> InitializedCalculations { get; } = new List<ICalculation>();

            /// <summary>
            /// Keyed by the calculation's index in the product's description collection. An index
            /// whose first instance failed to create or whose setup threw has no entry.
            /// </summary>
            public Dictionary<int, CalculationData> Calculations { get; } = new Dictionary<int, CalculationData>();

            public List<XCalculationServiceCalculationCapability> Capabilities { get; } = new List<XCalculationServiceCalculationCapability>();

            /// <summary>
            /// Pool of interchangeable initialized instances for one calculation index. The
            /// constructor seeds it with the first instance, whose EstimatedCost is charged per
            /// request.
            /// </summary>
            public class CalculationData
            {
                public CalculationData(ICalculation calculation)
                {
                    EstimatedCost = calculation.EstimatedCost;
                    AvailableCalculations.TryAdd(calculation);
                }

                /// <summary>
                /// The default BlockingCollection is unbounded, and Take blocks while every
                /// instance is busy.
                /// </summary>
                public BlockingCollection<ICalculation> AvailableCalculations { get; } = new BlockingCollection<ICalculation>();

                public int EstimatedCost { get; }
            }
        }

        #region Fields

        private readonly ICalculationProvider _calculationProvider;

        private readonly int _maxDegreeOfParallelism;
        private readonly int _maxClients;
        private readonly int _maxRequestsPerClient;

        private readonly Guid _id = Guid.NewGuid();
        private readonly string _name;
        private readonly string _tags;

        private readonly Dictionary<Guid, ClientData> _clients = new Dictionary<Guid, ClientData>();

        private readonly TaskFactory _taskFactory;

        #endregion

        public XSimpleCalculationService(
            ICalculationProvider calculationProvider,
            int maxDegreeOfParallelism,
            int maxClients,
            int maxRequestsPerClient,
            string name,
            string tags)
        {
            _calculationProvider = calculationProvider;
            _maxDegreeOfParallelism = maxDegreeOfParallelism;
            _maxClients = maxClients;
            _maxRequestsPerClient = maxRequestsPerClient;
            _name = name;
            _tags = tags;
            
            // Every CalculateInternal task is started through this factory, built with
            // maxDegreeOfParallelism.
            _taskFactory = new TaskFactory(new LimitedConcurrencyLevelTaskScheduler(maxDegreeOfParallelism));
        }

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
                return _clients.Values
                               .Select(x => new XCalculationServicePerClientUsageInfo
                                            {
                                                ClientName = x.Name,
                                                QueuedCost = x.QueuedCost,
                                                NumberOfEnqueuedRequests = x.QueuedCount
                                            })
                               .ToArray();
            }
        }

        public XCalculationServiceProductCalculationCapabilities GetCapabilities(Guid clientId)
        {
            // Guid.Empty asks for service-wide limits only, without client id or per-calculation
            // capabilities.
            if (clientId == Guid.Empty)
            {
                return new XCalculationServiceProductCalculationCapabilities
                       {
                           MaxNumberOfClients = _maxClients,
                           MaxDegreeOfParallelism = _maxDegreeOfParallelism,
                           MaxNumberOfEnqueuedRequestsPerClient = _maxRequestsPerClient
                       };
            }

            lock (_clients)
            {
                // An unknown or already-cancelled client yields null instead of throwing.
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
                // The count check and the Add happen under the same lock, so concurrent callers
                // cannot exceed _maxClients.
                if (_clients.Count >= _maxClients)
                {
                    throw new InvalidOperationException($"Too many clients: {_clients.Count}.");
                }

                var client = new ClientData {Id = Guid.NewGuid(), Name = clientName};
                _clients.Add(client.Id, client);

                var collection = product.Current.CalculationSetting.CalculationDescriptions;
                // A calculation that returns null is skipped, and one whose setup throws is logged
                // and skipped. Neither gets a capability, while the remaining calculations are
                // still added and the client stays registered.
                for (var i = 0; i < collection.Count; i++)
                {
                    try
                    {
                        var calculationDescription = collection[i];
                        var calculation = CreateAndInitCalculation(clientName, calculationDescription, calculationsMayCalculateResultFromInvalidInput);
                        if (calculation is null)
                        {
                            continue;
                        }

                        var calculationData = new ClientData.CalculationData(calculation);
                        client.Calculations.Add(i, calculationData);
                        client.InitializedCalculations.Add(calculation);

                        if (calculation.CanExecuteConcurrently)
                        {
                            // Example: parallelism 4 and an instance limit of 2 give 2, so the
                            // loop adds one extra instance. It starts at 1 because the first
                            // instance is already in the pool. An extra instance that fails to
                            // create just leaves the pool smaller.
                            var numInstances = System.Math.Min(_maxDegreeOfParallelism, calculation.MaxNumberOfInstancesCalculatingInParallel);
                            for (var j = 1; j < numInstances; j++)
                            {
                                var concurrentCalculation = CreateAndInitCalculation(clientName, calculationDescription, calculationsMayCalculateResultFromInvalidInput);
                                if (concurrentCalculation is not null)
                                {
                                    calculationData.AvailableCalculations.Add(concurrentCalculation);
                                    client.InitializedCalculations.Add(concurrentCalculation);
                                }
                            }
                        }

                        // The capability reports the pool size actually reached, which can be
                        // below numInstances.
                        client.Capabilities.Add(new XCalculationServiceCalculationCapability
                                                {
                                                    CalculationIndex = i,
                                                    CanExecuteConcurrently = calculation.CanExecuteConcurrently,
                                                    EstimatedCost = calculation.EstimatedCost,
                                                    NumberOfInstancesAvailable = client.Calculations[i].AvailableCalculations.Count
                                                });
                    }
                    catch (Exception e)
                    {
                        SystemEvent.Fire(this,
                                         new LocalizableText("WRN_CALCULATIONSERVICE_CALCULATIONADDFAILED {0}{1}{2}{3}", GetName(), clientName, collection[i].CalculationName, e.GetLocalizableMessage()),
                                         Common.Logging.LogLevel.Warning, sendOutWebUI: true, e: e);
                    }
                }

                return client.Id;
            }
        }

        private ICalculation CreateAndInitCalculation(string clientName, CalculationDescription calculationDescription, bool calculationsMayCalculateResultFromInvalidInput)
        {
            try
            {
                var calculation = _calculationProvider.CreateCalculation(calculationDescription.CalculationType);
                calculation.MayCalculateResultFromInvalidInput = calculationsMayCalculateResultFromInvalidInput;
                // SCOUT calculations receive their description before Init as well as after it;
                // all others get it only after Init.
                if (calculationDescription.CalculationType == "SCOUT")
                {
                    // hack
                    calculation.SetDescription(calculationDescription);
                }

                calculation.Init();
                calculation.SetDescription(calculationDescription);

                return calculation;
            }
            catch (Exception e)
            {
                SystemEvent.Fire(this,
                                 new LocalizableText("WRN_CALCULATIONSERVICE_CALCULATIONINITFAILED {0}{1}{2}{3}", GetName(), clientName, calculationDescription.CalculationName, e.GetLocalizableMessage()),
                                 Common.Logging.LogLevel.Warning, sendOutWebUI: true, e: e);
                return null;
            }
        }

        public void RemoveClient(Guid clientId)
        {
            lock (_clients)
            {
                if (!_clients.TryGetValue(clientId, out var client) || client.CancellationTokenSource.IsCancellationRequested)
                {
                    return;
                }

                // The client is removed first, then the token is cancelled under the client's
                // lock. CalculateInternal holds that same lock around its token check and
                // callback, so no callback starts once Cancel has run.
                _clients.Remove(clientId);

                lock (client)
                {
                    client.CancellationTokenSource.Cancel();
                }

                // Each instance is deinitialized under its own lock, which CalculateInternal also
                // holds during Calculate or Reset, so a running instance finishes before DeInit.
                foreach (var calculation in client.InitializedCalculations)
                {
                    lock (calculation)
                    {
                        DeinitCalculation(client.Name, calculation);
                    }
                }
            }
        }

        /// <summary>
        /// Failures are logged and swallowed so RemoveClient goes on to deinitialize the remaining
        /// instances.
        /// </summary>
        private void DeinitCalculation(string clientName, ICalculation calculation)
        {
            try
            {
                calculation.DeInit();
            }
            catch (Exception e)
            {
                SystemEvent.Fire(this,
                                 new LocalizableText("WRN_CALCULATIONSERVICE_CALCULATIONDEINITFAILED {0}{1}{2}{3}", GetName(), clientName, calculation.Name, e.GetLocalizableMessage()),
                                 Common.Logging.LogLevel.Warning, sendOutWebUI: true, e: e);
            }
        }

        public void Calculate(Guid clientId, long requestId, int calculationIndex, ResultCollection inputs, bool calculateWithReset)
        {
            ClientData client;
            lock (_clients)
            {
                // The lock covers only the lookup and cancellation check. The limit check and
                // counter updates below run outside it.
                if (!_clients.TryGetValue(clientId, out client) || client.CancellationTokenSource.IsCancellationRequested)
                {
                    throw new InvalidOperationException("Client with given id does not exist or was removed.");
                }
            }

            var numRequests = client.QueuedCount;
            // Example: with a limit of 5 and 5 requests queued, the sixth call throws.
            if (numRequests >= _maxRequestsPerClient)
            {
                throw new InvalidOperationException($"Too many open requests: {numRequests}.");
            }

            // A LocalCallback, when set, is used instead of the WCF duplex callback channel of the
            // current operation.
            var callback = LocalCallback ?? OperationContext.Current.GetCallbackChannel<IXCalculationServiceCallback>();
            if (callback is null)
            {
                throw new InvalidOperationException("No callback interface available.");
            }

            // An index with no entry, such as one skipped in AddClient, throws
            // KeyNotFoundException here before any counter changes.
            var calculationData = client.Calculations[calculationIndex];
            // Cost and count are charged here and released in CalculateInternal's finally block.
            Interlocked.Add(ref client.QueuedCost, calculationData.EstimatedCost);
            Interlocked.Increment(ref client.QueuedCount);
            // The client's token is passed to StartNew as well as to the method, so cancellation
            // can stop the task before its body starts.
            _taskFactory.StartNew(() => CalculateInternal(client, calculationData, requestId, inputs, calculateWithReset, callback, client.CancellationTokenSource.Token),
                                  client.CancellationTokenSource.Token);
        }

        private void CalculateInternal(ClientData clientData, ClientData.CalculationData calculationData, long requestId, ResultCollection inputs, bool calculateWithReset,
                                       IXCalculationServiceCallback callback, CancellationToken token)
        {
            ICalculation calculation = null;
            try
            {
                // Blocks until an instance of this calculation is free. If cancellation throws
                // here, calculation stays null, so the finally block returns nothing to the pool
                // but still releases the counters.
                calculation = calculationData.AvailableCalculations.Take(token);
                ResultCollection results = null;
                Exception calculateException = null;
                try
                {
                    // ReSharper disable once InconsistentlySynchronizedField
                    lock (calculation)
                    {
                        // With calculateWithReset the instance must implement ICalculationReset,
                        // or the cast throws. That failure is caught below like any other
                        // calculation failure.
                        results = !calculateWithReset
                                      ? calculation.Calculate(inputs, token)
                                      : ((ICalculationReset) calculation).Reset();
                    }
                }
                catch (Exception e)
                {
                    // The exception is kept and passed to the callback, so the client learns of
                    // the failure along with null results.
                    calculateException = e;

                    SystemEvent.Fire(this,
                                     new LocalizableText("WRN_CALCULATIONSERVICE_CALCULATEFAILED {0}{1}{2}{3}", GetName(), clientData.Name, calculation.Name, e.GetLocalizableMessage()),
                                     Common.Logging.LogLevel.Warning, sendOutWebUI: true, e: e, icd: "WRN_CALCULATIONSERVICE_CALCULATEFAILED " + GetName() + " " + calculation.Name);
                }

                lock (clientData)
                {
                    // Skipped once the client has been removed, so a removed client gets no
                    // further results.
                    if (!token.IsCancellationRequested)
                    {
                        callback.OnCalculated(_id, clientData.Id, requestId, results, calculateException);
                    }
                }
            }
            finally
            {
                Interlocked.Decrement(ref clientData.QueuedCount);
                if (calculation is not null)
                {
                    // The borrowed instance goes back to the pool even after a failure, so the
                    // pool keeps its size.
                    calculationData.AvailableCalculations.TryAdd(calculation);
                }

                Interlocked.Add(ref clientData.QueuedCost, -calculationData.EstimatedCost);
            }
        }
    }
}
