/*
 * Declares the binning choices and the contract of a Callalia spectrometer frame. The spectrometer
 * module drives a frame through hardware info, sensor mode, measurement parameters, acquisition
 * start and result retrieval, and a frame is also composable, uniquely identified and disposable.
 */
using System;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Callalia
{
	public enum BinningModes
	{
		[LocalizedDescriptionAttribute("Default (Number of available binning areas, normally 1)")]
		B_Default = 0,

		[LocalizedDescriptionAttribute("1 (Force one binning area)")]
		B_Full = 1,

		[LocalizedDescriptionAttribute("Number of available physical sensor rows")]
		B_2D = 2
	}

	public interface ITec5Frame : IComposable, IUnique, IDisposable
	{
		bool WriteDigitalOut1(bool setBit);
		bool WriteDigitalOut2(bool setBit);
		bool WriteDigitalOut3(bool setBit);
		bool ReadDigitalIn(bool[] setBits);

		void PrepareFlash(bool doFlash, bool polarity, uint flashNumb, bool endOfScan);

		BinningModes Binning { get; set; }

		bool? CoolingEnabled { get; set; }

		void GetHardwareInfo(HwInfo hwInfo);
		void ExecuteMeasurement();
		/// <summary>
		/// The module uses this overload when more than one result row is configured, with one row
		/// per result row and one column per pixel. A false return means no spectrum was delivered,
		/// and the module then leaves its state unchanged so it can ask again.
		/// </summary>
		bool GetResult(double[,] spec, out DateTime dateTime, bool useLocalTime);
		bool GetResult(double[] spec, out DateTime dateTime, bool useLocalTime);
		void GetPixels(double[] wave);
		void SetMeasPara(double fIntegTimeMs, long nAverage);
		void WriteEeprom(double[] coeffs, long nSensorLength, long nPhysicalRows, long nBinningAreas);
		void InitSensorMode(bool useTrigger, Common.Data.TriggerEdge mode, bool useTriggerWithCleaning, bool useBurstMode, long nTriggerTimeoutMs);
		bool SupportsHardwareTrigger();

		int GetConfiguredPixelNumb();
		void SetConfiguredPixelNumb(long pixelNumb);

		int GetConfiguredPhysicalRows();
		void SetConfiguredPhysicalRows(long rowNumb);

		int GetConfiguredBinningAreas();
		void SetConfiguredBinningAreas(long rowNumb);
	}
}
