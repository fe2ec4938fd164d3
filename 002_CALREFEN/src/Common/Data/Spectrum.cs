using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Xml.Serialization;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Reflection;
using CALREFEN.Common.Utility;

namespace CALREFEN.Common.Data
{
    using Math = System.Math;

    [Serializable]
    [System.Runtime.Serialization.DataContract]
    [System.Runtime.Serialization.KnownType(typeof(SpectrumInformation))]
    [ReflectionKnownType(typeof(SpectrumInformation))]
    public class Spectrum : SpectralArgument, ICloneable<Spectrum>, System.ICloneable, ITimestamp
    {
        #region Constants/Fields

        public const uint BinaryFileVersion = 1;
        private SpectralRange? _spectralRange;

        #endregion Constants/Fields

        #region C'Tors

        public Spectrum()
            : this((double[])null, (double[])null)
        {
        }

        public Spectrum(double[] spectrum, double[] wavelengths)
            : this(spectrum, wavelengths, CalrefenDateTime.Now)
        {
        }

        public Spectrum(double[] spectrum, double[] wavelengths, DateTime timeStamp)
            : this(spectrum, wavelengths != null ? new SpectralArgument(wavelengths) : null, timeStamp)
        {
        }

        /// <summary>
        /// A null spectrum becomes an empty array here, unlike the jagged overloads, which produce
        /// a null row.
        /// </summary>
        public Spectrum(double[] spectrum, SpectralArgument wavelengths, DateTime timeStamp)
            : this(new SpectralArgument(spectrum ?? new double[0]), wavelengths, timeStamp)
        {
        }

        public Spectrum(double[,] spectrum, double[] wavelengths)
            : this(Jagg(spectrum), wavelengths)
        {
        }

        public Spectrum(double[][] spectrum, double[] wavelengths)
            : this(spectrum, wavelengths, CalrefenDateTime.Now)
        {
        }

        /// <summary>
        /// A null spectrum becomes one null row, so Data.Length is 1 but Data[0] is null. Length,
        /// the indexer and the value loops then throw.
        /// </summary>
        public Spectrum(double[][] spectrum, double[] wavelengths, DateTime timeStamp)
            : this(new SpectralArgument(spectrum ?? new double[1][]), wavelengths != null ? new SpectralArgument(wavelengths) : null, timeStamp)
        {
        }

        public Spectrum(double[][] spectrum, double[][] wavelengths)
            : this(spectrum, wavelengths, CalrefenDateTime.Now)
        {
        }

        public Spectrum(double[][] spectrum, double[][] wavelengths, DateTime timeStamp)
            : this(new SpectralArgument(spectrum ?? new double[1][]), wavelengths != null ? new SpectralArgument(wavelengths) : null, timeStamp)
        {
        }

        /// <summary>
        /// Unlike the other convenience constructors, this one stamps with UtcNow rather than Now.
        /// </summary>
        public Spectrum(SpectralArgument spectralData, double[] wavelengths)
            : this(spectralData, wavelengths, CalrefenDateTime.UtcNow)
        {
        }
        public Spectrum(SpectralArgument spectralData, double[] wavelengths, DateTime timeStamp)
            : this(spectralData, wavelengths != null ? new SpectralArgument(wavelengths) : null, timeStamp)
        {
        }
        public Spectrum(SpectralArgument spectralData, SpectralArgument lambda)
            : this(spectralData, lambda, CalrefenDateTime.Now)
        {
        }
        /// <summary>
        /// The row arrays of spectralData are taken over, not copied. Type always starts as Unknown
        /// and ExtendedInfo is always created from timeStamp.
        /// </summary>
        public Spectrum(SpectralArgument spectralData, SpectralArgument lambda, DateTime timeStamp)
        {
            Data = spectralData.Data;
            WavelengthArray = lambda;

            Type = SpectrumType.Unknown;
            ExtendedInfo = new SpectrumInformation(timeStamp);
        }

        #endregion C'Tors

        #region Properties

        /// <summary>
        /// Extended information about the spectrum.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public SpectrumInformation ExtendedInfo { get; set; }

        /// <summary>
        /// The spectral range of the spectrum.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public SpectralRange SpectralRange
        {
            // Without an explicitly set range, a range is derived from the wavelengths on every
            // read. A null WavelengthArray is passed to the extension method as it is.
            get => _spectralRange ?? WavelengthArray.FromSpectrum();
            set => _spectralRange = value;
        }

        /// <summary>
        /// Timestamp of the spectrum.
        /// <remarks>Should be UTC!</remarks>
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        [XmlIgnore]
        public DateTime TimeStamp
        {
            // Without ExtendedInfo the timestamp reads as the minimum UTC value, and writes are
            // silently dropped.
            get => ExtendedInfo?.TimeStamp ?? CalrefenDateTime.MinValueUtc;
            set
            {
                if (ExtendedInfo != null)
                    ExtendedInfo.TimeStamp = value;
            }
        }

        /// <summary>
        /// The current type of the spectrum.
        /// </summary>
        [System.Runtime.Serialization.DataMember]
        public SpectrumType Type { get; set; }

        /// <summary>
        /// The wavelengths of the spectrum.
        /// </summary>
        [System.Runtime.Serialization.DataMember(Name = "Wavelengths")]
        [XmlElement("WavelengthArray")]
        public SpectralArgument WavelengthArray { get; set; }

        /// <summary>
        /// The wavelength of the first data point.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public double StartWavelength => WavelengthArray?.GetLineNumb() > 0 && WavelengthArray.GetLine(0)?.Length > 0 ? WavelengthArray.Data[0][0] : double.NaN;

        /// <summary>
        /// The wavelength of the last data point.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public double EndWavelength
        {
            get
            {
                // The last point of the last line is used, so for 2-D spectra the end can come
                // from a different line than StartWavelength.
                var lineNumb = WavelengthArray?.GetLineNumb() ?? 0;
                if (lineNumb <= 0) return double.NaN;
                var pointsInLastLine = WavelengthArray.GetLine(lineNumb - 1)?.Length ?? 0;
                if (pointsInLastLine <= 0) return double.NaN;
                return WavelengthArray.Data[lineNumb - 1][pointsInLastLine - 1];
            }
        }

