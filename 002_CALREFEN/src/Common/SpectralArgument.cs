/*
 * Wraps spectral values as a jagged array of rows, where a single spectrum is the one row at index
 * 0. Constructors wrap a one-dimensional array, copy a rectangular two-dimensional array into
 * rows, or adopt a jagged array as is. Min and max searches, element-wise multiplication and
 * division, tolerance comparison, text formatting and the indexers all work on Data directly. The
 * single-index indexer and the double[] conversion read only row 0.
 */
using System;
using System.Text;
using System.Globalization;
using System.Runtime.Serialization;
using System.Runtime.InteropServices;
using System.Linq;

using CALREFEN.Common;
using CALREFEN.Properties;

namespace CALREFEN.Common.Data
{
    [ClassInterface(ClassInterfaceType.None)]
    [Serializable]
    [DataContract()]
    public class SpectralArgument : ISpectralArgument
    {
        /// <summary>
        /// Data is public and settable, so rows may differ in length or be null, although most
        /// members assume non-null rows.
        /// </summary>
        [DataMember()]
        public double[][] Data { get; set; } 

        /// <summary>
        /// Yields one empty row, so GetLineNumb returns 1, not 0.
        /// </summary>
        public SpectralArgument()
            : this(new double[0])
        {
        }

        public SpectralArgument(double[] sensorData)
        {
            // The array reference is stored, not copied, so later changes by the caller show
            // through.
            if (sensorData == null)
                throw new ArgumentNullException("sensorData");

            Data = new double[1][];
            Data[0] = sensorData;
        }
        /// <summary>
        /// Copies each cell into a new row; for example, a 2x3 input becomes two rows of length 3.
        /// </summary>
        public SpectralArgument(double[,] sensorData)
        {
            //number of rows
            var i = sensorData.GetLength(0);
            var tmpJaggArray = new double[i][];
            var j = sensorData.GetLength(1);
            for (var x = 0; x < i; x++)
            {
                var tmpArray = new double[j];
                for (var y = 0; y < j; y++)
                {
                    tmpArray[y] = sensorData[x, y];
                }
                tmpJaggArray[x] = tmpArray;
            }

            Data = tmpJaggArray;
        }

        public SpectralArgument(double[][] sensorData)
        {
            // Adopts the array by reference with no null check. GetLineNumb and ToString tolerate
            // a null Data, but the other members do not.
            Data = sensorData;
        }
        
        public SpectralArgument Clone()
        {
            // Makes a deep copy in which every row gets a new array, so edits to the clone leave
            // this instance unchanged.
            var clone = new SpectralArgument();
            clone.Data = new double[this.Data.Length][];

            for (int i = 0; i < clone.Data.Length; i++)
            {
                clone.Data[i] = new double[this.Data[i].Length];
                this.Data[i].CopyTo(clone.Data[i],0);
            }

            return clone;
        }

        public SpectralArgument ToFloatPrecision()
        {
            // Returns a new instance whose values are rounded through float, so 0.1 becomes
            // 0.100000001490116; this instance is untouched.
            var result = new SpectralArgument(new double[Data.Length][]);
            for (int i = 0; i < Data.Length; i++)
            {

                result.Data[i] = Data[i].Select(d => 
                    {
                        
                        var float1 = (float)d;
                       
                        return (double)float1;
                    }).ToArray();
            }

            return result;
        }

        /// <summary>
        /// Gets the Axis Line Numbers
        /// </summary>
        /// <returns>Line Number</returns>
        public int GetLineNumb()
        {
            // A null Data counts as zero rows.
            return this.Data?.Length ?? 0;
        }

        public double[] GetLine(int rowIndex)
        {
            // Only the upper bound is checked here; a negative index falls through to the array's
            // own IndexOutOfRangeException. The message receives the index, the row count and the
            // length of row 0.
            if (rowIndex >= Data.Length)
                throw new ArgumentOutOfRangeException(String.Format(CultureInfo.CurrentCulture, SpectralResources.ArgumentOutOfRange,rowIndex, Data.GetLength(0), Data.Length > 0 && Data[0] != null ? Data[0].Length : 0));
            return Data[rowIndex];
        }

        public double GetMaxValue()
        {
            // Reads through the int[] indexer, using the row/column pair from GetMaxIndex.
            return this[GetMaxIndex()];
        }

