namespace CALREFEN.Toolkit.Calculation
{
    using System.Threading.Tasks;

    /// <summary>
    /// Pairs a name with a Task, so queued work can be tracked by name.
    /// </summary>
    public interface IXResultProcessingServiceQueueItem
    {
        string Name { get; }
        Task Task { get; }
    }
}
