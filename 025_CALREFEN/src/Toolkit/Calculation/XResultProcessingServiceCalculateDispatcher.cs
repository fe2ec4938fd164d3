using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Toolkit.Product;
using LocalizableText = CALREFEN.Babel.LocalizableText;
#pragma warning disable 618

namespace CALREFEN.Toolkit.Calculation
{
  /// <summary>
  /// This class manages the execution of calculations within the <see cref="XResultProcessingService"/>. 
  /// </summary>
  public class XResultProcessingServiceCalculateDispatcher : 
    XResultProcessingServiceDispatcherBase, IXCalculationServiceCallback
  {
    
    /// <summary>
    /// Initializes a new instance of the dispatcher with its internal calculation service. 
    /// </summary>
    public XResultProcessingServiceCalculateDispatcher(XResultProcessingService parent, ICalculationProvider calculationProvider,
      bool calculationsMayCalculateResultFromInvalidInput, int maxDegreeOfParallelismForInternalCalculationService) : 
      base(2, 1000, "CalculateDispatcher")
    {
      // Stored so that every client added in StartRun gets the same flag for invalid input.
      _calculationsMayCalculateResultFromInvalidInput = calculationsMayCalculateResultFromInvalidInput;
      Parent = parent;
      // The internal service is created here and called back on this dispatcher; it is the only
      // service in the map, so Skip(1) in Calculate sees no external service unless others are
      // added later.
      var internalCalculationService = new XSimpleCalculationService(calculationProvider,
        maxDegreeOfParallelismForInternalCalculationService, 100, 1000,
        "InternalCalculationService", "") { LocalCallback = this };
      _internalServiceId = internalCalculationService.GetId();
      _calculationServices = new Dictionary<Guid, CalculationServiceData>
      {
        {
          _internalServiceId, new CalculationServiceData
          {
            ServiceName = "InternalCalculationService",
            Service = internalCalculationService
          }
        }
      };
    }

    /// <summary>
    /// Per-service bookkeeping; QueuedCost is the running sum of RequestCost plus estimated cost
    /// for every request sent and not yet answered.
    /// </summary>
    private class CalculationServiceData
    {
      /// <summary>
      /// Gets or sets the service name.
      /// </summary>
      public string ServiceName { get; set; }

      /// <summary>
      /// Gets or sets the service.
      /// </summary>
      public IXCalculationService Service { get; set; }

      /// <summary>
      /// Gets the product client data by run id.
      /// </summary>
      public Dictionary<Guid, CalculationServiceClientData> ClientDataByRunId { get; } =
        new Dictionary<Guid, CalculationServiceClientData>();

      /// <summary>
      /// Gets the product client data by client id.
      /// </summary>
      public Dictionary<Guid, CalculationServiceClientData> ClientDataByClientId { get; } =
        new Dictionary<Guid, CalculationServiceClientData>();

      /// <summary>
      /// Gets or sets the queued cost for the service.
      /// </summary>
      public long QueuedCost { get; set; }

      /// <summary>
      /// Gets or sets the cost of a single request. 
      /// </summary>
      public long RequestCost { get; set; } = 1;
    }

    /// <summary>
    /// Per-run client registration on one service; requests are keyed by the request id this
    /// dispatcher assigned, so a callback can find its item.
    /// </summary>
    private class CalculationServiceClientData
    {
      /// <summary>
      /// Gets or sets the client id assigned by the calculation service. 
      /// </summary>
      public Guid ClientId { get; set; }
      
      /// <summary>
      /// Gets or sets the product data.
      /// </summary>
      public XResultProcessingServiceProductData ProductData { get; set; }
      
      /// <summary>
      /// Gets the service capabilities for the product.
      /// </summary>
      public XCalculationServiceProductCalculationCapabilities Capabilities { get; set; } 
      
      /// <summary>
      /// Gets the next request id to assign. 
      /// </summary>
      public long NextRequestId { get; set; }
      
      /// <summary>
      /// Gets the open requests by request id. 
      /// </summary>
      public readonly ConcurrentDictionary<long, XResultProcessingServiceCalculateCalculateDispatcherItem> Requests = new ConcurrentDictionary<long, XResultProcessingServiceCalculateCalculateDispatcherItem>();
    }
    
    /// <summary>
    /// Gets the parent.
    /// </summary>
    public XResultProcessingService Parent { get; }
    
    /// <summary>
    /// Gets the open calculate request count. 
    /// </summary>
    public int OpenCalculateRequestsCount { get {
        // Locks the service map because the per-run dictionaries are plain Dictionary instances
        // changed by StartRun and StopRun.
        lock(_calculationServices) {
          return _calculationServices.Values.SelectMany(x => x.ClientDataByRunId.Values).Sum(x => x.Requests.Count);
        }
      }
    }

    /// <summary>
    /// Starts a run within the service. 
    /// </summary>
    internal XResultProcessingServiceProductData StartRun(Guid runId, IProductDefinition product)
    {
      lock (_calculationServices)
      {
        // A service whose AddClient or GetCapabilities throws only logs a warning, so the run
        // continues without that service for this run.
        foreach (var calculationServiceData in _calculationServices.Values)
        {
          try
          {
            var clientId = calculationServiceData.Service.AddClient(ApplicationControllerBase.Current?.DisplayName ?? "Client", product, _calculationsMayCalculateResultFromInvalidInput);
            var capabilities = calculationServiceData.Service.GetCapabilities(clientId);

            var newClientData = new CalculationServiceClientData
            {
              ClientId = clientId,
              ProductData = new XResultProcessingServiceProductData(capabilities),
              Capabilities = capabilities
            };
            // Both indexes are kept in step: run id for dispatching, client id for resolving
            // callbacks in OnCalculated.
            calculationServiceData.ClientDataByRunId[runId] = newClientData;
            calculationServiceData.ClientDataByClientId[clientId] = newClientData;
          }
          catch (Exception ex)
          {
            SystemEvent.Fire(this, new LocalizableText("WRN_CALCULATIONSERVICE_ADDCLIENTFAILED {0}{1}", 
              calculationServiceData.ServiceName, ex.GetLocalizableMessage()), LogLevel.Warning, true, ex);            
          }
        }
        // Throws KeyNotFoundException if the internal service failed to add the client, since the
        // run cannot work without it.
        return _calculationServices[_internalServiceId].ClientDataByRunId[runId].ProductData;
      }
    }

    /// <summary>
    /// Stops a run within the service. 
    /// </summary>
    internal void StopRun(Guid runId)
    {
      lock (_calculationServices)
      {
        // Only services that registered a client for this run are visited; a failure in
        // RemoveClient skips both Remove calls, leaving that entry in place.
        foreach (var calculationServiceData in _calculationServices.Values
          .Where(x => x.ClientDataByRunId.ContainsKey(runId))) 
        {
          try
          {
            var clientData = calculationServiceData.ClientDataByRunId[runId];
            calculationServiceData.Service.RemoveClient(clientData.ClientId);
            foreach (var request in clientData.Requests.Values)
              calculationServiceData.QueuedCost -= calculationServiceData.RequestCost +
                clientData.ProductData.GetEstimatedCost(request.Calculation.CalculationIndex);
            calculationServiceData.ClientDataByRunId.Remove(runId);
            calculationServiceData.ClientDataByClientId.Remove(clientData.ClientId);
          }
          catch (Exception ex)
          {
            SystemEvent.Fire(this, new LocalizableText("WRN_CALCULATIONSERVICE_REMOVECLIENTFAILED {0}{1}", 
              calculationServiceData.ServiceName, ex.GetLocalizableMessage()), LogLevel.Warning, true, ex);            
          }
        }
      }
    }

    /// <summary>
    /// Is called when a calculation shall be calculated. 
    /// </summary>
    internal void OnCalculate(string processControllerName, Guid runId, XResultProcessingServiceCalculationData calculation)
    {
      Dispatch(new XResultProcessingServiceCalculateCalculateDispatcherItem(this, processControllerName, runId, calculation));
    }

    /// <summary>
    /// Calculates the given calculation. 
    /// </summary>
    internal void Calculate(XResultProcessingServiceCalculateCalculateDispatcherItem item)
    {
      var processControllerData = Parent.TryGetProcessControllerData(item.ProcessControllerName);
      // A calculation queued for a run that has since stopped or been replaced is dropped
      // silently.
      if (processControllerData == null || processControllerData.RunId != item.RunId)
        return; // Run stopped meanwhile.
      var runId = item.RunId;
      var calculation = item.Calculation;
      var calculationIndex = calculation.CalculationIndex;

      // Get next calculation service.
      CalculationServiceData calculationServiceData = null;
      lock (_calculationServices)
      {
        var bestCost = long.MaxValue;

        // First, check the internal calculation service - it does synchronous calculations. 
        var internalCalculationServiceData = _calculationServices[_internalServiceId];
        // Without an internal client for the run nothing is dispatched; the item is neither
        // re-queued nor completed.
        if (!internalCalculationServiceData.ClientDataByRunId.TryGetValue(runId, out var clientData))
          return; // Should never happen. 

        // Estimate cost for calculating the calculation based on the internal calculation service. 
        if (clientData.Requests.Count < clientData.Capabilities.MaxNumberOfEnqueuedRequestsPerClient)
        {
          calculationServiceData = internalCalculationServiceData;
          // Cost is queued work plus this request, e.g. QueuedCost 40, RequestCost 1, estimate 9
          // gives 50.
          bestCost = internalCalculationServiceData.QueuedCost +
            internalCalculationServiceData.RequestCost +
            clientData.ProductData.GetEstimatedCost(calculationIndex);
        }
        
        // Second, check the external calculation services in case that the calculation 
        // can be executed concurrently. In that case we check if the calcuation can be 
        // executed on an external service and the estimated cost will be lower 
        // compared to the best service so far.
        if (item.Calculation.CanExecuteConcurrently) 
        { 
          // Skip(1) assumes the internal service is the first entry in the dictionary, as inserted
          // by the constructor.
          foreach (var clientDataByRunId in _calculationServices.Values.Skip(1))
          {
            if (clientDataByRunId.ClientDataByRunId.TryGetValue(runId, out var externalClientData) &&
                externalClientData.ProductData.IsCalculationAvailable(calculationIndex) && 
                externalClientData.Requests.Count <
                externalClientData.Capabilities.MaxNumberOfEnqueuedRequestsPerClient)
            {
              var estimatedCost = clientDataByRunId.QueuedCost + clientDataByRunId.RequestCost +
                externalClientData.ProductData.GetEstimatedCost(calculationIndex);
              // Strict less-than keeps the internal service on equal cost.
              if (estimatedCost < bestCost)
              {
                calculationServiceData = clientDataByRunId;
                bestCost = estimatedCost;
              }
            }
          }
        }

        // If no service with possible free capacity is found we reenqueue and wait briefly 
        // because reading a calculation is costly already anyway. 
        if (calculationServiceData == null) 
        {
          // Re-queued at low priority with a 50 ms pause so a saturated set of services does not
          // spin the dispatcher thread.
          item.Priority = 1; // Use low priority to prefer operations that can be executed.
          Dispatch(item);
          Thread.Sleep(50);
          return;
        }

        var selectedClientData = calculationServiceData.ClientDataByRunId[runId];
        // The request is registered before the call so a synchronous callback from the internal
        // service can already find it.
        if (selectedClientData.Requests.TryAdd(selectedClientData.NextRequestId, item))
        {
          // Calculate the result. We dont care whether the server actually needs it because 
          // we dont know. We just calculate it - exactly once. 
          calculation.InputResultCollection = new CALREFEN.Math.Calculation.ResultCollection(calculation.Inputs.Values);
          try
          {
            calculationServiceData.Service.Calculate(
              selectedClientData.ClientId, selectedClientData.NextRequestId,
              calculationIndex, calculation.InputResultCollection, calculation.CalculateWithReset);
            calculation.State = XResultProcessingServiceCalculationState.Calculating;
            // The id and cost are advanced only after the call returns without throwing, so a
            // failed request reuses its id next time.
            selectedClientData.NextRequestId++;
            calculationServiceData.QueuedCost += calculationServiceData.RequestCost +
              selectedClientData.ProductData.GetEstimatedCost(calculationIndex);
          }
          catch (Exception ex) // Should only happen in case of an internal error.
          {
            // Undoes the registration made before the call, so the failure is reported only
            // through the cycle below.
            selectedClientData.Requests.TryRemove(selectedClientData.NextRequestId, out _);
            calculation.Error = ex;
            calculation.State = XResultProcessingServiceCalculationState.Error;
            processControllerData.TryGetCycleData(calculation.CycleIdentifier)?.HandleCalculatedResults(calculation);
          }
        }
      }
    }

    /// <summary>
    /// Is called when a calculation has been complted. 
    /// </summary>
    public void OnCalculated(Guid serviceId,
      Guid clientId, long requestId, CALREFEN.Math.Calculation.ResultCollection results, Exception error)
    {
      lock (_calculationServices)
      {
        // Find the client data for the request. The run might have been stopped meanwhile. 
        if (!_calculationServices.TryGetValue(serviceId, out var calculationServiceData) ||
            !calculationServiceData.ClientDataByClientId.TryGetValue(clientId, out var clientData) ||
            !clientData.Requests.TryRemove(requestId, out var item))
          return;
            
        // Remove items from calculation service queued cost. 
        var calculation = item.Calculation;
        // Mirrors the increase in Calculate; it relies on GetEstimatedCost returning the same
        // value as when the request was sent.
        calculationServiceData.QueuedCost -= calculationServiceData.RequestCost +
            clientData.ProductData.GetEstimatedCost(calculation.CalculationIndex);
        
        // Check if the process controller still exists and is still in the same run. 
        var processControllerData = Parent.TryGetProcessControllerData(item.ProcessControllerName);
        // Cost is released before this check so a stopped run does not leave queued cost behind.
        if (processControllerData == null || processControllerData.RunId != item.RunId)
          return; // Slot got inactive meanwhile.
        
        // Store the calculation result. 
        if (error != null)
        {
          calculation.Error = error;
          calculation.State = XResultProcessingServiceCalculationState.Error;
        }
        else
        {
          calculation.OutputResultCollection = results;
          calculation.State = XResultProcessingServiceCalculationState.Calculated;
        }
        
        // Get the cycle data - it might have been stopped meanwhile. 
        var cycleData = processControllerData.TryGetCycleData(calculation.CycleIdentifier);
        if (cycleData == null) 
          return; 
        
        // Handle the calculation result. 
        cycleData.HandleCalculatedResults(calculation);
      }
    }
    
    private readonly bool _calculationsMayCalculateResultFromInvalidInput;
    private readonly Dictionary<Guid, CalculationServiceData> _calculationServices;
    private readonly Guid _internalServiceId;

  }

}
