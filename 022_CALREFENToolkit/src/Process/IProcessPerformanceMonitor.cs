using CALREFEN.Common;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Interface;
using CALREFEN.Math.Calculation;

namespace CALREFEN.Toolkit.Process
{
    /// <summary>
    /// Watches memory and CPU usage of the application and the queues of its services.
    /// </summary>
    public interface IProcessPerformanceMonitor : IInitializable, IComposable
    {
        IDiagnosticCaseProvider DiagnosticCaseProvider { get; }

        double? LastCpuUsagePercent { get; }

        long? LastMemoryUsage { get; }

        NamedByteData GetLogAsNamedByteData();

        /// <summary>
        /// Adds the monitored values as outputs of a calculation.
        /// </summary>
        void AddOutputs(OutputResultDefinitionCollection outputs);
    }
}