        /// <summary>
        /// The smaller one of the start and end wavelength.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public double MinWavelength => Math.Min(StartWavelength, EndWavelength);

        /// <summary>
        /// The greater one of the start and end wavelength.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public double MaxWavelength => Math.Max(StartWavelength, EndWavelength);

        /// <summary>
        /// Indicates if this instance represents a 2-dimensional array.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public bool Is2DArray => Data.GetLength(0) > 1;

        /// <summary>
        /// Returns the maximum value of the spectrum (the maximum of all arrays in a 2-dimensional array).
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public double Max => GetMaxValue();

        /// <summary>
        /// Returns the minimum value of the spectrum (the minimum of all arrays in a 2-dimensional array).
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public double Min => GetMinValue();

        /// <summary>
        /// Returns the length of the first data index.
        /// </summary>
        [System.Runtime.Serialization.IgnoreDataMember]
        public int Length => Data[0].Length;

        #endregion Properties

        #region Operators

        public override string ToString()
        {
            if (Data == null)
                return "Empty";

            // The format is built in two steps: {{ and }} keep the placeholders literal for the
            // later string.Format. Placeholders 2 to 4 are only present when WavelengthArray or
            // ExtendedInfo exists.
            string format = $"{{0:HH:mm:ss.fff}} {{1}}{(WavelengthArray == null ? "" : $", {{2:F}} - {{3:F}}")}{(ExtendedInfo == null ? "" : " {4}")}";
            string state;
            if (ExtendedInfo == null)
                state = "Unknown type";
            else
            {
                string localizedState = ExtendedInfo.StatusToLocalizedString();
                state = $"{ExtendedInfo.ExecutionStep.LastExecutionStepAsString().Localize()}, {ExtendedInfo.SourceType.ChannelType().Localize()}{localizedState}";
            }
            // The timestamp is shown in local time. Values are expected to be stored as UTC.
            return string.Format(format, TimeStamp.ToLocalTime(), base.ToString(), (WavelengthArray == null) ? 0 : StartWavelength, (WavelengthArray == null) ? 0 : EndWavelength, state);
        }

        /// <summary>
        /// Returns the length of the spectrum's array at the specified dimension.
        /// </summary>
        /// <param name="dimension">The dimension. (For 1-D spectra use 0)</param>
        public int GetLength(int dimension)
        {
            return Data[dimension].Length;
        }

