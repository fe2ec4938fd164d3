using CALREFEN.Common.Data;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
namespace CALREFEN.Common
{
	/// <summary>
	/// COM-visible spectral data with one or two dimensions.
	/// </summary>
	[ComVisible(true)]
    public interface ISpectralArgument
    {
        SpectralArgument Clone();
        /// <summary>
        /// Data holder, where the content is independent and can have different sizes. For two dimenional data, it is a list of rows which can have different sizes. For one dimensional data one row must be used.
        /// </summary>
        [DataMember]
        double[][] Data
        {
            get;
            set;
        }
        /// <summary>
        /// x and y index into Data; the rows may differ in length.
        /// </summary>
        double this[int x, int y]
        {
            get;
            set;
        }
        // One dimensional data only -> take first row, if this approach should be used.
        double this[int x]
        {
            get;
            set;
        }
        double[] GetLine(int rowIndex);
        double GetMaxValue();
        double GetMinValue();
        int[] GetMaxIndex();
        int[] GetMinIndex();
        string ToString();
        /// <summary>
        /// Compares one line of data; the overload allows a tolerance.
        /// </summary>
        bool Equals(SpectralArgument compSpec, int indexLine);
        bool Equals (SpectralArgument compSpec, int indexLine, double tolerance);
    }
}
