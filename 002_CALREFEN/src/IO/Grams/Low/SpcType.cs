namespace CALREFEN.IO.Grams.Low
{
    ///<summary>
    /// The enumeration is used to hold the 6 possibilities of SPC file structures.
    ///</summary> 
    public enum SpcType : byte
    {
        /// <summary>
        /// Zero is SingleFileEvenlyX, so an unset value reads as a valid single-file layout, not as
        /// illegal.
        /// </summary>
        SingleFileEvenlyX = 0,   // a path leads to a .spc file (even X per scan)
        SingleFileUnevenlyX = 1, // a path leads to a .spc file (uneven X per scan)
        MultiFileEvenlyX = 2,    // a path leads to a particular folder (even X)
        MultiFileUnevenlyCommonXarray = 3, //a path leads to a folder (uneven X)                                                   
        MultiFileUnevenlyUniqueXarrays = 4, //------"""--------
        IllegalFileStructureOrHeader = 5
    }
}
