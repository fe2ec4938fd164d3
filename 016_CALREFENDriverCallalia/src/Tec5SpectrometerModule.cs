/*
 * Drives one Callalia frame as a spectral module. Initialization turns the frame's hardware info
 * into ranges, ADC limits, pixel count, result rows, a wavelength array and shifted calibration
 * coefficients. Each measurement runs PrepareMeasurement, which copies parameters, switches
 * hardware triggering on or off and sets averaging or a burst count. StartMeasurement follows,
 * then repeated CheckMeasuringAndCreateResult calls that fetch a 1D or 2D spectrum, reverse it if
 * needed and back-date its timestamp. The stream flag, stream counter and last trigger state are
 * shared across these calls. StopMeasurement returns the sensor to untriggered mode and leaves
 * stream mode.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Callalia
{
	[ComposableType(ComposableKind.SpectrometerModule, "CALLALIA Module")]
	public class Tec5SpectrometerModule : SpectralModuleBase
	{

		#region Private variables

		private int _pixels;
		/// <summary>
		/// True from a start in stream mode until StopMeasurement; while set, PrepareMeasurement is
		/// skipped and the counter survives ResetMeasurement.
		/// </summary>
		private bool _isStreamMode;
		/// <summary>
		/// Number of spectra fetched since the last prepare; once it reaches StreamCycleCount in
		/// stream mode, no further results are fetched.
		/// </summary>
		private uint _streamCount;
		/// <summary>
		/// Sensor trigger mode last sent to the frame, so InitSensorMode is only called when it
		/// changes.
		/// </summary>
		private bool _lastWasHardwareTrigger;

		#endregion

		/// <summary>
		/// The first linked frame, or null when none is linked.
		/// </summary>
		private ITec5Frame Frame
		{
			get
			{
				return Frames.FirstOrDefault();
			}
		}

		private bool IsSingleMeasurement { get; set; }

		#region Properties with Attributes

		[ComposableLink(ComposableKind.SpectrometerFrame, new[] { "CALLALIA Frame USB", "CALLALIA Frame PCI", "CALLALIA Frame Ethernet", "CALLALIA Frame USB Legacy", "CALLALIA Frame PCI Legacy" })]
		public IComposableCollection<ITec5Frame> Frames { get; set; }

		[Property("InvertValueOrder", "Invert value order", "Hardware Reference", "InvertValueOrder_Desc", false)]
		public bool InvertValueOrder { get; set; }

		[Property("TriggerEdgeStart", "DigitalInMode.TriggerEdgeStart", "Trigger", "DigitalInMode.TriggerEdgeDescription", Common.Data.TriggerEdge.Raising, SortOrder = 1003, EditorType = EditorType.ComboBox, AvailableValues = new object[] { Common.Data.TriggerEdge.Rising, Common.Data.TriggerEdge.Both })]
		public Common.Data.TriggerEdge StartEdge { get; set; }

		[Property("BurstMode", "Burst mode", "Trigger", "BurstMode_Desc", true, MayAffectOtherProperties = true)]
		public bool UseBurstMode { get; set; }

		[Property("WithCleaning", "With cleaning", "Trigger", "WithCleaning_Desc", false)]
		public bool UseWithCleaning { get; set; }

		[Property("TriggerTimeout", "TriggerTimeout", "Trigger", "TriggerTimeout_Desc", 60000)]
		public long TriggerTimeoutMs { get; set; }

		#endregion

		#region Constructor

		public Tec5SpectrometerModule()
		{
			// External is only a starting entry; PreSubcomponentsInit removes or re-adds it
			// according to the frame.
			_availableTriggerModes = new TriggerModeCollection(new List<TriggerMode>
			{
				TriggerMode.Internal,
				TriggerMode.External
			});

			CalibrationParameter.Add(new Property("Calib_C_Coefficients", typeof(SpectralArgument), new SpectralArgument()));

			CalibrationParameter.Remove("Calib_PixelNumb");
			// Removed and added again so both entries are typed as ushort with a default of 0.
			CalibrationParameter.Add(new Property("Calib_PixelNumb", typeof(ushort), 0));

			CalibrationParameter.Remove("Calib_PhysicalRows");
			CalibrationParameter.Add(new Property("Calib_PhysicalRows", typeof(ushort), 0));
		}

		#endregion

		#region Implementation of IInitializable

		public override void PreSubcomponentsInit()
		{
			_isStreamMode = false;
			IsSingleMeasurement = true;

			bool supportsExternal = Frame?.SupportsHardwareTrigger() ?? false;

			if (!supportsExternal && _availableTriggerModes.Contains(TriggerMode.External))
			{
				_availableTriggerModes.Remove(TriggerMode.External);
			}
			else if (supportsExternal && !_availableTriggerModes.Contains(TriggerMode.External))
			{
				_availableTriggerModes.Add(TriggerMode.External);
			}

			// Legacy frames are refused in a 64-bit process even though the trigger list above has
			// already been adjusted.
			if (Environment.Is64BitProcess && (Frame is LegacyTec5SpectrometerFrameBase))
			{
				throw new NotSupportedException("64 bit programs are not supported for legacy components.");
			}
		}

		private readonly HwInfo _hwInfo = new HwInfo();

		public override bool PostSubcomponentsInit()
		{
			_runtimeState = SpectralModuleRuntimeState.Setup;
			// Every value set below comes from this one hardware query, so the frame must be
			// initialized before this runs.
			Frame.GetHardwareInfo(_hwInfo);
			IntegrationTimeMsWithRange = new IntegrationTime(_hwInfo.IntegMin, _hwInfo.IntegMin, _hwInfo.IntegMax, 0.1);
			AverageWithRange = new Average(_hwInfo.AverageMin, _hwInfo.AverageMin, _hwInfo.AverageMax);
			MeasurementParameter["ADCMax"].Value = _hwInfo.IntensityMax;
			MeasurementParameter["ADCMin"].Value = _hwInfo.IntensityMin;

			_pixels = _hwInfo.Pixels;
			CalibrationParameter["Calib_PixelNumb"].Value = Convert.ToUInt16(_pixels);
			CalibrationParameter["Calib_PhysicalRows"].Value = Convert.ToUInt16(_hwInfo.PhysRows);

			// Decides later whether results are fetched as one row or as a 2D array.
			ResultRows = _hwInfo.BinningRows;

			// Calc wavelength array:
			double[] wl = new double[_pixels];
			// Also sets the inverted-order flag that result reversal depends on.
			EvalWavelengthFromPolynomialFit(_hwInfo.CalibCoeff, wl, true, true, out _invertedWavelengthOrder);
			MeasurementParameter["WavelengthArray"].Value = wl;
			MeasurementParameter["ReversedOrder"].Value = _invertedWavelengthOrder;

			// Calc starting pixel = 1 coeffs:
			double[] newCoeff1 = new double[5];
			// The coefficients shown to the user are the hardware ones shifted by one pixel index;
			// ApplyCalibrationParameters shifts them back.
			CoeffFromStartDiode1To0(_hwInfo.CalibCoeff, newCoeff1);
			CalibrationParameter["Calib_C_Coefficients"].Value = new SpectralArgument(newCoeff1);
			
			if (!base.PostSubcomponentsInit())
			{
				return false;
			}

			// Handle stream mode
			SetStreamAcceleration(TriggerMode);
			_runtimeState = SpectralModuleRuntimeState.Initialized;
			_lastWasHardwareTrigger = false;
			return true;
		}

		#endregion

		#region Help function

		// This function calculates the starting pixel = 0 polynomial coefficients coeff0, 
		// based on the polynomial coefficients of the spectrometer for pixel = 1, coeff1
		private void CoeffFromStartDiode1To0(double[] coeff1, double[] coeff0)
		{
			// Produces the polynomial whose value at x equals the input's value at x+1, with index
			// k holding the coefficient of x^k. For example, {0,1,0,0,0} (value x) becomes
			// {1,1,0,0,0} (value x+1). Both arrays need at least five elements.
			coeff0[4] = coeff1[4];
			coeff0[3] = coeff1[3] + (4 * coeff1[4]);
			coeff0[2] = coeff1[2] + (3 * coeff1[3]) + (6 * coeff1[4]);
			coeff0[1] = coeff1[1] + (2 * coeff1[2]) + (3 * coeff1[3]) + (4 * coeff1[4]);
			coeff0[0] = coeff1[0] + coeff1[1] + coeff1[2] + coeff1[3] + coeff1[4];
		}

		private void SetStreamAcceleration(TriggerMode triggerMode)
		{
			List<ISpectralMeasurementUnit> parentsOfSUnits = new List<ISpectralMeasurementUnit>();
			GetConnectedParentObjectsOfType<ISpectralMeasurementUnit, ISpectralMeasurementUnit>(this, parentsOfSUnits);
			
			// Acceleration is claimed only when burst mode is on and the trigger mode is External.
			parentsOfSUnits.FirstOrDefault().IsStreamModeAcceleratedByHardware = UseBurstMode &&
			                                                                     triggerMode ==
			                                                                     TriggerMode.External;
		}

		private bool IsHardwareTrigger
		{
			get
			{
				// Hardware triggering needs External mode, sample behaviour and a frame that
				// supports it; a missing frame counts as no support.
				if (TriggerMode == TriggerMode.External && OperationBehavior == SpectralOperationBehavior.SampleMeasurementBehaviour)
				{
					return Frame?.SupportsHardwareTrigger() ?? false;
				}
					
				return false;
			}
		}
		
		// This function calculates the starting pixel = 1 polynomial coefficients coeff1, 
		// based on the polynomial coefficients of the spectrometer for pixel = 0, coeff0
		private void CoeffFromStartDiode0To1(double[] coeff1, double[] coeff0)
		{
			// The exact inverse of CoeffFromStartDiode1To0: the result at x equals the input at
			// x-1, so {1,1,0,0,0} turns back into {0,1,0,0,0}.
			coeff0[4] = coeff1[4];
			coeff0[3] = coeff1[3] - (4 * coeff1[4]);
			coeff0[2] = coeff1[2] - (3 * coeff1[3]) + (6 * coeff1[4]);
			coeff0[1] = coeff1[1] - (2 * coeff1[2]) + (3 * coeff1[3]) - (4 * coeff1[4]);
			coeff0[0] = coeff1[0] - coeff1[1] + coeff1[2] - coeff1[3] + coeff1[4];
		}

		#endregion

		#region Implementation of ISpectralMeasurementUnit

		public override void ResetMeasurement(Guid callerIdMu, Guid callerIdParent)
		{
			base.ResetMeasurement(callerIdMu, callerIdParent);
			// A reset during streaming keeps the count, so the cycle limit still holds.
			if (!_isStreamMode)
			{
				_streamCount = 0;
			}
		}

		public override void PrepareMeasurement(Guid callerId, PropertyCollection param)
		{
			if (param == null)
			{
				throw new ArgumentNullException("param".Localize());
			}

			// Before initialization, and during streaming, the call returns silently; only a null
			// param is an error.
			if (!IsInitialized)
			{
				return;
			}

			if (_isStreamMode)
			{
				return;
			}

			// Overwrite parameters:
			if (param != null)
			{
				foreach (Property prop in param)
				{
					// Parameters this module does not know are ignored, and values are cloned so
					// later changes to param do not reach them.
					if (MeasurementParameter.Contains(prop.Name))
					{
						MeasurementParameter[prop.Name].Value = param[prop.Name].Clone().Value;
					}
				}
			}

			// Measurements are single unless reading in stream mode with sample behaviour and a
			// trigger mode other than Trigger or Internal, for example External.
			IsSingleMeasurement = !(ReadMode == ReadMode.Stream && OperationBehavior == SpectralOperationBehavior.SampleMeasurementBehaviour)
				|| TriggerMode == TriggerMode.Trigger
				|| TriggerMode == TriggerMode.Internal;

			bool newHardwareTrigger = IsHardwareTrigger;

			if (_lastWasHardwareTrigger != newHardwareTrigger)
			{
				Frame.InitSensorMode(newHardwareTrigger, StartEdge, UseWithCleaning, UseBurstMode, TriggerTimeoutMs);
				_lastWasHardwareTrigger = newHardwareTrigger;
			}

			_streamCount = 0;

			// configure physical spec unit temporarily for one snapshot:
			if (newHardwareTrigger && UseBurstMode)
			{
				// In burst mode the burst count is passed where the average normally goes, and the
				// average is forced to 1. For example, 10 stream cycles with a BurstMax of 8
				// throws.
				uint burstCount = IsSingleMeasurement ? 1 : StreamCycleCount;
				if (burstCount > _hwInfo.BurstMax || burstCount < 1)
				{
					throw new DataServiceException($"Stream cycle count out of range 1 - {_hwInfo.BurstMax}");
				}

				Frame.SetMeasPara(IntegrationTimeMsWithRange.Value, burstCount);
				AverageWithRange.Value = 1;
			}
			else
			{
				Frame.SetMeasPara(IntegrationTimeMsWithRange.Value, AverageWithRange.Value);
			}
		}

		public override void StartMeasurement(Guid callerId)
		{
			if (!IsInitialized)
			{
				throw new NotInitializedException(UniqueID, "StartMeasurement", Name);
			}

			// A second start while streaming just keeps the acquisition running, but a single
			// measurement cannot start while streaming.
			if (_isStreamMode)
			{
				_runtimeState = SpectralModuleRuntimeState.MeasurementInProgress;
				if (IsSingleMeasurement)
				{
					throw new DataServiceException(
						UniqueID,
						"Please stop measurement before",
						Name);
				}
				return;
			}

			// Stream mode starts only for non-single measurements, so a single run ends without
			// StopMeasurement.
			_isStreamMode = !IsSingleMeasurement;
			_runtimeState = SpectralModuleRuntimeState.MeasurementInProgress;
			Frame.ExecuteMeasurement();
		}

		public override void StopMeasurement(Guid callerId)
		{
			// Only a sensor that was switched to hardware triggering is reconfigured back.
			if (_lastWasHardwareTrigger)
			{
				Frame.InitSensorMode(false, StartEdge, UseWithCleaning, UseBurstMode, TriggerTimeoutMs);
				_lastWasHardwareTrigger = false;
			}
			_runtimeState = SpectralModuleRuntimeState.Initialized;
			_isStreamMode = false;
		}

		public override void CheckMeasuringAndCreateResult(Guid callerId)
		{
			// check state first
			if (_runtimeState == SpectralModuleRuntimeState.NotInitialized
				|| _runtimeState == SpectralModuleRuntimeState.Initialized)
			{
				throw new DataServiceException(UniqueID, "No measurement running.", Name);
			}

			// A ready result is kept until a new start changes the state, so repeated calls do not
			// fetch again.
			if (_runtimeState == SpectralModuleRuntimeState.MeasurementReady)
			{
				return;
			}

			if (!IsSingleMeasurement && StreamCycleCount > 0
				&& _streamCount >= StreamCycleCount)
			{
				return;
			}

			// If the frame has no data yet, nothing changes and the caller can poll again.
			if (ResultRows == 1)
			{
				double[] data = new double[_pixels];
				DateTime measurementTriggered;

				if (Frame.GetResult(data, out measurementTriggered, UseLocalTime))
				{
					_streamCount++;
					SpectraMeasured++;

					// Reverses only when exactly one of the user's inversion setting and the
					// wavelength-order flag is set.
					if (InvertValueOrder ^ _invertedWavelengthOrder)
					{
						Array.Reverse(data);
					}

					// The timestamp is moved back by the total exposure, for example 10 ms times 5
					// averages gives 50 ms earlier; in burst mode the average is 1.
					_result = new Spectrum(new SpectralArgument(data), WavelengthArray, measurementTriggered
						.AddMilliseconds(-IntegrationTimeMsWithRange.Value * AverageWithRange.Value));
					WriteRawSpectrum();
					_runtimeState = SpectralModuleRuntimeState.MeasurementReady;
				}
			}
			else
			{
				double[,] data = new double[ResultRows, _pixels];
				DateTime measurementTriggered;

				if (Frame.GetResult(data, out measurementTriggered, UseLocalTime))
				{
					_streamCount++;
					SpectraMeasured++;

					if (InvertValueOrder ^ _invertedWavelengthOrder)
					{
						Reverse2DimArray(data);
					}

					_result = new Spectrum(new SpectralArgument(data), WavelengthArray, measurementTriggered
						.AddMilliseconds(-IntegrationTimeMsWithRange.Value * AverageWithRange.Value));
					WriteRawSpectrum();
					_runtimeState = SpectralModuleRuntimeState.MeasurementReady;
				}
			}
		}

		/// <summary>
		/// Reverses each row in place. A row of 5 swaps columns 0 and 4, then 1 and 3, then swaps
		/// the middle column with itself; a row of 4 swaps 0 and 3, then 1 and 2.
		/// </summary>
		private static void Reverse2DimArray<T>(T[,] theArray)
		{
			for (int y = 0; y <= theArray.GetUpperBound(0); y++)
			{
				for (int x = 0; x <= theArray.GetUpperBound(1) / 2; x++)
				{
					T tempvar = theArray[y, x];
					theArray[y, x] = theArray[y, theArray.GetUpperBound(1) - x];
					theArray[y, theArray.GetUpperBound(1) - x] = tempvar;
				}
			}
		}

		#endregion

		protected override void ApplyCalibrationParameters()
		{
			// Only the first data row of the stored argument is used.
			double[] tempCoeff1 = ((SpectralArgument)CalibrationParameter["Calib_C_Coefficients"].Value).Data[0];

			if (tempCoeff1.IsNullOrEmpty())
			{
				throw new DataServiceException(UniqueID, "Missing calibration coefficients", Name);
			}

			// transform given starting pixel = 1 to starting pixel = 0:
			double[] tempCoeff0 = new double[5];
			// Undoes the shift made at initialization, so the EEPROM gets the hardware form of the
			// coefficients.
			CoeffFromStartDiode0To1(tempCoeff1, tempCoeff0);
			int pixels = Convert.ToInt32(CalibrationParameter["Calib_PixelNumb"].Value);

			Frame.WriteEeprom(
				tempCoeff0,
				pixels,
				-1,
				-1);
		}

		protected override void AdvertiseAndCheckInternal(IComposable composable)
		{
			Tec5SpectrometerModule specModule = composable as Tec5SpectrometerModule;

			if (specModule == null)
			{
				return;
			}

			// Two modules conflict only when they share the same frame and both parent devices are
			// enabled.
			if (Frame != specModule.Frame)
			{
				return;
			}

			if (IsParentDeviceEnabled() && composable.IsParentDeviceEnabled())
			{
				throw new DuplicateObjectException(
					UniqueID, 
					composable.UniqueID, 
					"spectrometer module", 
					Name, 
					composable.Name);
			}
		}

		public override void CheckParameter(PropertyCollection parameter)
		{
			if (!parameter.Contains("TriggerMode"))
			{
				return;
			}

			// Recomputes the acceleration flag for the proposed trigger mode before it is applied.
			TriggerMode triggerMode = (TriggerMode)parameter["TriggerMode"].Value;

			SetStreamAcceleration(triggerMode);
		}

		public override void WriteHardwareInfoToIni(IIniFileWrapper ini, string section)
		{
			// Pixels is still 0 until PostSubcomponentsInit has read the hardware info, so nothing
			// is written before then.
			if (_hwInfo.Pixels == 0)
			{
				return;
			}
			base.WriteHardwareInfoToIni(ini, section);
		}

		public override bool RefreshConfigurationProperties()
		{
			base.RefreshConfigurationProperties();

			List<PropertyAttribute> props = ((IComposable)this).ComposableProperties;
			bool hasExternalTrigger = Frame?.SupportsHardwareTrigger() ?? false;

			ShowConfigurationProperty(props, "TriggerEdgeStart", hasExternalTrigger);
			ShowConfigurationProperty(props, "BurstMode", hasExternalTrigger);
			// Cleaning is offered only when external triggering is available and burst mode is on,
			// which is why BurstMode may affect other properties.
			ShowConfigurationProperty(props, "WithCleaning", hasExternalTrigger && UseBurstMode);
			ShowConfigurationProperty(props, "TriggerTimeout", hasExternalTrigger);

			return true;
		}
	};
}
