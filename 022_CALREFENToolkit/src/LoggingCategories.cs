namespace CALREFEN.Toolkit
{
	/// <summary>
    /// Defined constants inside CALREFEN.Toolkit for the category property of all log statements.
    /// </summary>
    public class LoggingCategories
    {
        /// <summary>
        /// Position calculation.
        /// </summary>
        public const string PositionMerging = "PositionMerging";

		/// <summary>
		/// Clock synchronisation
		/// </summary>
	    public const string EquipmentTimestampSynchronizer = "EquipmentTimestampSynchronizer";

        /// <summary>
        /// These two values contain a space, unlike the other category names; log filters must
        /// match the exact strings.
        /// </summary>
        public const string SequenceExecution = "Sequence Execution";
        public const string SequenceReflection = "Sequence Reflection";
    }
}
