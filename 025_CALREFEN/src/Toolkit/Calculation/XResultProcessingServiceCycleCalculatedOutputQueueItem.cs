/*
 * Delivers a computed cycle's results and missing-result descriptions to the queue's
 * InvokeCycleCalculated, after checking them against the last cycle recorded on the process
 * controller data. Delivery is skipped when the controller is gone or in another run. It is also
 * skipped when the same cycle identifier arrives again, except that a High-level result may follow
 * a Low-level one for that cycle. A cycle older than the last recorded one is still delivered, but
 * with a warning.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit.Product;

namespace CALREFEN.Toolkit.Calculation
{
  internal class XResultProcessingServiceCycleCalculatedOutputQueueItem : XResultProcessingServiceOutputQueueItemBase
  {
    public XResultProcessingServiceCycleCalculatedOutputQueueItem(XResultProcessingServiceOutputQueue queue,
      string processControllerName, Guid runId, ulong cycleIdentifier, XCycleLevel cycleLevel, 
      string cycleName, IList<IResult> results, IList<ResultDescription> missingResults, IProductDefinition product) : base(queue, processControllerName, runId)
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
      get => $"CycleCalculated: For '{ProcessControllerName}', CycleId: '{CycleIdentifier}', CycleLevel: '{CycleLevel}', CycleName: '{CycleName}', Results count: {Results?.Count}";
    }

    public ulong CycleIdentifier { get; }

    public XCycleLevel CycleLevel { get; }

    public string CycleName { get; }

    public IList<IResult> Results { get; }

    public IList<ResultDescription> MissingResults { get; }

    public IProductDefinition Product { get; }
    
    public override void Run()
    {
      var processControllerData = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
      if (processControllerData == null || processControllerData.RunId != RunId)
        return; // Slot is not running meanwhile or a different run. 
      if (processControllerData.LastCalculatedCycleIdentifier != null)
      {
        // Example: if the last recorded cycle is 7 at Low, this item at cycle 7 and High passes as
        // a level change. Cycle 7 at Low again, or at High after High, fires the duplicate warning
        // and returns without delivering.
        if (processControllerData.LastCalculatedCycleIdentifier.Value == CycleIdentifier &&
            !(processControllerData.LastCalculatedCycleLevel == XCycleLevel.Low &&
              CycleLevel == XCycleLevel.High)) // Change level.
        {
          SystemEvent.Fire(null, new LocalizableText(
            "WRN_RESULTPROCESSINGSERVICE_CYCLECYLCULATEDMORETHANONCE {0}{1}{2}{3}",
            ProcessControllerName, Name, CycleIdentifier, CycleLevel.ToLocalizableText()),
            LogLevel.Warning, true, null, "XResultProcessingServiceCycleCalculatedOutputQueueItem.Run");
          return;
        }
      }
      if (processControllerData.LastCalculatedCycleIdentifier != null)
      {
        // Identifiers are compared as unsigned numbers. With last 9 and this item 5, only a
        // warning is logged, and then 5 becomes the last recorded cycle.
        if (processControllerData.LastCalculatedCycleIdentifier.Value > CycleIdentifier)
          SystemEvent.Fire(null, new LocalizableText(
            "WRN_RESULTPROCESSINGSERVICE_CYCLECALCULATEDAFTERLATERCYCLEWASCALCULATED {0}{1}{2}{3}{4}",
            ProcessControllerName, Name, CycleIdentifier, CycleLevel.ToLocalizableText(), processControllerData.LastCalculatedCycleIdentifier.Value),
            LogLevel.Warning, true, null, "XResultProcessingServiceCycleCalculatedOutputQueueItem.Run");
      }
      // Recording happens before the invoke, so later items are checked against this cycle even
      // when it is lower than one already delivered.
      processControllerData.LastCalculatedCycleIdentifier = CycleIdentifier;
      processControllerData.LastCalculatedCycleLevel = CycleLevel;
      Queue.InvokeCycleCalculated(ProcessControllerName, Product, RunId, 
        CycleIdentifier, CycleLevel, CycleName, Results, MissingResults);
    }
  }
}