        /// <summary>
        /// Determines if the specified spectrum has the same dimensions as this spectrum.
        /// </summary>
        /// <param name="spectrum">The spectrum.</param>
        public bool HasSameDimensions(Spectrum spectrum)
        {
            if (Data.Length != spectrum.Data.Length) return false;
            for (int i = 0; i < Data.Length; i++)
            {
                // Assumes that every row in both spectra is non-null.
                if (Data[i].Length != spectrum.Data[i].Length)
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Determines if the specified spectrum has the same wavelength array as this spectrum.
        /// </summary>
        /// <param name="spectrum">The spectrum.</param>
        public bool HasSameWavelengthArray(Spectrum spectrum)
        {
            // Both spectra must have a WavelengthArray with non-null data, otherwise this throws.
            return Compare(spectrum.WavelengthArray.Data, WavelengthArray.Data);
        }

        /// <summary>
        /// Retrieves the data point at the specified x position (relative to index 0).
        /// </summary>
        /// <param name="x">The x position (relative to index 0).</param>
        /// <returns>The data point.</returns>
        /// <remarks>Only works on 1-D spectra.</remarks>
        public double this[int x]
        {
            get => Data[0][x];
            set => Data[0][x] = value;
        }

        /// <summary>
        /// Tests whether the wavelength array is valid.
        /// </summary>
        /// <returns></returns>
        public bool HasValidWavelengthArray()
        {
            if(WavelengthArray?.Data == null)
                return false;

            // A 1-D spectrum checks only wavelength row 0. The check compares only the first and
            // last value, not each neighbouring pair.
            return Is2DArray ? AreWavelengthsValid(WavelengthArray.Data) : AreWavelengthsValid(WavelengthArray.Data[0]);
        }

        public void CopyTo(out Spectrum spectrum)
        {
            // Only the outer array is copied. The row arrays are shared with this spectrum, so
            // writing a value in one changes the other. Type, timestamp and ExtendedInfo keep the
            // defaults of a new Spectrum.
            spectrum = new Spectrum();
            spectrum.WavelengthArray = WavelengthArray?.Clone();
            spectrum.Data = new double[Data.Length][];
            Data.CopyTo(spectrum.Data, 0);
        }

        public bool Equals(Spectrum obj)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;

            // The data is compared within the 0.001 tolerance. Timestamp, Type and ExtendedInfo
            // are not compared here.
            return Compare(obj.Data, Data) && Compare(obj.WavelengthArray.Data, WavelengthArray.Data);
        }

        public bool Equals(Spectrum obj, int precisionDigits)
        {
            if (ReferenceEquals(obj, null)) return false;
            if (ReferenceEquals(this, obj)) return true;

            return Compare(obj.Data, Data, precisionDigits) && Compare(obj.WavelengthArray.Data, WavelengthArray.Data, precisionDigits);
        }

        public override bool Equals(object obj)
        {
            if (obj == null) return false;
            if (ReferenceEquals(this, obj)) return true;
            // An exact type check: a subclass instance never equals a Spectrum through this
            // overload.
            if (obj.GetType() != typeof(Spectrum)) return false;
            return Equals((Spectrum)obj);
        }

        public override int GetHashCode()
        {
            unchecked
            {
                // The hash uses the reference hash codes of Data and WavelengthArray. Equals,
                // however, compares values within a tolerance, so two equal spectra usually get
                // different hashes. Do not use Spectrum as a dictionary key expecting value
                // equality.
                return (Data.GetHashCode() * 397) ^ WavelengthArray.GetHashCode();
            }
        }

        public void Scale(double factor, double offset)
        {
            Scale(Data, factor, offset);
        }

        /// <summary>
        /// Sets all data points to 0.
        /// </summary>
        public void Clear()
        {
            // New zeroed rows replace the old arrays rather than overwriting them. Spectra sharing
            // the old rows, for example through CopyTo, keep their values.
            var buffer = new double[Data.Length][];
            for (int i = 0; i < Data.Length; i++)
            {
                buffer[i] = new double[Data[i].Length];
            }
            Data = buffer;
        }

        /// <summary>
        /// Clips all data points with values below the specified threshold to the specified value.
        /// </summary>
        /// <param name="threshold">The threshold value.</param>
        /// <param name="clipTo">The value everything below the threshold should be clipped to.</param>
        public void ClipLower(double threshold, double clipTo)
        {
            for (int i = 0; i < Data.Length; i++)
            {
                for (int j = 0; j < Data[i].Length; j++)
                {
                    // NaN is never clipped, since every comparison with NaN is false.
                    if (Data[i][j] < threshold)
                        Data[i][j] = clipTo;
                }
            }
        }

        /// <summary>
        /// Clips all data points with values higher than the specified threshold to the specified value.
        /// </summary>
        /// <param name="threshold">The threshold value.</param>
        /// <param name="clipTo">The value everything over the threshold should be clipped to.</param>
        public void ClipHigher(double threshold, double clipTo)
        {
            for (int i = 0; i < Data.Length; i++)
            {
                for (int j = 0; j < Data[i].Length; j++)
                {
                    if (Data[i][j] > threshold)
                        Data[i][j] = clipTo;
                }
            }
        }

        public bool IsAnywhereGreaterThan(Spectrum b, int fromIndex)
        {
            if (ReferenceEquals(b, null)) return false;
            if (Data.Length != b.Data.Length) return false;
            for (int i = 0; i < Data.Length; i++)
                for (int j = 0; j < b.Data[i].Length; j++)
                    if (b.Data[i][j] - Data[i][j + fromIndex] <= -DefaultTolerance)
                        return true;

            return false;
        }

        public bool IsAnywhereGreaterThan(Spectrum b)
        {
            if (ReferenceEquals(b, null)) return false;
            if (Data.Length != b.Data.Length) return false;
            for (int i = 0; i < Data.Length; i++)
            {
                // Rows of different length end the search with false, even if an earlier row
                // already contained a difference.
                if (Data[i].Length != b.Data[i].Length) return false;
                for (int j = 0; j < Data[i].Length; j++)
                    if (b.Data[i][j] - Data[i][j] <= -DefaultTolerance)
                        return true;
            }

            return false;
        }

        public bool IsAnywhereLessThan(Spectrum b, int fromIndex)
        {
            if (ReferenceEquals(b, null)) return false;
            if (Data.Length != b.Data.Length) return false;
            for (int i = 0; i < Data.Length; i++)
                for (int j = 0; j < b.Data[i].Length; j++)
                    if (Data[i][j + fromIndex] - b.Data[i][j] <= -DefaultTolerance)
                        return true;

            return false;
        }

        public bool IsAnywhereLessThan(Spectrum b)
        {
            if (ReferenceEquals(b, null)) return false;
            if (Data.Length != b.Data.Length) return false;
            for (int i = 0; i < Data.Length; i++)
            {
                if (Data[i].Length != b.Data[i].Length) return false;

                for (int j = 0; j < Data[i].Length; j++)
                    if (Data[i][j] - b.Data[i][j] <= -DefaultTolerance)
                        return true;
            }

            return false;
        }

        /// <summary>
        /// This is a public mutable static. Changing it affects every comparison operator and all
        /// IsAnywhere checks process-wide.
        /// </summary>
        public static double DefaultTolerance = 1E-10;

        public static bool operator !=(Spectrum a, Spectrum b)
        {
            return !(a == b);
        }

        public static bool operator ==(Spectrum a, Spectrum b)
        {
            // Unlike Equals, == also compares the timestamps of ExtendedInfo tick for tick. Two
            // spectra that are Equals can therefore still be != each other.
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return ReferenceEquals(a, b);
            // Both spectra need a WavelengthArray, otherwise this line throws. Only null spectra
            // are handled beforehand.
            if (!Compare(a.Data, b.Data) || !Compare(a.WavelengthArray.Data, b.WavelengthArray.Data))
                return false;
            if (ReferenceEquals(a.ExtendedInfo, b.ExtendedInfo)) return true;
            if (a.ExtendedInfo == null || b.ExtendedInfo == null) return false;
            if (a.ExtendedInfo.TimeStamp.Ticks != b.ExtendedInfo.TimeStamp.Ticks)
                return false;
            return true;
        }

        /// <summary>
        /// Defined as the negation of &gt;. Because of this, spectra with different shapes, or a
        /// null operand, satisfy both &lt;= and &gt;=.
        /// </summary>
        public static bool operator <=(Spectrum a, Spectrum b)
        {
            return !(a > b);
        }

        /// <summary>
        /// a &gt; b holds only if every point of a exceeds b by at least DefaultTolerance. Shapes
        /// that differ, or a null operand, give false.
        /// </summary>
        public static bool operator >(Spectrum a, Spectrum b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            if (a.Data.Length != b.Data.Length) return false;
            for (int i = 0; i < a.Data.Length; i++)
            {
                if (a.Data[i].Length != b.Data[i].Length) return false;
                for (int j = 0; j < a.Data[i].Length; j++)
                    if (b.Data[i][j] - a.Data[i][j] > -DefaultTolerance)
                        return false;
            }

            return true;
        }

        /// <summary>
        /// Defined as the negation of &lt;, with the same shape and null behaviour as &lt;=.
        /// </summary>
        public static bool operator >=(Spectrum a, Spectrum b)
        {
            return !(a < b);
        }

        public static bool operator <(Spectrum a, Spectrum b)
        {
            if (ReferenceEquals(a, null) || ReferenceEquals(b, null)) return false;
            if (a.Data.Length != b.Data.Length) return false;
            for (int i = 0; i < a.Data.Length; i++)
            {
                if (a.Data[i].Length != b.Data[i].Length) return false;
                for (int j = 0; j < a.Data[i].Length; j++)
                    if (a.Data[i][j] - b.Data[i][j] > -DefaultTolerance)
                        return false;
            }

            return true;
        }

        /// <summary>
        /// Only the first row is returned, and it is the live array, not a copy.
        /// </summary>
        public static implicit operator double[](Spectrum a) => a.Data[0];

        public static implicit operator double[][](Spectrum a) => a.Data;

        public static Spectrum operator +(Spectrum a, Spectrum b)
        {
            // Both operands must share dimensions and wavelengths within 0.001. The result is a
            // clone of a, so its timestamp and ExtendedInfo come from a.
            if (!a.HasSameDimensions(b) || !a.HasSameWavelengthArray(b))
                throw new System.ArgumentException("Cannot add spectra with different dimensions or wavelength arrays.");
            var s = a.Clone();
            Add(s.Data, b.Data);
            return s;
        }

        /// <summary>
        /// Adds a constant value to each value of this spectrum.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static Spectrum operator +(Spectrum a, double b)
        {
            var s = a.Clone();
            s.Scale(1, b);
            return s;
        }

        public static Spectrum operator +(double a, Spectrum b)
        {
            var s = b.Clone();
            s.Scale(1, a);
            return s;
        }

        public static Spectrum operator -(Spectrum a, Spectrum b)
        {
            if (!a.HasSameDimensions(b) || !a.HasSameWavelengthArray(b))
                throw new System.ArgumentException("Cannot substract spectra with different dimensions or wavelength arrays.");
            var s = a.Clone();
            Sub(s.Data, b.Data);
            return s;
        }

        /// <summary>
        /// Subtracts a constant value from each value of this spectrum.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static Spectrum operator -(Spectrum a, double b)
        {
            var s = a.Clone();
            s.Scale(1, -b);
            return s;
        }

        public static Spectrum operator -(double a, Spectrum b)
        {
            var s = b.Clone();
            // Computes a - value as value * -1 + a. For a = 10 and a value of 3, the result is 7.
            s.Scale(-1, a);
            return s;
        }

        public static Spectrum operator *(Spectrum a, Spectrum b)
        {
            if (!a.HasSameDimensions(b) || !a.HasSameWavelengthArray(b))
                throw new System.ArgumentException("Cannot multiply spectra with different dimensions or wavelength arrays.");
            var s = a.Clone();
            Mul(s.Data, b.Data);
            return s;
        }

        /// <summary>
        /// Multiplies each value of this spectrum with a constant value.
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static Spectrum operator *(Spectrum a, double b)
        {
            var s = a.Clone();
            s.Scale(b, 0);
            return s;
        }

        public static Spectrum operator *(double a, Spectrum b)
        {
            var s = b.Clone();
            s.Scale(a, 0);
            return s;
        }

        public static Spectrum operator /(Spectrum a, Spectrum b)
        {
            if (!a.HasSameDimensions(b) || !a.HasSameWavelengthArray(b))
                throw new System.ArgumentException("Cannot multiply spectra with different dimensions or wavelength arrays.");
            var s = a.Clone();
            Div(s.Data, b.Data);
            return s;
        }

        /// <summary>
        /// Divides each value of this spectrum by a constant value (scales up spectra).
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static Spectrum operator /(Spectrum a, double b)
        {
            var s = a.Clone();
            // Division is done as multiplication by 1/b, so b = 0 produces infinities instead of
            // an exception.
            s.Scale(1 / b, 0);
            return s;
        }

        /// <summary>
        /// Divides a constant value by each value of this spectrum (scales down spectra).
        /// </summary>
        /// <param name="a"></param>
        /// <param name="b"></param>
        /// <returns></returns>
        public static Spectrum operator /(double a, Spectrum b)
        {
            // The spectrum is the divisor here. Data points of zero give infinity, or NaN if a is
            // also zero, and no exception is thrown.
            var s = b.Clone();
            var data = s.Data;
            for (int i = 0, iMax = data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = data[i].Length; j < jMax; j++)
                {
                    data[i][j] = a / data[i][j];
                }
            }

            return s;
        }

