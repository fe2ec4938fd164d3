/*
 * Presents a process performance monitor as a single diagnostic case. The constructor builds a
 * completed SimpleDiagnosticCase headed with the monitor's name. RunInternal does no work. Each
 * UpdateOnGet rebuilds the memory and CPU entries from the monitor's latest readings and refreshes
 * the timestamp. Persistent data is the monitor's log, wrapped in a collection.
 */
using System;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;

namespace CALREFEN.Toolkit.Process
{
    public class ProcessPerformanceMonitorDiagnosticCaseProvider : SingleInformationDiagnosticCaseProviderBase
    {
        private readonly IProcessPerformanceMonitor _monitor;

        /// <summary>
        /// The monitor's Name is read while the base call is built, so a null monitor throws before
        /// the constructor body runs.
        /// </summary>
        public ProcessPerformanceMonitorDiagnosticCaseProvider(IProcessPerformanceMonitor monitor)
            : base(new SimpleDiagnosticCase { Header = monitor.Name, Id = Guid.NewGuid(), TimeStamp = DateTime.UtcNow, State = DiagnosticCaseState.Completed })
        {
            _monitor = monitor;
        }

        protected override void RunInternal(CancellationToken cancellationToken)
        {
            // Nothing to do
        }

        protected override void UpdateOnGet()
        {
            // The cast expects the current case to be a SimpleDiagnosticCase, as the one given to
            // the base constructor is.
            var simpleDiagnosticCase = (SimpleDiagnosticCase)DiagnosticCase;
            simpleDiagnosticCase.State = DiagnosticCaseState.Completed;
            simpleDiagnosticCase.TimeStamp = DateTime.UtcNow;

            // The entry collection is replaced whole on every get. A missing reading shows as 0.
            // Memory is divided by 1024 * 1024, so 52,428,800 shows as 50 Mb. CPU percent is
            // divided by 100 for the P1 format, so 12.5 becomes 0.125 and prints as 12.5 %.
            simpleDiagnosticCase.Entries = new CheckListEntryCollection
            {
                new CheckListEntry
                {
                    Header = "Memory usage".ToLocalizableText(),
                    Message = new LocalizableText(false, "{0} Mb", (_monitor.LastMemoryUsage ?? 0) / (1024 * 1024))
                },
                new CheckListEntry
                {
                    Header = "Cpu usage".ToLocalizableText(),
                    Message = new LocalizableText(false, "{0:P1}", (_monitor.LastCpuUsagePercent ?? 0) / 100)
                }
            };
        }

        protected override NamedByteDataCollection GetPersistentDataInternal()
        {
            var byteData = _monitor.GetLogAsNamedByteData();
            // When the monitor has no log this returns null rather than an empty collection.
            if (byteData == null)
            {
                return null;
            }
            return new NamedByteDataCollection { byteData };
        }
    }
}
