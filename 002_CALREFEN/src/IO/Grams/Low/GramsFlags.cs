using System;

namespace CALREFEN.IO.Grams.Low
{
    ///<summary>
    /// The enumeration is used to hold bit-mapped flags for the Thermo Galactic GRAMS files.
    ///</summary> 
    [Flags]
    public enum GramsFlags : byte
    {
        /// <summary>
        /// Eight single-bit flags, 1 up to 128, fill the byte exactly, so there is no room for a
        /// ninth.
        /// </summary>
        Tsprec = 1,
        Tcgram = 1 << 1,    // 2
        Tmulti = 1 << 2,    // 4
        Trandm = 1 << 3,    // 8
        Torddr = 1 << 4,    // 16
        Talabs = 1 << 5,    // 32
        Txyxys = 1 << 6,    // 64
        Txvals = 1 << 7     // 128
    }
}