        /// <summary>
        /// Subtract a value range from this spectrum, starting at the specified index.
        /// </summary>
        /// <param name="r">The spectrum</param>
        /// <param name="yFromIndexInclusive">The index of the first value to be substracted from index 0 of this spectrum.</param>
        /// <param name="yToIndexInclusive">The index of the last value to be substracted from the last index of this spectrum.</param>
        public void SubtractRange(Spectrum r, int yFromIndexInclusive, int yToIndexInclusive)
        {
            for (int i = 0; i < Data.Length; i++)
            {
                for (int j = yFromIndexInclusive; j <= yToIndexInclusive; j++)
                {
                    // Row index j of r lands at j - yFromIndexInclusive in this spectrum. For the
                    // range 3 to 5, r[3..5] is subtracted from this[0..2]. Both ranges must lie
                    // within their arrays.
                    Data[i][j - yFromIndexInclusive] -= r.Data[i][j];
                }
            }
        }

        #endregion Operators

        #region Methods

        protected static bool AreWavelengthsValid(double[] wavelengths)
        {
            if (wavelengths == null || wavelengths.Length == 0)
                return false;

            // Check if wavelengths are in ascending order, if enough are present.
            if ((wavelengths.Length >= 2) && (wavelengths[0] > wavelengths[wavelengths.Length - 1]))
                return false;

            return true;
        }

        protected static bool AreWavelengthsValid(double[][] wavelengths)
        {
            // Check if wavelengths are in ascending order, if enough are present.
            for (int index = 0; index < wavelengths.Length; index++)
            {
                if ((wavelengths[index].Length >= 2) && (wavelengths[index][0] > wavelengths[index][wavelengths[index].Length - 1]))
                    return false;
            }

            return true;
        }

        /// <summary>
        /// Compares the data of two double-arrayed arrays.
        /// If applicable, data is actually rounded to the provided precision.
        /// </summary>
        /// <param name="a">First array.</param>
        /// <param name="b">Second array.</param>
        /// <param name="precisionDigits">The number of decimal precision digits to be used.</param>
        /// <returns>True if all arrays match completely with respect to the precision, false otherwise.</returns>
        public static bool Compare(double[][] a, double[][] b, int precisionDigits)
        {
            // Both arrays and all their rows must be non-null. A null row throws instead of
            // returning false.
            if (a.Length != b.Length) return false;
            for (var i = 0; i < a.Length; i++)
            {
                if (a[i].Length != b[i].Length) return false;
                for (var j = 0; j < a[i].Length; j++)
                {
                    // The difference is rounded to precisionDigits and then compared with
                    // 10^-precisionDigits. With 2 digits, 0.013 rounds to 0.01, which is not
                    // greater than 0.01, so the values are treated as equal. The effective
                    // tolerance is therefore about one unit in the last digit, not half a unit.
                    if (Math.Abs(Math.Round(a[i][j] - b[i][j], precisionDigits)) > Math.Pow(10, -precisionDigits)) return false;
                }
            }
            return true;
        }