        public double GetMinValue()
        {
            return this[GetMinIndex()];
        }

        public int[] GetMaxIndex()
        {
            // Scans every row, and the strict > keeps the first position of a tied maximum and
            // skips NaN. For example, rows {1,5} and {5,2} give [0,1]. With no values, or none
            // above Double.MinValue, the result stays [0,0].
            double max = Double.MinValue;
            var maxIndex = new int[2];
            for (var i = 0; i < Data.Length; i++)
            {
                for (var j = 0; j < Data[i].Length; j++)
                {
                    var value = Data[i][j];
                    if (value > max)
                    {
                        max = value;
                        maxIndex[0] = i;
                        maxIndex[1] = j;
                    }
                }
            }
            return maxIndex;
        }

        public int[] GetMinIndex()
        {
            // Mirrors GetMaxIndex with a strict <, so the first minimum wins; for example, rows
            // {3,1} and {1,4} give [0,1].
            var min = Double.MaxValue;
            var minIndex = new int[2];
            for (var i = 0; i < Data.Length; i++)
            {
                for (var j = 0; j < Data[i].Length; j++)
                {
                    var value = Data[i][j];
                    if (value < min)
                    {
                        min = value;
                        minIndex[0] = i;
                        minIndex[1] = j;
                    }
                }
            }
            return minIndex;
        }

        public override string ToString()
        {
            return ToString(this, false);
        }

        /// <summary>
        /// Null or empty Data, or an empty single row, gives "[0]". One row gives "min - max
        /// [count]" with two decimals, so {1, 2.5, 3} gives "1.00 - 3.00 [3]". With full set, each
        /// value is listed and padded around the current culture's list separator, as in "1.00 ,
        /// 2.50 , 3.00 [3]". More rows give the row count and row 0's length, both formatted
        /// through F2, as in "[2.00,3.00]".
        /// </summary>
        public static string ToString(SpectralArgument src, bool full)
        {
            var data = src.Data;
            if (data == null)
                return "[0]";
            if (data.GetLength(0) == 0)
                return "[0]";
            if (data.GetLength(0) == 1)
            {
                var array = data[0];
                if (array == null || array.Length == 0) return "[0]";
                if (!full)
                {
                    var output1 = 
                        $"{array.Min():F2} - {array.Max():F2} [{array.Length}]";
                    return output1;
                }

                // The initial capacity is a guess of four characters per value, and the builder
                // grows if needed.
                var output = new StringBuilder(array.Length*4);
                for (var i = 0; i < array.Length; i++)
                {
                    output.Append(array[i].ToString("F2"));
                    if (i == array.Length - 1)
                        output.AppendFormat(" [{0}]", array.Length);
                    else
                        output.AppendFormat(" {0} ", CultureInfo.CurrentCulture.TextInfo.ListSeparator);
                }
                return output.ToString();
            }
            return $"[{data.GetLength(0):F2},{data[0].Length:F2}]";
        }

        public bool Equals(SpectralArgument compSpec, int indexLine)
        {
            // The default tolerance is 0.01.
            return Equals(compSpec, indexLine, 0.01);
        }

        public bool Equals(SpectralArgument compSpec, int indexLine, double tolerance)
        {
            if (compSpec == null)
                return false;

            if (compSpec.Data == null)
                return false;

            // Both instances must have the requested row, or ArgumentOutOfRangeException is
            // thrown. A null argument, null argument Data or a row-length mismatch returns false
            // instead.
            if (Data.Length <= indexLine)
                throw new ArgumentOutOfRangeException("Data Index outside of data array");
            if (compSpec.Data.Length <= indexLine)
                throw new ArgumentOutOfRangeException("Comperation Data Index outside of data array");

            var lineLength = Data[indexLine].Length;
            var compLineLength = compSpec.Data[indexLine].Length;
            if (lineLength == compLineLength)
            {
                for (var i = 0; i < lineLength; i++)
                {
                    // A difference exactly equal to the tolerance passes; with 0.01, values 2.0
                    // and 2.005 match, while 2.0 and 2.02 do not.
                    if (System.Math.Abs(compSpec.Data[indexLine][i] - Data[indexLine][i]) > tolerance)
                    {
                        return false;
                    }
                }

                return true;
            }
            return false;
        }

