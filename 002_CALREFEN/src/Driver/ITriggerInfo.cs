namespace CALREFEN.Driver
{
    /// <summary>
    /// Interface for trigger info description
    /// </summary>
    public interface ITriggerInfo
    {
        /// <summary>
        /// Digital inputs before start trigger
        /// </summary>
        ushort? DigInsBeforeMeasurement { get; set; }

        /// <summary>
        /// Digital inputs during measurement
        /// </summary>
        ushort? DigInsChangeDuringMeasurement { get; set; }

        /// <summary>
        /// Digital inputs after stop trigger
        /// </summary>
        ushort? DigInsAfterMeasurement { get; set; }

        /// <summary>
        /// Number of start trigger edges (element per scan block)
        /// </summary>
        uint[] NumberOfStartTriggerEdges { get; set; }

        /// <summary>
        /// Number of stop trigger edges (element per scan block)
        /// </summary>
        uint[] NumberOfStopTriggerEdges { get; set; }
    }
}
