/*
 * Reports a performance monitor's latest memory and CPU readings as a diagnostic case and supplies
 * its log as persistent data. The case starts as Completed. Each UpdateOnGet marks it Ok, restamps
 * it and replaces its entries with fresh readings. GetPersistentDataInternal wraps the monitor's
 * log data in a collection.
 */
using System;
using System.Threading;
using CALREFEN.Babel;
using CALREFEN.Common.Utility;
using CALREFEN.Common.Data;
using CALREFEN.Interface;

namespace CALREFEN.Toolkit.Process
{
    /// <summary>
    /// Provides information for the ProcessPerformance diagnostic case
    /// </summary>
    public class ProcessPerformanceMonitorDiagnosticCaseProvider : SingleInformationDiagnosticCaseProviderBase
    {
        private readonly IProcessPerformanceMonitor _monitor;

        public ProcessPerformanceMonitorDiagnosticCaseProvider(IProcessPerformanceMonitor monitor)
            : base(new SimpleDiagnosticCase { Header = monitor.Name, Id = Guid.NewGuid(), TimeStamp = CalrefenDateTime.UtcNow, State = DiagnosticCaseState.Completed })
        {
            _monitor = monitor;
        }

        protected override void RunInternal(CancellationToken cancellationToken)
        {
        }

        protected override void UpdateOnGet()
        {
            SimpleDiagnosticCase diagnosticCase = (SimpleDiagnosticCase)DiagnosticCase;

            diagnosticCase.State = DiagnosticCaseState.Ok;
            diagnosticCase.TimeStamp = CalrefenDateTime.UtcNow;

            var checkListItems = new CheckListEntryCollection();
            // A missing reading becomes 0; integer division by 1048576 (2^20) truncates, so
            // 3,500,000 gives 3.
            checkListItems.Add(new CheckListEntry { Header = (string)"Memory usage".ToLocalizableText(), Message = (string)new LocalizableText(false, "{0} Mb", new object[] { _monitor.LastMemoryUsage.GetValueOrDefault() / 1048576L }) });
            // The percent is scaled to a fraction for the P1 format, so 42.5 becomes 0.425 and
            // shows as 42.5 % with one decimal; a missing reading shows 0.
            checkListItems.Add(new CheckListEntry { Header = (string)"Cpu usage".ToLocalizableText(), Message = (string)new LocalizableText(false, "{0:P1}", new object[] { _monitor.LastCpuUsagePercent.GetValueOrDefault() / 100.0 }) });

            diagnosticCase.Entries = checkListItems;
        }

        protected override NamedByteDataCollection GetPersistentDataInternal()
        {
            var logData = _monitor.GetLogAsNamedByteData();
            // With no log the result is null, not an empty collection.
            if (logData == null)
            {
                return null;
            }
            var collection = new NamedByteDataCollection();
            collection.Add(logData);
            return collection;
        }
    }
}