        public double this[int x, int y]
        {
            // The first index selects the row and the second the column.
            get { return Data[x][y]; }
            set { Data[x][y] = value; }
        }

        public double this[int x]
        {
            // Addresses row 0 only, for the single-spectrum case.
            get { return Data[0][x]; }
            set { Data[0][x] = value; }
        }

        public double this[int[] xy]
        {
            // Expects at least two entries, as returned by GetMaxIndex and GetMinIndex.
            get { return this[xy[0], xy[1]]; }
            set { this[xy[0], xy[1]] = value; }
        }

        public static implicit operator double[](SpectralArgument a)
        {
            // A null instance converts to null; otherwise row 0 is returned by reference.
            return a?.Data[0];
        }

        public static implicit operator double[][](SpectralArgument a)
        {
            return a?.Data;
        }

        public static SpectralArgument operator *(SpectralArgument factor1, SpectralArgument factor2)
        {
            // The row counts, and then each row's length, must match exactly. The result is a new
            // instance; for example, {1,2} * {3,4} gives {3,8}.
            if (factor1.Data.Length != factor2.Data.Length)
                throw new ArgumentOutOfRangeException(String.Format(SpectralResources.SpectralArgumentsMustHaveTheAxactSameLengthsForMultiplicationSize10Size21, factor1.Data.Length, factor2.Data.Length));

            var result = new SpectralArgument(new double[factor1.Data.Length][]);

            for (var i = 0; i < factor1.Data.Length; i++)
            {
                if (factor1.Data[i].Length != factor2.Data[i].Length)
                {
                    throw new ArgumentOutOfRangeException(String.Format(SpectralResources.SpectralArgumentsMustHaveTheAxactSameLengthsForMultiplicationLine2Size10Size21, factor1.Data[i].Length, factor2.Data[i].Length, i));
                }

                var output = new double[factor1.Data[i].Length];
                for (int j = 0; j < output.Length; j++)
                {
                    output[j] = factor1.Data[i][j] * factor2.Data[i][j];
                }

                result.Data[i] = output;
            }

            return result;
        }

        public static SpectralArgument operator /(SpectralArgument divident, SpectralArgument divisor)
        {
            // Uses the same shape rules as multiplication. Division by zero follows double
            // arithmetic, giving infinity or NaN rather than an exception.
            if (divident.Data.Length != divisor.Data.Length)
                throw new ArgumentOutOfRangeException(String.Format(SpectralResources.SpectralArgumentsMustHaveTheAxactSameLengthsForMultiplicationSize10Size21, divident.Data.Length, divisor.Data.Length));

            var result = new SpectralArgument(new double[divident.Data.Length][]);

            for (var i = 0; i < divident.Data.Length; i++)
            {
                if (divident.Data[i].Length != divisor.Data[i].Length)
                {
                    throw new ArgumentOutOfRangeException(
                        $"spectral arguments must have the axact same lengths for multiplication. Line: {i}, Size1:{divident.Data[i].Length} , Size2:{divisor.Data[i].Length}");
                }

                var output = new double[divident.Data[i].Length];
                for (int j = 0; j < output.Length; j++)
                {
                    output[j] = divident.Data[i][j] / divisor.Data[i][j];
                }

                result.Data[i] = output;
            }

            return result;
        }

        /// <summary>
        /// Performs the same row copy as the two-dimensional constructor and is available to
        /// derived classes.
        /// </summary>
        protected static double[][] Jagg(double[,] _in)
        {
            //number of rows
            var i = _in.GetLength(0);
            var tmpOutput = new double[i][];
            var j = _in.GetLength(1);
            for (var x = 0; x < i; x++)
            {
                var tmpArray = new double[j];
                for (var y = 0; y < j; y++)
                {
                    tmpArray[y] = _in[x, y];
                }
                tmpOutput[x] = tmpArray;
            }
            return tmpOutput;
        }

        protected static double[,] UnJagg(double[][] _in)
        {
            // The width comes from row 0. Shorter later rows leave zeros, a longer row throws
            // IndexOutOfRangeException, and an empty outer array throws at _in[0].
            var tmpOutput = new double[_in.Length, _in[0].Length];

            for (var i = 0; i < _in.Length; i++)
            {
                for (var j = 0; j < _in[i].Length; j++)
                {
                    tmpOutput[i, j] = _in[i][j];
                }
            }

            return tmpOutput;
        }
    }
}
