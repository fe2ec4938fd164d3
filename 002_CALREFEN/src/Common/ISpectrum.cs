using System;
using System.Runtime.InteropServices;
using System.Runtime.Serialization;
using System.Xml.Serialization;
using CALREFEN.Common.Data;

namespace CALREFEN.Common
{
	/// <summary>
	/// ComVisible. Members that restate object methods (Equals, GetHashCode, ToString) are
	/// satisfied by the ones every class inherits from object.
	/// </summary>
	[ComVisible(true)]
	public interface ISpectrum
	{
		Guid SourceId { get; set; }

		DateTime TimeStamp { get; set; }

		PropertyCollection MetaData { get; set; }

		/// <summary>
		/// Spectral data contains a wavelength array that corresponds to the data points
		/// that make up the spectrum. Many spectrums share the same wavelength array.
		/// </summary>
		[DataMember]
		[XmlElement(ElementName = "WavelengthArray")]
		SpectralArgument WavelengthArray { get; set; }
		
		/// <summary>
		/// Returns the first wavelength in this spectrum.
		/// </summary>
		double StartWavelength { get; }

		/// <summary>
		/// Returns the last wavelength in this spectrum.
		/// </summary>
		double EndWavelength { get; }

		/// <summary>
		/// Returns true if this spectrum is composed of 2D data that relates to the wavelength array of this spectrum.
		/// </summary>
		bool Is2DArray { get; }

		/// <summary>
		/// Gets the maximum value within this spectrum data.
		/// </summary>
		double Max { get; }

		/// <summary>
		/// Gets the minium value in this spectrum data.
		/// </summary>
		double Min { get; }

		/// <summary>
		/// Gets the number of elements in this spectrum. Note that for a 2D
		/// array, length is the total number of X * Y elements.
		/// </summary>
		int Length { get; }

		bool Equals(Spectrum obj);

		/// <summary>
		/// Same comparison as Equals(Spectrum), with the precision passed as a digit count.
		/// </summary>
		bool Equals(Spectrum obj, int precisionDigits);

		int GetHashCode();

		// For two-dim
		int GetLength(int dimension);

		bool HasSameDimensions(Spectrum spectrum);

		bool HasSameWavelengthArray(Spectrum spectrum);

		/// <summary>
		/// The wavelength indexer takes a double. spectrum[5] binds to the int row indexer, so
		/// spectrum[5.0] is needed for a wavelength.
		/// </summary>
		double this[double wavelength] { get; }

		bool HasValidWavelengthArray();

		/// <summary>
		/// Hands the copy back through an out parameter rather than a return value.
		/// </summary>
		void CopyTo(out Spectrum spectrum);

		bool Equals(object obj);

		void Scale(double factor, double offset);

		void Clear();

		string ToString();

		void ClipLower(double threshold, double clipTo);

		void ClipHigher(double threshold, double clipTo);

		SpectralArgument Clone();

		/// <summary>
		/// Returns a horizonal line of this spectral data.
		/// </summary>
		double[] GetLine(int rowIndex);

		double GetMaxValue();

		double GetMinValue();

		/// <summary>
		/// Returns an array so one- and two-dimensional data share one signature.
		/// </summary>
		int[] GetMaxIndex();

		int[] GetMinIndex();

		string ToString(bool full);

		bool Equals(SpectralArgument compSpec, int indexLine);

		/// <summary>
		/// Allows getting and setting the spectrum data at X Y coordinates.
		/// </summary>
		/// <param name="x">Is associated with frequencies, which are the rows of this matrix.</param>
		/// <param name="y">Is associated with time or the column index.</param>
		double this[int x, int y] { get; set; }

		/// <summary>
		/// Returns the 2D spectrum as a row of data, with index X.
		/// </summary>
		double this[int x] { get; set; }

		/// <summary>
		/// Allows us to pass an array of dimensions to this array to get or set the data located at the dim pos.
		/// </summary>
		double this[int[] xy] { get; set; }

		/// <summary>
		/// Returns the raw spectrum data that may contain one or two dimensions.
		/// </summary>
		[DataMember]
		[ComVisible(false)]
		double[][] Data { get; set; }
	}
}
