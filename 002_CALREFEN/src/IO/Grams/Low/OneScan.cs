using CALREFEN.Common.Data;

namespace CALREFEN.IO.Grams.Low
{
    ///<summary>
    /// The structure is used for turning an individual 1D spectrum (data
    /// subfile in an SRF file) into 1D arrays of X and Y.
    ///</summary>
    struct OneScan
    {
        /// <summary>
        /// X and Y are arrays, so copies of this struct share them. A default instance leaves both
        /// null.
        /// </summary>
        internal double[] X;
        internal double[] Y;
        internal float Z;
        internal string Time;
        internal string Origin;
        internal string Note;
        internal string Xunit;
        internal SpectrumType Normalization;
        internal string Zunit;
        internal double Xmin;
        internal double Xmax;
        internal double Ymin;
        internal double Ymax;
        internal bool Xeven;
        internal string File;
    }
}
