namespace CALREFEN.Composables
{
    /// <summary>
    /// Single reads once; Stream keeps delivering scans until reading is stopped.
    /// </summary>
    public enum ReadMode
    {
        Single,
        Stream,
        // Names the programs use for the modes above.
        Read = Single,
        ReadStream = Stream,
        Snapshot = Single,
        Sequence = Stream,
        // Measurements repeated on a timer.
        Timed = 2,
    }
}
