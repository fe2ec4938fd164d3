/*
 * An output-queue item carrying one finished calculation's name, its expected output ids, and its
 * input and output result collections. When the queue runs it, it passes them to
 * InvokeCalculationCalculated, but only if the named process controller still exists and is still
 * in the run the item was created for.
 */
using System;
using System.Collections.Generic;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Calculation
{
  internal class XResultProcessingServiceCalculationCalculatedOutputQueueItem : XResultProcessingServiceOutputQueueItemBase
  {
    public XResultProcessingServiceCalculationCalculatedOutputQueueItem(XResultProcessingServiceOutputQueue queue,
      string processControllerName, Guid runId, string calculationName, IList<Guid> expectedOutputs,
      ResultCollection inputs, ResultCollection outputs) : base(queue, processControllerName, runId)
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
      get => $"CalculationCalculated: From '{ProcessControllerName}', Calculation: '{CalculationName}', ExpectedOutputs: {ExpectedOutputs.Count}, Outputs: {Outputs.Count}";
    }

    public override void Run()
    {
      var processControllerData = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
      // A missing controller or a different RunId means the run was stopped or restarted after
      // this item was queued, so the stale outputs are dropped silently.
      if (processControllerData == null || processControllerData.RunId != RunId)
        return;
      Queue.InvokeCalculationCalculated(ProcessControllerName, RunId, CalculationName,
        ExpectedOutputs, Inputs, Outputs);
    }
  }
}