        /// <summary>
        /// Compares the data of two double-arrayed arrays.
        /// Values are considered equal if they differ by no more than 0.001.
        /// </summary>
        /// <param name="a">First array.</param>
        /// <param name="b">Second array.</param>
        /// <returns>True if all arrays match within the tolerance, false otherwise.</returns>
        public static bool Compare(double[][] a, double[][] b)
        {
            if (a.Length != b.Length) return false;
            for (var i = 0; i < a.Length; i++)
            {
                if (a[i].Length != b[i].Length) return false;
                for (var j = 0; j < a[i].Length; j++)
                {
                    // A fixed absolute tolerance of 0.001 is used, whatever the size of the
                    // values. It is applied to data and wavelengths alike, and also by ==, Equals
                    // and the arithmetic checks.
                    if (Math.Abs(a[i][j] - b[i][j]) > 0.001) return false;
                }
            }
            return true;
        }

        protected static void Add(double[][] a, double[][] b)
        {
            for (int i = 0; i < a.Length; i++)
                for (int j = 0; j < a[i].Length; j++)
                    a[i][j] += b[i][j];
        }

        protected static void Sub(double[][] a, double[][] b)
        {
            for (int i = 0; i < a.Length; i++)
                for (int j = 0; j < a[i].Length; j++)
                    a[i][j] -= b[i][j];
        }

        protected static void Mul(double[][] a, double[][] b)
        {
            for (int i = 0; i < a.Length; i++)
                for (int j = 0; j < a[i].Length; j++)
                    a[i][j] = a[i][j] * b[i][j];
        }

        protected static void Div(double[][] a, double[][] b)
        {
            for (int i = 0; i < a.Length; i++)
                for (int j = 0; j < a[i].Length; j++)
                    a[i][j] = a[i][j] / b[i][j];
        }

        protected static void Scale(double[][] a, double fac, double offs)
        {
            for (int i = 0; i < a.Length; i++)
                for (int j = 0; j < a[i].Length; j++)
                    a[i][j] = a[i][j] * fac + offs;
        }

        #endregion Methods

        #region Standard Implementations

        public Spectrum Clone()
        {
            // Data and wavelengths are copied through their Clone calls. Type and ExtendedInfo are
            // set afterwards because the constructor always resets them. A null WavelengthArray
            // stays null in the copy.
            return new Spectrum(base.Clone().Data, WavelengthArray?.Clone().Data, TimeStamp)
                { Type = Type, ExtendedInfo = ExtendedInfo?.Clone() };
        }

        object System.ICloneable.Clone()
        {
            return Clone();
        }

        public static Spectrum Load(BinaryReader reader)
        {
            // Only version 1 can be read. The field order below has to match Save exactly:
            // version, type, data, wavelengths, then the ExtendedInfo flag and block.
            var version = reader.ReadUInt32();
            if (version == 1)
            {
                // The parameterless constructor creates an ExtendedInfo with the current time. It
                // is kept when the stream marks ExtendedInfo as absent.
                var spec = new Spectrum
                {
                    Type = (SpectrumType)reader.ReadInt32(),
                    Data = ReadDataArray(reader),
                };
                var wavelengths = ReadDataArray(reader);
                if (wavelengths != null)
                    spec.WavelengthArray = new SpectralArgument(wavelengths);

                var extendedPresent = reader.ReadBoolean();
                if (extendedPresent)
                    spec.ExtendedInfo = SpectrumInformationExtensions.Load(reader);
                return spec;
            }

            throw new InvalidDataException("Unsupported BinaryFileVersion of Spectrum.");
        }

        public void Save(BinaryWriter writer)
        {
            // BinaryFileVersion has to be raised whenever this layout changes, and Load has to be
            // given a matching branch.
            writer.Write(BinaryFileVersion);
            writer.Write((int)Type);
            Write(Data, writer);
            Write(WavelengthArray?.Data, writer);
            var info = ExtendedInfo;
            if (info != null)
            {
                writer.Write(true);
                info.Save(writer);
            }
            else
                writer.Write(false);
        }

        private static double[][] ReadDataArray(BinaryReader reader)
        {
            // -1 marks a null array, and a row length of -1 marks a null row. Any other negative
            // count makes the array allocation throw.
            var linesCount = reader.ReadInt32();
            if (linesCount == -1)
                return null;

            var data = new double[linesCount][];
            for (var j = 0; j < linesCount; j++)
            {
                var length = reader.ReadInt32();
                if (length != -1)
                {
                    var d = new double[length];
                    data[j] = d;
                    for (var i = 0; i < length; i++)
                        d[i] = reader.ReadDouble();
                }
            }

            return data;
        }

        private static void Write(double[][] data, BinaryWriter writer)
        {
            // Writes -1 for a null array or row, which is the marker ReadDataArray expects.
            writer.Write(data?.Length ?? -1);
            if (data != null)
                foreach (var line in data)
                {
                    writer.Write(line?.Length ?? -1);
                    if (line != null)
                        foreach (var value in line)
                            writer.Write(value);
                }
        }

        /// <summary>
        /// Performs some basic internal consistency checks on the spectrum.
        /// </summary>
        public void Validate()
        {
            if (WavelengthArray == null || WavelengthArray.Data == null)
                throw new InvalidDataException("Wavelength array missing.");

            // Unlike AreWavelengthsValid, this requires every line to be strictly increasing.
            // Equal neighbours fail too, while a null line throws a NullReferenceException.
            foreach (var line in WavelengthArray.Data)
            {
                for (var i = 0; i < line.Length - 1; i++)
                    if (line[i + 1] <= line[i])
                        throw new InvalidDataException("Invalid Wavelength array.");
            }
        }

