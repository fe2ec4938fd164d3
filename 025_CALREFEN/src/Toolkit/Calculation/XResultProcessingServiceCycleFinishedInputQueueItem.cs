using CALREFEN.Babel;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Logging;

namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// Queue item that finishes a cycle of one process controller, warning about duplicate or
    /// out-of-order finishes before passing the finish on.
    /// </summary>
    internal class XResultProcessingServiceCycleFinishedInputQueueItem : XResultProcessingServiceInputQueueItemBase
    {
        #region constructors and destructors

        public XResultProcessingServiceCycleFinishedInputQueueItem(XResultProcessingServiceInputQueue queue, string processControllerName, ulong cycleIdentifier, XCycleLevel cycleLevel, string cycleName)
            : base(queue, processControllerName, cycleIdentifier)
        {
            Logger.Trace(processControllerName, $"Enqueuing cycle finished for {cycleIdentifier} for level {cycleLevel}");
            this.CycleLevel = cycleLevel;
            this.CycleName = cycleName;
        }

        #endregion

        #region properties

        public XCycleLevel CycleLevel { get; }

        public string CycleName { get; }

        public override string Name => $"CycleFinished: On '{this.ProcessControllerName}' for cycle '{this.CycleIdentifier}', level = '{this.CycleLevel}'";

        #endregion

        #region methods

        public override void Run()
        {
            var processControllerData = this.Queue.Parent.TryGetProcessControllerData(this.ProcessControllerName);
            if (processControllerData == null)
            {
                SystemEvent.Fire(null, "WRN_RESULTPROCESSINGSERVICE_PROCESSCONTROLLERDATANOTFOUND {0}{1}".Localize(this.ProcessControllerName, this.Name), LogLevel.Warning);
                return;
            }

            // msg detect invalid cycleReady - cycle ready called multiple times for the same cycle and level
            //  which should not happen because of cycleController constraints
            if (processControllerData.LastFinishedCycleIdentifier.HasValue && processControllerData.LastFinishedCycleIdentifier.Value == this.CycleIdentifier && (processControllerData.LastFinishedCycleLevel != XCycleLevel.Level0 || this.CycleLevel != XCycleLevel.Level1))
            {
                SystemEvent.Fire(null, "WRN_RESULTPROCESSINGSERVICE_CYCLEFINISHEDMORETHANONCE {0}{1}{2}{3}".Localize(this.ProcessControllerName, this.Name, this.CycleIdentifier, this.CycleLevel.ToLocalizableText()), LogLevel.Warning);
                return;
            }

            var cycle = processControllerData.TryGetCycleData(this.CycleIdentifier);
            // A Level1 finish with no cycle data is still processed, because a cycle without
            // calculations still needs its CycleCalculated event.
            if (cycle != null || this.CycleLevel == XCycleLevel.Level1)
            {
                // the cycle can be null if no calculations are executed in this cycle and CycleLevel is XCycleLevel.Level1
                var preCycle = cycle != null ? processControllerData.GetPreviousCycle(cycle) : null;
                // An older cycle not yet finished means finishes are arriving out of order; this
                // only warns and processing continues.
                if (preCycle?.Finished == false)
                {
                    // Warn if the oldest cycle that was finished is not the next in line to receive the associated event. 
                    SystemEvent.Fire(null, "WRN_RESULTPROCESSINGSERVICE_CYCLEFINISHEDBEFOREPREVIOUSCYCLEWASFINISHED {0}{1}{2}{3}{4}".Localize(this.ProcessControllerName, this.Name, this.CycleIdentifier, this.CycleLevel.ToLocalizableText(), preCycle.CycleIdentifier), LogLevel.Warning);
                }
                else if (processControllerData.LastFinishedCycleIdentifier.HasValue && processControllerData.LastFinishedCycleIdentifier.Value > this.CycleIdentifier)
                {
                    // Warn if the most recent cycle that was finished is not the next in line to receive the associated event.
                    SystemEvent.Fire(null, "WRN_RESULTPROCESSINGSERVICE_CYCLEFINISHEDAFTERLATERCYCLEWASFINISHED {0}{1}{2}{3}{4}".Localize(this.ProcessControllerName, this.Name, this.CycleIdentifier, this.CycleLevel.ToLocalizableText(), processControllerData.LastFinishedCycleIdentifier.Value), LogLevel.Warning);
                }

                if (cycle != null)
                {
                    cycle.Finish(this.CycleLevel, this.CycleName);
                }
                else
                {
                    // fire empty cycle calculated => fire with no results and no obsolete results and forward real product
                    this.Queue.Parent.OutputQueue.OnCycleCalculated(this.ProcessControllerName, processControllerData.RunId, this.CycleIdentifier, XCycleLevel.Level1, this.CycleName, null, null, processControllerData.Product);
                }

                // Recorded after the finish so the duplicate and ordering checks above compare
                // against the previous finish.
                processControllerData.LastFinishedCycleIdentifier = this.CycleIdentifier;
                processControllerData.LastFinishedCycleLevel = this.CycleLevel;
            }
            else
            {
                SystemEvent.Fire(null, "WRN_RESULTPROCESSINGSERVICE_CYCLEDATANOTFOUND {0}{1}{2}".Localize(this.ProcessControllerName, this.Name, this.CycleIdentifier), LogLevel.Warning);
            }
        }

        #endregion
    }
}
