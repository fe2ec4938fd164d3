/*
 * Publishes a batch of evaluated results from the output queue. With an empty controller name, the
 * whole batch is passed straight to the EvaluatedResultsAvailable event. Otherwise, the batch is
 * processed only for the controller's current run. Each result is accepted if its cycle id is
 * above the last one recorded for the same result id. The accepted subset is published unless the
 * controller's last calculated cycle is at or beyond the highest accepted cycle id.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Math.Calculation;
using CALREFEN.Toolkit;

namespace CALREFEN.Toolkit.Calculation
{
	internal class XResultProcessingServiceEvaluatedResultsAvailableOutputQueueItem : XResultProcessingServiceOutputQueueItemBase
	{
		public XResultProcessingServiceEvaluatedResultsAvailableOutputQueueItem(XResultProcessingServiceOutputQueue queue, string processControllerName, Guid runId, IList<IResult> results) :
			base(queue, processControllerName, runId)
		{
			Results = results;
		}

		public IList<IResult> Results { get; }

		public override string Name => "EvaluatedResultsAvailable: From '" + ProcessControllerName + "', Results: " + string.Join(", ", Results.Select(x => x.Info.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / "))) + "'";

		public override void Run()
		{
			// We apply later stages of the API also for norm workers without cycle start/finish.
			if (string.IsNullOrEmpty(ProcessControllerName))
			{
				Queue.InvokeEvaluatedResultsAvailable(ProcessControllerName, RunId, Results);
				return;
			}

			XResultProcessingServiceProcessControllerData processControllerData = Queue.Parent.TryGetProcessControllerData(ProcessControllerName);
			// Results from an earlier run or for an unknown controller are dropped without a
			// warning.
			if (processControllerData == null || processControllerData.RunId != RunId)
				return;

			// When nothing is accepted, maxCycleId stays 0. Any recorded calculated cycle then
			// satisfies the check below, so a warning is logged instead of publishing.
			ulong maxCycleId = 0;
			List<IResult> acceptedResults = new List<IResult>();

			foreach (IResult result in Results)
			{
				Guid resultId = result.Info.ResultID;
				ulong cycleId = result.Identifier;

				// Maintain evaluated result order
				if (processControllerData.LatestEvaluatedResultAvailableCycleIdentifierPerResult.TryGetValue(resultId, out ulong lastCycleId) && lastCycleId >= cycleId)
				{
					// Log Warning that ordering is wrong.
					SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_EVALUATEDRESULTOUTPUTINWRONGCYCLEORDER {0}{1}{2}{3}{4}", (object)ProcessControllerName, (object)Name, (object)(result.Info.GetLocalizedQualifiedName(CultureInfo.InvariantCulture, " / ")), (object)cycleId, (object)lastCycleId), CALREFEN.Common.Logging.LogLevel.Warning, true, null, "XResultProcessingServiceEvaluatedResultsAvailableOutputQueueItem.Run", null, false);
				}

				else
				{
					// The per-result marker advances here even if the batch is later withheld by
					// the calculated-cycle check.
					processControllerData.LatestEvaluatedResultAvailableCycleIdentifierPerResult[resultId] = cycleId;
					acceptedResults.Add(result);
					maxCycleId = System.Math.Max(maxCycleId, cycleId);
				}
			} //foreach

			// Check if API was already calculated for this cycle or a later one.
			if (processControllerData.LastCalculatedCycleIdentifier.HasValue && processControllerData.LastCalculatedCycleIdentifier >= maxCycleId)
			{
				// Log Warning that ordering is wrong.
				SystemEvent.Fire(null, (string)new LocalizableText("WRN_RESULTPROCESSINGSERVICE_EVALUATEDRESULTOUTPUTAFTERCYCLECALCULATED {0:PCName}{1:ItemName}{2:LastCalculatedCycleIdentifier}{3:MaxCycleId}", (object)ProcessControllerName, (object)Name, (object)(processControllerData.LastCalculatedCycleIdentifier), (object)maxCycleId), CALREFEN.Common.Logging.LogLevel.Warning, true, null, "XResultProcessingServiceEvaluatedResultsAvailableOutputQueueItem.Run", null, false);
			}

			else
			{
				// On this path only the results accepted above in cycle order are published.
				Queue.InvokeEvaluatedResultsAvailable(ProcessControllerName, RunId, acceptedResults);
				// The counter is static, so it sums over every output queue instance.
				XResultProcessingServiceOutputQueue.NumEvaluatedResultsPublished += acceptedResults.Count;
			}
		}
	}
}
