namespace Ionic.Zlib
{
    /// <summary>
    ///   An enum to specify the direction of the codec.
    /// </summary>
    public enum CompressionMode
    {
        /// <summary>
        /// Used to specify that the codec should compress the input it is given.
        /// </summary>
        Compress= 0,

        /// <summary>
        /// Used to specify that the codec should decompress the input it is given.
        /// </summary>
        Decompress = 1,
    }

    /// <summary>
    /// NeedMore is 0, so a freshly defaulted state reads as an unfinished block.
    /// </summary>
    enum BlockState
    {
        NeedMore = 0,       // block not completed, need more input or more output
        BlockDone,          // block flush performed
        FinishStarted,      // finish started, need only more output at next deflate
        FinishDone          // finish done, accept no more input or output
    };


    /// <summary>
    /// The implicit values are Store 0, Fast 1 and Slow 2. Store is therefore the default.
    /// </summary>
    enum DeflateFlavor
    {
        Store,
        Fast,
        Slow
    }

    /// <summary>
    /// The flush operation to perform.
    /// </summary>
    public enum FlushType
    {
        /// <summary>No flush at all.</summary>
        None = 0,

        /// <summary>Closes the current block, but doesn't flush it to
        /// the output.
        /// </summary>
        Partial,

        /// <summary>
        /// All pending output is flushed to the output buffer and the output is
        /// aligned on a byte boundary.
        /// </summary>
        Sync,

        /// <summary>
        /// All output is flushed, as with <c>FlushType.Sync</c>, and the compression
        /// state is reset.
        /// </summary>
        Full,

        /// <summary>Signals the end of the compression/decompression stream.</summary>
        Finish,
    }

    /// <summary>
    ///   The compression strategy to use.
    /// </summary>
    public enum CompressionStrategy
    {
        /// <summary>
        /// The <c>Default</c> strategy.
        /// </summary>
        Default = 0,

        /// <summary>
        /// Use the <c>Filtered</c> strategy when the data are produced by
        /// a filter or predictor.
        /// </summary>
        Filtered = 1,

        /// <summary>
        /// Using <c>HuffmanOnly</c> will force the compressor to do Huffman encoding only,
        /// with no string matching.
        /// </summary>
        HuffmanOnly = 2,
    }

    /// <summary>
    /// None of the values is 0, so default(ZlibStreamFlavor) matches no named member.
    /// </summary>
    enum ZlibStreamFlavor { ZLIB = 1950, DEFLATE = 1951, GZIP = 1952 }
}