        public void AbsOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Abs(Data[i][j]);
                }
            }
        }

        public void CeilingOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Ceiling(Data[i][j]);
                }
            }
        }

        public void FloorOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Floor(Data[i][j]);
                }
            }
        }

        public void MaxOnValues(double x)
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    // This raises values to at least x, acting as a lower bound. MinOnValues below
                    // acts as an upper bound.
                    Data[i][j] = Math.Max(Data[i][j], x);
                }
            }
        }

        public void MinOnValues(double x)
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Min(Data[i][j], x);
                }
            }
        }

        public void RoundOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Round(Data[i][j]);
                }
            }
        }

        public void RoundOnValues(int digits)
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Round(Data[i][j], digits);
                }
            }
        }

        public void ExpOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Exp(Data[i][j]);
                }
            }
        }

        public void LogOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    // Zero gives negative infinity and negative values give NaN. No clamping is
                    // done, unlike in ComputeAbsorbance.
                    Data[i][j] = Math.Log(Data[i][j]);
                }
            }
        }

        public void LogOnValues(double newBase)
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Log(Data[i][j], newBase);
                }
            }
        }

        public void Log10OnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Log10(Data[i][j]);
                }
            }
        }

        public void PowOnValues(double y)
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Pow(Data[i][j], y);
                }
            }
        }

        public void SqrtOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Sqrt(Data[i][j]);
                }
            }
        }

        public void SinOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Sin(Data[i][j]);
                }
            }
        }

        public void CosOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Cos(Data[i][j]);
                }
            }
        }

        public void TanOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Tan(Data[i][j]);
                }
            }
        }

        public void AsinOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    // Values outside -1 to 1 give NaN, and Acos behaves the same way.
                    Data[i][j] = Math.Asin(Data[i][j]);
                }
            }
        }

        public void AcosOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Acos(Data[i][j]);
                }
            }
        }

        public void AtanOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Atan(Data[i][j]);
                }
            }
        }

        public void SinhOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Sinh(Data[i][j]);
                }
            }
        }

        public void CoshOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Cosh(Data[i][j]);
                }
            }
        }

        public void TanhOnValues()
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    Data[i][j] = Math.Tanh(Data[i][j]);
                }
            }
        }

        #region Spectrum type conversion

        /// <summary>
        /// Checks whether a spectrum's values can be converted to the other type including all steps (<see cref="SpectrumExtensions.GetPossibleConversionTargetTypes(SpectrumType)"/>).
        /// </summary>
        /// <param name="targetType"></param>
        /// <returns>True if the conversion can be performed, false otherwise.</returns>
        /// <exception cref="ArgumentException">Is thrown when the spectrum has a non-re-convertible SpectrumType.</exception>
        public bool CanConvertValuesTo(SpectrumType targetType)
        {
            // If the requested conversion is identity, return - spectrum is already in requested unit.
            if (Type == targetType) return true;

            // This table has to match the switch in TryConvertValuesTo. If a case is added in one
            // place but not the other, CanConvertValuesTo and the actual conversion will disagree.
            switch (Type)
            {
                case SpectrumType.T:
                    return targetType == SpectrumType.TPercent || targetType == SpectrumType.Absorbance;
                case SpectrumType.R:
                    return targetType == SpectrumType.RPercent || targetType == SpectrumType.Log1R;
                case SpectrumType.Absorbance:
                    return targetType == SpectrumType.T || targetType == SpectrumType.TPercent;
                case SpectrumType.Log1R:
                    return targetType == SpectrumType.R || targetType == SpectrumType.RPercent;
                case SpectrumType.Emission:
                    return targetType == SpectrumType.Energy;
                case SpectrumType.TPercent:
                    return targetType == SpectrumType.T || targetType == SpectrumType.Absorbance;
                case SpectrumType.RPercent:
                    return targetType == SpectrumType.R || targetType == SpectrumType.Log1R;
                case SpectrumType.Energy:
                    return targetType == SpectrumType.Emission;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Converts the spectrum's values to the other type, if this is allowed (<see cref="SpectrumExtensions.GetPossibleConversionTargetTypes(SpectrumType)"/>).
        /// </summary>
        /// <param name="targetType"></param>
        /// <exception cref="LocalizableException">Is thrown when the spectrum has a non-re-convertible SpectrumType
        /// or the type cannot be converted to the desired target type.</exception>
        public void ConvertValuesTo(SpectrumType targetType)
        {
            if (!TryConvertValuesTo(targetType))
            {
                throw new LocalizableException("Cannot convert spectrum's values of type '{0}' to type '{1}'.",
                    Type.ToDescription(), targetType.ToDescription());
            }
        }

        /// <summary>
        /// Converts the spectrum's values to the other type, if this is allowed (<see cref="SpectrumExtensions.GetPossibleConversionTargetTypes(SpectrumType)"/>).
        /// </summary>
        /// <param name="targetType"></param>
        /// <returns>True if the conversion can be performed, false otherwise.</returns>
        /// <exception cref="ArgumentException">Is thrown when the spectrum has a non-re-convertible SpectrumType.</exception>
        public bool TryConvertValuesTo(SpectrumType targetType)
        {
            // If the requested conversion is identity, return - spectrum is already in requested unit.
            if (Type == targetType) return true;

            // Type changes only when a branch runs a conversion. Unsupported pairs leave both the
            // values and Type untouched.
            bool success = true;

            // Get the required data array conversion.
            switch (Type)
            {
                case SpectrumType.T:
                    switch (targetType)
                    {
                        case SpectrumType.TPercent:
                            Scale(100, 0);
                            break;
                        case SpectrumType.Absorbance:
                            // Transmission values are expected as fractions here, with 1.0 giving
                            // 0. Values of zero or below become 8 inside ComputeAbsorbance.
                            ComputeAbsorbance(0);
                            break;
                        default:
                            success = false;
                            break;
                    }
                    break;

                case SpectrumType.R:
                    switch (targetType)
                    {
                        case SpectrumType.RPercent:
                            Scale(100, 0);
                            break;
                        case SpectrumType.Log1R:
                            // Remission uses the same logarithmic formula as absorbance, applied
                            // to reflective data.
                            ComputeAbsorbance(0);
                            break;
                        default:
                            success = false;
                            break;
                    }
                    break;

                case SpectrumType.Absorbance:
                    switch (targetType)
                    {
                        case SpectrumType.T:
                            NormalizeFromAbsorbance(0);
                            break;
                        case SpectrumType.TPercent:
                            // The -2 offset is passed straight to NormalizeFromAbsorbance, where
                            // it shifts the exponent by +2, so this inverts ComputeAbsorbance(-2).
                            NormalizeFromAbsorbance(-2);
                            break;
                        default:
                            success = false;
                            break;
                    }
                    break;

                case SpectrumType.Log1R:
                    switch (targetType)
                    {
                        case SpectrumType.R:
                            NormalizeFromAbsorbance(0);
                            break;
                        case SpectrumType.RPercent:
                            NormalizeFromAbsorbance(-2);
                            break;
                        default:
                            success = false;
                            break;
                    }
                    break;

                case SpectrumType.Emission:
                    if (targetType == SpectrumType.Energy)
                    {
                        // Intensity is handled as Fluorescence times 100, like the other percent
                        // pairs. Intensity to Fluorescence reverses it by dividing by 100.
                        Scale(100, 0);
                    }
                    else
                    {
                        success = false;
                    }

                    break;

                case SpectrumType.TPercent:
                    switch (targetType)
                    {
                        case SpectrumType.T:
                            Scale(1.0 / 100, 0);
                            break;
                        case SpectrumType.Absorbance:
                            ComputeAbsorbance(-2);
                            break;
                        default:
                            success = false;
                            break;
                    }
                    break;

                case SpectrumType.RPercent:
                    switch (targetType)
                    {
                        case SpectrumType.R:
                            Scale(1.0 / 100, 0);
                            break;
                        case SpectrumType.Log1R:
                            ComputeAbsorbance(-2);
                            break;
                        default:
                            success = false;
                            break;
                    }
                    break;

                case SpectrumType.Energy:
                    if (targetType == SpectrumType.Emission)
                    {
                        Scale(1.0 / 100, 0);
                    }
                    else
                    {
                        success = false;
                    }

                    break;

                default:
                    success = false;
                    break;
            }

            if (success)
            {
                // Set the Type.
                Type = targetType;
            }

            return success;
        }

        /// <summary>
        /// Checks whether the values of spectrum can be converted to a spectrometry percent measurement output format.
        /// See <see cref="SpectrumType"/> and its extension methods for more information.
        /// </summary>
        /// <returns>True if the conversion can be performed, false otherwise.</returns>
        public bool CanConvertValuesToPercentType()
        {
            // Percent and normalized types share one set of convertible types.
            // CanConvertValuesToNormalizedType relies on this by calling this method.
            switch (Type)
            {
                case SpectrumType.T:
                case SpectrumType.TPercent:
                case SpectrumType.R:
                case SpectrumType.RPercent:
                case SpectrumType.Energy:
                case SpectrumType.Emission:
                    return true;
                default:
                    return false;
            }
        }

        /// <summary>
        /// Checks whether the values of spectrum can be converted to a spectrometry normalized measurement output format.
        /// See <see cref="SpectrumType"/> and its extension methods for more information.
        /// </summary>
        /// <returns>True if the conversion can be performed, false otherwise.</returns>
        public bool CanConvertValuesToNormalizedType()
        {
            return CanConvertValuesToPercentType();
        }
        /// <summary>
        /// Converts the spectrum's values to a spectrometry percent measurement output format.
        /// <remarks>Also modifies <see cref="Type"/> accordingly.</remarks>
        /// See <see cref="SpectrumType"/> and its extension methods for more information.
        /// </summary>
        /// <exception cref="LocalizableException">Is thrown when the spectrum cannot be converted to the desired type.</exception>
        public void ConvertValuesToPercentType()
        {
            if (!TryConvertValuesToPercentType())
            {
                throw new LocalizableException("No percent type available for spectrum's value's type '{0}'.", Type.ToDescription());
            }
        }

        /// <summary>
        /// Converts the spectrum's values to a spectrometry normalized measurement output format.
        /// <remarks>Also modifies <see cref="Type"/> accordingly.</remarks>
        /// See <see cref="SpectrumType"/> and its extension methods for more information.
        /// </summary>
        /// <exception cref="LocalizableException">Is thrown when the spectrum cannot be converted to the desired type.</exception>
        public void ConvertValuesToNormalizedType()
        {
            if (!TryConvertValuesToNormalizedType())
            {
                // This message mentions a percent type even though the call is for a normalized
                // type.
                throw new LocalizableException("No percent type available for spectrum's value's type '{0}'.", Type.ToDescription());
            }
        }

        /// <summary>
        /// Attempts to convert the spectrum's values to a spectrometry percent measurement output format.
        /// <remarks>Also modifies <see cref="Type"/> accordingly.</remarks>
        /// See <see cref="SpectrumType"/> and its extension methods for more information.
        /// </summary>
        /// <returns>True if the conversion can be performed, false otherwise.</returns>
        public bool TryConvertValuesToPercentType()
        {
            // Types that are already percent return true without changing anything. Every other
            // supported type goes through TryConvertValuesTo, so Type is updated along with the
            // values.
            switch (Type)
            {
                case SpectrumType.TPercent:
                case SpectrumType.RPercent:
                case SpectrumType.Energy:
                    return true;
                case SpectrumType.T:
                    return TryConvertValuesTo(SpectrumType.TPercent);
                case SpectrumType.R:
                    return TryConvertValuesTo(SpectrumType.RPercent);
                case SpectrumType.Emission:
                    return TryConvertValuesTo(SpectrumType.Energy);
                default:
                    return false;
            }
        }
        /// <summary>
        /// Attempts to convert the spectrum's values to a spectrometry normalized measurement output format.
        /// <remarks>Also modifies <see cref="Type"/> accordingly.</remarks>
        /// See <see cref="SpectrumType"/> and its extension methods for more information.
        /// </summary>
        /// <returns>True if the conversion can be performed, false otherwise.</returns>
        public bool TryConvertValuesToNormalizedType()
        {
            switch (Type)
            {
                case SpectrumType.T:
                case SpectrumType.R:
                case SpectrumType.Emission:
                    return true;
                case SpectrumType.TPercent:
                    return TryConvertValuesTo(SpectrumType.T);
                case SpectrumType.RPercent:
                    return TryConvertValuesTo(SpectrumType.R);
                case SpectrumType.Energy:
                    return TryConvertValuesTo(SpectrumType.Emission);
                default:
                    return false;
            }
        }

        /// <summary>
        /// Converts the spectrum's values to the specified spectrometry measurement output format.
        /// <remarks>If the desired values are already present, *this* object is returned. Otherwise a <em>clone</em> is created and modified.</remarks>
        /// See <see cref="SpectrumType"/> and its extension methods for more information.
        /// </summary>
        /// <param name="targetType">The desired target type.</param>
        /// <returns>A spectrum with its values in the desired target type or null (see remarks).</returns>
        public Spectrum WithValuesConvertedTo(SpectrumType targetType)
        {
            // Returns the same instance when no conversion is needed, so callers that modify the
            // result also modify this spectrum. In every other case the result is a clone, and
            // ConvertValuesTo throws if the pair is not supported.
            if (Type == targetType)
            {
                return this;
            }
            Spectrum result = Clone();
            result.ConvertValuesTo(targetType);

            return result;
        }

        /// <summary>
        /// Attempts to convert the spectrum's values to the specified spectrometry measurement output format.
        /// <remarks>If the desired values are already present, *this* object is returned. Otherwise a <em>clone</em> is created and modified.</remarks>
        /// See <see cref="SpectrumType"/> and its extension methods for more information.
        /// </summary>
        /// <param name="targetType">The desired target type.</param>
        /// <returns>A spectrum with its values in the desired target type or null (if conversion is not possible).</returns>
        public Spectrum TryWithValuesConvertedTo(SpectrumType targetType)
        {
            if (Type == targetType)
            {
                return this;
            }
            Spectrum result = Clone();
            bool success = result.TryConvertValuesTo(targetType);

            // Unlike the non-Try version, a conversion that is not supported gives null instead of
            // an exception.
            return success ? result : null;
        }
        /// <summary>
        /// Converts the spectrum's values to a percent measurement output format. The target type depends on <see cref="Type"/>.
        /// <remarks>If the desired values are already present, *this* object is returned. Otherwise a <em>clone</em> is created and modified.</remarks>
        /// See <see cref="SpectrumType"/> and its extension methods for more information.
        /// </summary>
        /// <returns>A spectrum with its values in the desired target type or null (see remarks).</returns>
        public Spectrum WithValuesConvertedToPercentType()
        {
            // Which types count as percent is decided by IsPercentType, which is not the switch in
            // TryConvertValuesToPercentType. If the two disagree, a clone is made and the
            // conversion throws.
            if (Type.IsPercentType())
            {
                return this;
            }
            Spectrum result = Clone();
            result.ConvertValuesToPercentType();

            return result;
        }

        /// <summary>
        /// Attempts to convert the spectrum's values to a percent measurement output format. The target type depends on <see cref="Type"/>.
        /// <remarks>If the desired values are already present, *this* object is returned. Otherwise a <em>clone</em> is created and modified.</remarks>
        /// See <see cref="SpectrumType"/> and its extension methods for more information.
        /// </summary>
        /// <returns>A spectrum with its values in the desired target type or null (if conversion is not possible).</returns>
        public Spectrum TryWithValuesConvertedToPercentType()
        {
            if (Type.IsPercentType())
            {
                return this;
            }
            Spectrum result = Clone();
            bool success = result.TryConvertValuesToPercentType();

            return success ? result : null;
        }

        /// <summary>
        /// Converts the spectrum's values to a normalized measurement output format. The target type depends on <see cref="Type"/>.
        /// <remarks>If the desired values are already present, *this* object is returned. Otherwise a <em>clone</em> is created and modified.</remarks>
        /// See <see cref="SpectrumType"/> and its extension methods for more information.
        /// </summary>
        /// <returns>A spectrum with its values in the desired target type or null (see remarks).</returns>
        public Spectrum WithValuesConvertedToNormalizedType()
        {
            if (Type.IsNormalizedType())
            {
                return this;
            }
            Spectrum result = Clone();
            result.ConvertValuesToNormalizedType();

            return result;
        }

        /// <summary>
        /// Attempts to convert the spectrum's values to a normalized measurement output format. The target type depends on <see cref="Type"/>.
        /// <remarks>If the desired values are already present, *this* object is returned. Otherwise a <em>clone</em> is created and modified.</remarks>
        /// See <see cref="SpectrumType"/> and its extension methods for more information.
        /// </summary>
        /// <returns>A spectrum with its values in the desired target type or null (if conversion is not possible).</returns>
        public Spectrum TryWithValuesConvertedToNormalizedType()
        {
            if (Type.IsNormalizedType())
            {
                return this;
            }
            Spectrum result = Clone();
            bool success = result.TryConvertValuesToNormalizedType();

            return success ? result : null;
        }

        #endregion

        #region Conversion methods

        /// <summary>
        /// Converts linear values to absorbance as -(log10(value) + logScale). logScale is 0 for
        /// fractional input and -2 for percent input, so 50 % gives -(log10(50) - 2) = 0.301, the
        /// same as 0.5 does with logScale 0.
        /// </summary>
        private void ComputeAbsorbance(double logScale)
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    double val = Data[i][j];
                    // A value of zero or below has no logarithm, so it is written as 8, the same
                    // value used for the upper clamp.
                    if (val <= 0)
                    {
                        Data[i][j] = 8;
                    }
                    else
                    {
                        // The result is clamped to the range -10 to 8 and NaN is mapped to 8.
                        // Input of 1e-9 gives 9, which is stored as 8, so the inverse conversion
                        // cannot restore values beyond these limits.
                        double result = -(Math.Log10(val) + logScale);
                        Data[i][j] = double.IsNaN(result) ? 8 : result > 8 ? 8 : 
                            result < -10 ? -10 : result;
                    }
                }
            }
        }

        /// <summary>
        /// Inverse of ComputeAbsorbance: value = 10^(-logScale - absorbance). With logScale -2 an
        /// absorbance of 0.301 gives 50, so the percent path inverts ComputeAbsorbance(-2).
        /// </summary>
        private void NormalizeFromAbsorbance(double logScale)
        {
            // for loop statement makes sure, that Length is only determined once
            // also, this procedure is way faster than using LINQ
            for (int i = 0, iMax = Data.Length; i < iMax; i++)
            {
                for (int j = 0, jMax = Data[i].Length; j < jMax; j++)
                {
                    double val = Data[i][j];
                    Data[i][j] = Math.Pow(10, -logScale - val);
                }
            }
        }

        #endregion Conversion methods

        #endregion
    }
}
