namespace CALREFEN.Driver.Data.PositioningSystem
{
    /// <summary>
    ///     The state of the positioning system
    /// </summary>
    public enum PositioningSystemError
    {
        /// <summary>
        ///     Unknown error
        /// </summary>
        Unknown = -1,

        /// <summary>
        ///     No error
        /// </summary>
        None = 0,

        /// <summary>
        ///     Referencing error, i.e. the referencing runs
        ///     in the wrong direction
        /// </summary>
        ReferencingError,

        /// <summary>
        ///     A Software limit has been detected
        /// </summary>
        SoftwareLimitError,

        /// <summary>
        ///     The move was not finished because of configurational reasons.
        ///     This might be the case if the amount of positions to be reached are equal
        ///     to 0
        /// </summary>
        MoveNotFinished,

        /// <summary>
        ///     There are more axis available in PCS than in the path class
        /// </summary>
        PatternAxisMismatch,

        /// <summary>
        /// No pattern was set by the Server
        /// </summary>
        NoPatternSet
    }
}
