namespace CALREFEN.Common.Data
{
    /// <summary>
    /// Interface to select trigger info.
    /// </summary>
    public interface ITriggerInfo
    {
        /// <summary>
        /// Digtial value before measurement during setup (after set done) 
        /// </summary>
        ushort? DigInsBeforeMeasurement { get; set; }
        /// <summary>
        /// Digital value during measurement on any change.
        /// </summary>
        ushort? DigInsChangeDuringMeasurement { get; set; }
        /// <summary>
        /// Digital value after the digital on change timeout to compare.
        /// </summary>
        ushort? DigInsAfterMeasurement { get; set; }
        /// <summary>
        /// Teaching: Number of start trigger edges.
        /// </summary>
        uint[]? NumberOfStartTriggerEdges { get; set; }
        /// <summary>
        /// Teaching: Number of end trigger edges.
        /// </summary>
        uint[]? NumberOfStopTriggerEdges { get; set; }
    }
}
