using CALREFEN.Common.Data;

namespace CALREFEN.IO.Grams.Low
{
    ///<summary>
    /// The record structure defines the header preceding the actual 1D spectral data
    /// inside each individual subfile.
    ///</summary> 
    struct SubHeader
    {
        internal byte Subflgs;
        internal int Subexp;
        internal ushort Subindx;
        internal float Subtime;
        internal float Subnext;
        internal float Subnois;
        internal uint Subnpts;
        internal uint Subscan;
        /// <summary>
        /// A const is static, so it takes no space in each SubHeader and is always zero.
        /// </summary>
        internal const uint Subresv = 0x00000000;
    }
}
