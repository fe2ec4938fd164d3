namespace CALREFEN.Toolkit.Calculation
{
    /// <summary>
    /// A named unit of work with an integer priority and a Run method.
    /// </summary>
    public interface IXResultProcessingServiceDispatcherItem
    {
        int Priority { get; }
        string Name { get; }

        void Run();
    }
}
