/*
 * Runs a spectrometer test that measures a white standard with the lamp at two positions and
 * reports how far each net signal deviates from a reference taken at the first position.
 * ExecuteOperations drives the hardware: it sets integration times, takes the reference at
 * position 1, then measures position 6 and position 1 again. CalcResults turns each measurement
 * into percent-deviation spectra, CalcDeviationResults gathers per-position extremes and the
 * overall range, and CalcAndSaveSpectra writes the spectra to files. FillResults copies the values
 * into quality-data entries whose limits TryGetProtocolInitialTestData defines, matched by
 * identifier strings. A retry from SaveResult repeats the whole sequence after OnResetData clears
 * the derived fields.
 */
using System.IO;
using System.Linq;
using System.ComponentModel;

using CALREFEN.Common;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Common.Utility;
using CALREFEN.Driver;
using CALREFEN.Driver.Data;
using CALREFEN.IO;
using CALREFEN.IO.Extensions;

using CALREFEN.Driver.Spectrometer.Centaurus.Devices;

using EvraFen.QualityData;
using EvraFen.QualityData.Data;

using Tool.TestCenter.Core.ConfigData.Attributes;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Core;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Component;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;


namespace Tool.TestCenter.Workflow.SpectralTests;

[TaskName("HL-08.50")]
internal class TcTest_LampSelection : TcTaskRegistrar
{
	#region Test specification parameter

	[TestSpecParam(Name = "Unit", Table = "param", DeveloperTestValue = "%")]
	public string Unit { get; set; }

	/// <summary>
	/// A value of 0 is replaced by 10 averages when the measurement parameters are set. After the
	/// reference measurement this property is overwritten with the average the device reports.
	/// </summary>
	[TestSpecParam(Name = "Average", Table = "param", DeveloperTestValue = "10")]
	public double Average { get; set; }

	/// <summary>
	/// A value of 0 is replaced by 20 seconds before the first wait. WaitForStabilization runs one
	/// loop pass per second, so this is also its number of progress steps.
	/// </summary>
	[TestSpecParam(Name = "StabilizationTime", Table = "param", DeveloperTestValue = "20")]
	public double WaitingTimeSeconds { get; set; }

	/// <summary>
	/// This value and EndWavelength are overwritten with the module's interpolated range once a run
	/// passes its first stabilization wait. Before that they feed only the range text of the
	/// protocol template.
	/// </summary>
	[TestSpecParam(Name = "wl_min", Table = "param", DeveloperTestValue = "950")]
	public double? StartWavelength { get; set; }

	[TestSpecParam(Name = "wl_max", Table = "param", DeveloperTestValue = "1650")]
	public double? EndWavelength { get; set; }

	/// <summary>
	/// Each qv2 name is read twice: once from the "max" table as the limit and once from the
	/// "decpl" table as the number of decimal places for the same entry.
	/// </summary>
	[TestSpecParam(Name = "qv2_it_M1", Table = "max", DeveloperTestValue = "10")]
	public double? Integ_max_M1 { get; set; }

	[TestSpecParam(Name = "qv2_it_M1", Table = "decpl", DeveloperTestValue = "2")]
	public uint? Precision_Integ_max_M1 { get; set; }

	[TestSpecParam(Name = "qv2_it_M1b", Table = "max", DeveloperTestValue = "8")]
	public double? Integ_max_M1_byp { get; set; }

	[TestSpecParam(Name = "qv2_it_M1b", Table = "decpl", DeveloperTestValue = "2")]
	public uint? Precision_Integ_max_M1_byp { get; set; }

	#endregion

	#region Quality data element identifier

	/// <summary>
	/// These identifiers link each entry built in TryGetProtocolInitialTestData to the value
	/// written in FillResults. Both places must use the same string for a value to reach its entry.
	/// </summary>
	private string strIntegTimeMsSampleID = "HL-08.50_it_M1";
	private string strIntegTimeMsBypassID = "HL-08.50_it_M1b";
	private string strMaxDevDbPos1 = "HL-08.50_pos1_db";
	private string strMaxDevDbPos6 = "HL-08.50_pos6_db";
	private string strMaxDevDbRange = "HL-08.50_drw_db";
	private string strMaxDevSbPos1 = "HL-08.50_pos1_sb";
	private string strMaxDevSbPos6 = "HL-08.50_pos6_sb";
	private string strMaxDevSbRange = "HL-08.50_drw_sb";

	#endregion

	#region Private fields

	/// <summary>
	/// These results are derived during a run and set back to null by OnResetData at the start of
	/// every attempt.
	/// </summary>
	private double? _integTimeMsSample;
	private double? _integTimeMsBypass;
	private double?[] _maxDeviationSbLage;
	private double?[] _maxDeviationDbLage;
	private double? _deviationRangeWidthDb;
	private double? _deviationRangeWidthSb;

	#endregion

	#region Constructors

	public TcTest_LampSelection() : base()
	{

	}

	#endregion

	#region Protected methods

	/// <summary>Führt die Messoperationen aus.</summary>
	/// <returns><see cref="TcTaskResult"/>.</returns>
	public override TcTaskResult ExecuteOperations()
	{
		// Without this device the task ends at once, before anything is initialized.
		ISpectrometerDevice hlDevice = GetDevice<RalsaRo3000Rev11Device>();
		if (hlDevice is null) return TcTaskResult.AbortAndSummaryPage;
		// The result is remembered so that the finally block shuts down only hardware that this
		// method initialized itself.
		var initilized = IsInitializedWithProfile(hlDevice);
		try
		{
			if (!initilized)
			{
				UILink.ShowStatusMessage("ActionInit.");
				InitHardware(hlDevice);
			}

			// Get the spectral module.
			var module = hlDevice.MeasurementUnits.FirstOrDefault() as ISpectralMeasurementUnit;
			// A module that is missing or of another type leaves module null. The dereference then
			// throws, and the catch block aborts the task.
			var serialNumber = Tool.TestCenter.Core.SerialNumber.SerialNumberModel.GetValueMinLength6(module!.DeviceSerial);
			// A serial-number subfolder is requested only in developer mode; otherwise null is
			// passed.
			var dataFolder = GetHwDeviceDependentResultDir(UsedAsDeveloperTask ? serialNumber : null);
			int specEntryNumber = -1;
			const long integrationTimeIncrementMs = 5000;
			TcTaskResult tcTaskResult = TcTaskResult.Unknown;
			// Each pass is one complete attempt. It repeats while SaveResult returns Retry.
			do
			{
				OnResetData();
				var now = CalrefenDateTime.Now;
				// One slot per LampPos value (six), indexed by the enum value. Positions that are
				// never measured stay null, and later steps skip null slots.
				var results = new ResultsForPos[System.Enum.GetValues(typeof(LampPos)).Length];

				// Bitte Weißstandard zur Messung positionieren
				UILink.ShowUserMessage("FixateWhiteStandard", "ReferenceMeasurement", UserMessageType.Ok, messageParams: new string[] { LampPos.Lage1.ToDescription() });
				// The default is written back into the property, so later waits use it too.
				WaitingTimeSeconds = WaitingTimeSeconds == 0 ? 20.0 : WaitingTimeSeconds;
				// If the wait is cancelled, no measurement is taken. SaveResult still runs with an
				// all-null results array, so every deviation value is empty.
				if (WaitForStabilization())
				{
					bool readBypass = module.AvailableOperationBehavior.Contains(SpectralOperationBehavior.BypassReference);
					StartWavelength = module.InterpolatedStartWave;
					EndWavelength = module.InterpolatedEndWave;

					// Bestimmung der Messzeit bei automatischem Integrationszeitverfahren.
					UILink.ShowStatusMessage("AutoIntegMessage");
					// The target signal level sits midway between the warning limits, and the
					// width is half their span, both as fractions. For example, with limits of 50
					// % and 90 % this gives 0.70 and 0.20.
					var warningMeanLevelRatio = (module.ReferenceVerification.WarningMaxSignalLevelPercent + module.ReferenceVerification.WarningMinSignalLevelPercent) / 2.0 / 100.0;
					var warningLevelRatioWidth = (module.ReferenceVerification.WarningMaxSignalLevelPercent - module.ReferenceVerification.WarningMinSignalLevelPercent) / 2.0 / 100.0;
					if (readBypass)
						module.DetermineIntegrationTime(SpectralMeasurementChannelType.Bypass, warningMeanLevelRatio, warningLevelRatioWidth, specEntryNumber, integrationTimeIncrementMs);
					// The second call targets the bypass channel when the module reports result
					// values for it, and the sample channel otherwise.
					var referenceType = module.SupportResultValuesFor(SpectralMeasurementChannelType.Bypass) > 0 ? SpectralMeasurementChannelType.Bypass : SpectralMeasurementChannelType.Sample;
					module.DetermineIntegrationTime(referenceType, warningMeanLevelRatio, warningLevelRatioWidth, specEntryNumber, integrationTimeIncrementMs);

					// Netto-Signalmessung Weißstandard in Lage 1
					var parameter = module.GetUnitParameter().ToSpectralUnitParameter();
					// The average is applied to every module parameter set. Convert.ToUInt32
					// rounds a fractional value to the nearest integer.
					var avg = Average == 0.0 ? 10.0 : Average;
					foreach (var item in parameter.ModuleParameters)
						item.Average.Value = Convert.ToUInt32(avg);
					parameter.Compensations = ModuleCompensationFlags.InternalDetectorTemperature | ModuleCompensationFlags.Distance;
					parameter.ResultMode = ModuleResultFlags.ShowNettoValues;
					parameter.CompensationsForReferences = parameter.Compensations;
					parameter.ResultModeForReferences = parameter.ResultMode;

					UILink.ShowStatusMessage("ActionExecuteMeasurementPhotometricStandard");
					// The sequence is: a combined measurement and reference, an optional bypass
					// reference, then a reference-only read. Only the spectra from the last read
					// are kept.
					parameter.OperationBehaviour = SpectralOperationBehavior.MeasurementAndReference;
					module.SetUnitParameter(parameter);
					Measure(module, out var singlebeamReference, out _);
					if (readBypass)
					{
						parameter.OperationBehaviour = SpectralOperationBehavior.BypassReference;
						module.SetUnitParameter(parameter);
						Measure(module, out _, out _);
					}

					parameter.OperationBehaviour = SpectralOperationBehavior.ReferenceOnly;
					module.SetUnitParameter(parameter);
					Measure(module, out singlebeamReference, out var singlebeamReferenceBypass);
					// The integration times reported with the reference spectra are the measured
					// values for the two integration-time entries. Bypass is 0 when no bypass
					// spectrum was returned.
					_integTimeMsSample = singlebeamReference!.ExtendedInfo.ListMetaInfoModule.First().IntegTimeMs;
					_integTimeMsBypass = singlebeamReferenceBypass != null ? singlebeamReferenceBypass.ExtendedInfo.ListMetaInfoModule.First().IntegTimeMs : 0.0;
					Average = singlebeamReference.ExtendedInfo.ListMetaInfoModule.First().Average;

					// The Lage1 reference that every later position is divided by in CalcResults.
					var resultsReference = new ResultsForPos
					{
						NettoSignalRateBypass = singlebeamReferenceBypass,
						NettoSignalRateSample = singlebeamReference,
						Pos = LampPos.Lage1,
					};
					// Position 6 comes first. Position 1 is measured last against its own earlier
					// reference, so its deviation shows repeatability at the same place.
					foreach (var item in new[] { LampPos.Lage6, LampPos.Lage1 }) // Lage 1 wird zum Schluss erneut gemessen.
					{
						UILink.ShowUserMessage("LampPosPosition", "MeasureSamples", UserMessageType.Ok, messageParams: new[] { item.ToDescription() });
						// Cancelling here leaves the remaining positions null but still calculates
						// and saves what was measured.
						if (!WaitForStabilization()) break;

						UILink.ShowStatusMessage("ActionExecuteMeasurementPhotometricStandard");

						if (readBypass)
						{
							parameter.OperationBehaviour = SpectralOperationBehavior.BypassReference;
							module.SetUnitParameter(parameter);
							Measure(module, out _, out _);
						}

						// The bypass reference taken just before gives this sample read a current
						// bypass value for the double-beam correction.
						parameter.OperationBehaviour = SpectralOperationBehavior.SampleMeasurementBehaviour;
						module.SetUnitParameter(parameter);
						Measure(module, out var singlebeam, out var singlebeamBypass);

						var result = new ResultsForPos
						{
							NettoSignalRateBypass = singlebeamBypass,
							NettoSignalRateSample = singlebeam,
							Pos = item
						};

						UILink.ShowStatusMessage("ActionResultCalculation{0}", parameters: new[] { "" });
						CalcResults(result, resultsReference);

						// Lage1 maps to index 0 and Lage6 to index 5, the indices FillResults
						// reads.
						results[(uint)item] = result;
					}

					CalcDeviationResults(results);
					CalcAndSaveSpectra(dataFolder, results, now);
				}

				tcTaskResult = SaveResult(results);
			} while (tcTaskResult == TcTaskResult.Retry);

			// Any outcome other than Retry, including failed limits, is turned into Continue here.
			tcTaskResult = TcTaskResult.Continue;
			return tcTaskResult;
		}
		catch (Exception ex)
		{
			// Any exception is logged and shown to the user, and the task aborts to the summary
			// page. The finally block still runs.
			LogError(ex.Message);
			UILink.ShowUserMessage(ex.Message);
			return TcTaskResult.AbortAndSummaryPage;
		}
		finally
		{
			// De-initializes only if this method did the initialization and the device is still
			// initialized.
			if (!initilized && hlDevice.IsInitialized)
			{
				hlDevice.DeInit();
			}
		}
	}

	/// <summary>Tries to get a ITestData test protocol element for the initial check of the protocol checker.</summary>
	public override ITestData TryGetProtocolInitialTestData(TestBlockInfo testBlock)
	{
		// Builds the empty template of eight entries that FillResults later fills.
		// Integration-time limits come from spec parameters, while the deviation limits are the
		// fixed constants below.
		InitializeParameters(testBlock.SpecName);
		const string pFmt1 = "%";

		// Limits in percent: 1.0 for the repeat at position 1, 2.0 for position 6, and 3.0 for the
		// width of the combined range.
		const double maxDevAllowedPos1 = 1.0;
		const double maxDevAllowedPos6 = 2.0;
		const double maxDevAllowedDrw = 3.0;

		ITestResult item;
		var td = new TestData()
		{
			Name = "Lamp Selection",
			Identifier = DatabaseIdentifier
		};

		// Integrationszeit (Sample)
		item = new DoubleTestResult()
		{
			Identifier = strIntegTimeMsSampleID,
			Name = "Integration time - Sample",
			ComparisonOperator = ComparisonOperator.LessEqual,
			DecimalPlaces = Precision_Integ_max_M1,
			Nominal = Integ_max_M1,
			Parameter = "max",
			Value = null,
			Unit = "ms"
		};
		td.TestResultsList.Add(item);
		// Integrationszeit (Bypass)
		item = new DoubleTestResult()
		{
			Identifier = strIntegTimeMsBypassID,
			Name = "Integration time - Bypass",
			ComparisonOperator = ComparisonOperator.LessEqual,
			DecimalPlaces = Precision_Integ_max_M1_byp,
			Nominal = Integ_max_M1_byp,
			Parameter = "max",
			Value = null,
			Unit = "ms"
		};
		td.TestResultsList.Add(item);
		// Abweichung Position 1 (Double Beam)
		item = new DoubleTestResult()
		{
			Identifier = strMaxDevDbPos1,
			Name = "Deviation Pos1 Double Beam",
			ComparisonOperator = ComparisonOperator.AbsLessEqual,
			DecimalPlaces = 1,
			Nominal = maxDevAllowedPos1,
			Parameter = "max (" + StartWavelength + " nm ... " + EndWavelength + " nm)",
			Value = null,
			Unit = pFmt1
		};
		td.TestResultsList.Add(item);
		// Abweichung Position 6 (Double Beam)
		item = new DoubleTestResult()
		{
			Identifier = strMaxDevDbPos6,
			Name = "Deviation Pos6 Double Beam",
			ComparisonOperator = ComparisonOperator.AbsLessEqual,
			DecimalPlaces = 1,
			Nominal = maxDevAllowedPos6,
			Parameter = "max (" + StartWavelength + " nm ... " + EndWavelength + " nm)",
			Value = null,
			Unit = pFmt1
		};
		td.TestResultsList.Add(item);
		// Abweichung Bereich (Double Beam)
		item = new DoubleTestResult()
		{
			Identifier = strMaxDevDbRange,
			Name = "Deviation Range Double Beam",
			ComparisonOperator = ComparisonOperator.LessThan,
			DecimalPlaces = 1,
			Nominal = maxDevAllowedDrw,
			Parameter = "max (" + StartWavelength + " nm ... " + EndWavelength + " nm)",
			Value = null,
			Unit = pFmt1
		};
		td.TestResultsList.Add(item);
		// Abweichung Position 1 (Single Beam)
		item = new DoubleTestResult()
		{
			Identifier = strMaxDevSbPos1,
			Name = "Deviation Pos1 Single Beam",
			ComparisonOperator = ComparisonOperator.AbsLessEqual,
			DecimalPlaces = 1,
			Nominal = maxDevAllowedPos1,
			Parameter = "max (" + StartWavelength + " nm ... " + EndWavelength + " nm)",
			Value = null,
			Unit = pFmt1
		};
		td.TestResultsList.Add(item);
		// Abweichung Position 6 (Single Beam)
		item = new DoubleTestResult()
		{
			Identifier = strMaxDevSbPos6,
			Name = "Deviation Pos6 Single Beam",
			ComparisonOperator = ComparisonOperator.AbsLessEqual,
			DecimalPlaces = 1,
			Nominal = maxDevAllowedPos6,
			Parameter = "max (" + StartWavelength + " nm ... " + EndWavelength + " nm)",
			Value = null,
			Unit = pFmt1,
		};
		td.TestResultsList.Add(item);
		// Abweichung Bereich (Single Beam)
		item = new DoubleTestResult()
		{
			Identifier = strMaxDevSbRange,
			Name = "Deviation Range Single Beam",
			ComparisonOperator = ComparisonOperator.LessThan,
			DecimalPlaces = 1,
			Nominal = maxDevAllowedDrw,
			Parameter = "max (" + StartWavelength + " nm ... " + EndWavelength + " nm)",
			Value = null,
			Unit = pFmt1
		};
		td.TestResultsList.Add(item);

		return td;
	}

	public override void OnResetData()
	{
		// Called at the start of every attempt so that values from a previous retry cannot leak
		// into the saved results.
		base.OnResetData();
		_integTimeMsSample = null;
		_integTimeMsBypass = null;
		_maxDeviationSbLage = null;
		_maxDeviationDbLage = null;
		_deviationRangeWidthDb = null;
		_deviationRangeWidthSb = null;
	}

	#endregion

	#region Private methods

	/// <summary>
	/// Holds one position's raw net spectra and the deviation spectra derived from them.
	/// MaxDeviationDb stays 0 when no double-beam data is computed.
	/// </summary>
	private sealed class ResultsForPos
	{
		public LampPos Pos;
		public double[] Wavelengths;
		public Spectrum NettoSignalRateBypass;
		public Spectrum NettoSignalRateSample;
		public double[] NormalizedSb;
		public double[] NormalizedDb;
		public double MaxDeviationSb;
		public double MaxDeviationDb;
	}

	/// <summary>
	/// Steps once per second. If ShowProgressMessage returns false, the wait stops early and the
	/// method returns false; otherwise it returns true after the full time.
	/// </summary>
	private bool WaitForStabilization()
	{
		bool success = false;
		for (int i = 0; i < WaitingTimeSeconds; i++)
		{
			if (!UILink.ShowProgressMessage("TimeToStabilize", 100.0 / (WaitingTimeSeconds) * (i + 1), false, "", 18, false, new[] { (i + 1).ToString(), WaitingTimeSeconds.ToString() }))
			{
				success = true;
				break;
			}
			System.Threading.Thread.Sleep(1000);
		}
		return !success;
	}

	/// <summary>
	/// Sorts the channels of one read by source type. Any non-bypass channel counts as sample, and
	/// if several channels share a type the last one wins. A missing channel leaves null.
	/// </summary>
	private void Measure(ISpectralMeasurementUnit smu, out Spectrum? sample, out Spectrum? bypass)
	{
		sample = null;
		bypass = null;
		foreach (var data in smu.Read().GetSpectralChannelDataArray())
		{
			var spec = data.Data;
			if (spec.ExtendedInfo.SourceType == SpectralMeasurementChannelType.Bypass)
			{
				bypass =
					spec;
			}
			else
			{
				sample =
					spec;
			}
		}
	}

	/// <summary>
	/// Deviation is given in percent relative to the reference. The double-beam value additionally
	/// scales by the ratio of reference bypass to current bypass, so changes that also appear in
	/// the bypass channel are divided out.
	/// </summary>
	private static void CalcResults(ResultsForPos resSample, ResultsForPos resReference)
	{
		if (resSample == null) return;
		// Nullable rates.
		var resMapSb = resSample.NettoSignalRateSample.Data[0];
		var resMapDb = resSample.NettoSignalRateBypass?.Data[0];
		var resMapRefSb = resReference.NettoSignalRateSample.Data[0];
		var resMapRefDb = resReference.NettoSignalRateBypass?.Data[0];
		// The sample spectrum sets the length, and the reference and bypass arrays are indexed
		// with it.
		int specLen = resMapSb.Length;
		// Spectral model.
		resSample.Wavelengths = (double[])resSample.NettoSignalRateSample.WavelengthArray;
		resSample.NormalizedSb = new double[specLen];
		// Double-beam output exists only when both the current and the reference bypass spectra
		// are present.
		resSample.NormalizedDb = (resMapDb != null && resMapRefDb != null) ? new double[specLen] : null;
		// Calculation of deviation.
		for (int i = 0; i < specLen; i++)
		{
			resSample.NormalizedSb[i] = resMapSb[i] / resMapRefSb[i] * 100.0;
			if (resSample.NormalizedDb != null)
					resSample.NormalizedDb![i] = resSample.NormalizedSb[i] * resMapRefDb![i] / resMapDb![i];
			resSample.NormalizedSb[i] -= 100.0;
			if (resSample.NormalizedDb != null)
				resSample.NormalizedDb![i] -= 100.0;
		}
		// Appropriate limits
		// Single beam.
		double minSb = resSample.NormalizedSb.Min();
		double maxSb = resSample.NormalizedSb.Max();
		// The extreme with the larger magnitude is kept with its sign. For example, min −2.5 and
		// max 1.0 give −2.5; when magnitudes are equal, min is chosen.
		resSample.MaxDeviationSb = (Math.Abs(maxSb) > Math.Abs(minSb)) ? maxSb : minSb;
		// Double beam.
		if (resSample.NormalizedDb != null)
		{
			double minDb = resSample.NormalizedDb.Min();
			double maxDb = resSample.NormalizedDb.Max();
			resSample.MaxDeviationDb = (Math.Abs(maxDb) > Math.Abs(minDb)) ? maxDb : minDb;
		}
	}

	/// <summary>
	/// Stores each position's signed maximum deviation by enum index. Across all measured positions
	/// it tracks the lowest and highest point of the deviation spectra, whose difference becomes
	/// the range width.
	/// </summary>
	private void CalcDeviationResults(ResultsForPos[] results)
	{
		double? minSb = null; double? maxSb = null;
		double? minDb = null; double? maxDb = null;
		_maxDeviationSbLage = new double?[results.Length];
		_maxDeviationDbLage = new double?[results.Length];
		foreach (var res in results)
		{
			if (res == null) continue;
			var lpPos = (int)res.Pos;
			_maxDeviationSbLage[lpPos] = res.MaxDeviationSb;
			// When no double-beam data exists this stores the default 0 from ResultsForPos.
			_maxDeviationDbLage[lpPos] = res.MaxDeviationDb;

			if (res?.NormalizedSb is not null)
			{
				double localMinSb = res.NormalizedSb.Min();
				double localMaxSb = res.NormalizedSb.Max();
				if (minSb is null || localMinSb < minSb) minSb = localMinSb;
				if (maxSb is null || localMaxSb > maxSb) maxSb = localMaxSb;
			}

			if (!(res?.NormalizedDb is null))
			{
				double localMinDb = res.NormalizedDb.Min();
				double localMaxDb = res.NormalizedDb.Max();
				if (minDb is null || localMinDb < minDb) minDb = localMinDb;
				if (maxDb is null || localMaxDb > maxDb) maxDb = localMaxDb;
			}
		}

		if (minSb != null && maxSb != null)
		{
			// Example: position 6 spans −1.5…0.8 and position 1 spans −0.3…0.4, so the width is
			// 0.8 − (−1.5) = 2.3.
			_deviationRangeWidthSb = maxSb - minSb;
		}
		if (minDb != null && maxDb != null)
		{
			_deviationRangeWidthDb = maxDb - minDb;
		}

	}

	/// <summary>Fills the quality data item of the lamp selection test.</summary>
	/// <param name="qds">The quality data store to use.</param>
	/// <param name="results">The ResultsForPos array to use for filling the data.</param>
	/// <param name="testData">The test data item to fill.</param>
	/// <returns>true if the test data or the quality data store is missing or the test data status is invalid, else false</returns>
	private bool FillResults(TcQualityDataStore qds, ResultsForPos[] results, ITestData testData)
	{
		// Returns true when the store or test data is missing, so SaveResult reports the result as
		// not valid.
		if (testData == null || qds == null) return true;

		// Each value is written only if its identifier resolves to a DoubleTestResult in this test
		// data.
		if (qds.GetTestResultByIdentifier(strIntegTimeMsSampleID, testData) is DoubleTestResult itResult_sample)
			itResult_sample.Value = _integTimeMsSample;

		if (qds.GetTestResultByIdentifier(strIntegTimeMsBypassID, testData) is DoubleTestResult itResult_bypass)
			itResult_bypass.Value = _integTimeMsBypass;

		if (qds.GetTestResultByIdentifier(strMaxDevDbPos1, testData) is DoubleTestResult db_p1)
			db_p1.Value = results[0]?.MaxDeviationDb;

		if (qds.GetTestResultByIdentifier(strMaxDevDbPos6, testData) is DoubleTestResult db_p6)
			db_p6.Value = results[5]?.MaxDeviationDb;

		if (qds.GetTestResultByIdentifier(strMaxDevSbPos1, testData) is DoubleTestResult sb_p1)
			sb_p1.Value = results[0]?.MaxDeviationSb;

		if (qds.GetTestResultByIdentifier(strMaxDevSbPos6, testData) is DoubleTestResult sb_p6)
			sb_p6.Value = results[5]?.MaxDeviationSb;

		if (qds.GetTestResultByIdentifier(strMaxDevDbRange, testData) is DoubleTestResult db_drw)
			db_drw.Value = _deviationRangeWidthDb;

		if (qds.GetTestResultByIdentifier(strMaxDevSbRange, testData) is DoubleTestResult sb_drw)
			sb_drw.Value = _deviationRangeWidthSb;

		// The status is read after all values are written, so it reflects the filled entries.
		return testData.Status is TestStatus.Invalid;
	}

	private void SaveSpectra(string dataFolder, DateTime date, MetaDataSpectrumCollection nettoSignalRateSampleCollection, MetaDataSpectrumCollection nettoSignalRateBypassCollection,
	MetaDataSpectrumCollection deviationSbCollection, MetaDataSpectrumCollection deviationDbCollection)
	{
		var wc = GetWorkflowController();
		// All files share one prefix derived from the run timestamp. Only the suffix tells the
		// four spectrum types apart.
		var folderName = GetResultFilenameNamePrefix(date);
		Path.Combine(dataFolder, folderName + "_NettoSignalRate_Sample" + ".dat").WriteSpectrumFile(nettoSignalRateSampleCollection);
		// Bypass and double-beam files are written only when at least one position produced such
		// data; the sample and single-beam files are always written.
		if (nettoSignalRateBypassCollection.Count > 0)
			Path.Combine(dataFolder, folderName + "_NettoSignalRate_Bypass" + ".dat").WriteSpectrumFile(nettoSignalRateBypassCollection);
		Path.Combine(dataFolder, folderName + "_Deviation_Sb" + ".dat").WriteSpectrumFile(deviationSbCollection);
		if (deviationDbCollection.Count > 0)
			Path.Combine(dataFolder, folderName + "_Deviation_Db" + ".dat").WriteSpectrumFile(deviationDbCollection);
	}
	
	private void CalcAndSaveSpectra(string dataFolder, ResultsForPos[] results, DateTime date)
	{
		var nettoSignalRateSampleCollection = new MetaDataSpectrumCollection();
		var nettoSignalRateBypassCollection = new MetaDataSpectrumCollection();
		var deviationSbCollection = new MetaDataSpectrumCollection();
		var deviationDbCollection = new MetaDataSpectrumCollection();
		foreach (var result in results)
		{
			if (result is not null)
			{
				// Spectrum numbers are the enum value plus one, so Lage1 is spectrum 1 and Lage6
				// is spectrum 6.
				var spectrumNumber = (uint)result.Pos + 1;
				var infoSample = result.NettoSignalRateSample.ExtendedInfo.ListMetaInfoModule.First();
				ModuleInformation infoBypass = null;
				var smd = new AspectMetaData
				{
					SampleAverage = infoSample.Average,
					SampleIntTime = infoSample.IntegTimeMs,
					TimeStamp = date,
					XType = "nm",
					Normalization = SpectrumType.Netto
				};
				nettoSignalRateSampleCollection.Add(new MetaDataSpectrum(result.NettoSignalRateSample, smd, spectrumNumber));

				if (result.NettoSignalRateBypass != null)
				{
					infoBypass = result.NettoSignalRateBypass.ExtendedInfo.ListMetaInfoModule.First();
					smd = new AspectMetaData
					{
						SampleAverage = infoBypass.Average,
						SampleIntTime = infoBypass.IntegTimeMs,
						TimeStamp = date,
						XType = "nm",
						Normalization = SpectrumType.Netto
					};
					nettoSignalRateBypassCollection.Add(new MetaDataSpectrum(result.NettoSignalRateBypass, smd, spectrumNumber));
				}

				var devSb = new Spectrum(result.NormalizedSb, result.Wavelengths);
				smd = new AspectMetaData
				{
					SampleAverage = infoSample.Average,
					SampleIntTime = infoSample.IntegTimeMs,
					TimeStamp = date,
					XType = "nm",
					Normalization = SpectrumType.Deviation
				};
				deviationSbCollection.Add(new MetaDataSpectrum(devSb, smd, spectrumNumber));

				// NormalizedDb is set only when a bypass spectrum exists, so infoBypass was
				// assigned above whenever this branch runs.
				if (result.NormalizedDb is not null)
				{
					devSb = new Spectrum(result.NormalizedDb, result.Wavelengths);
					smd = new AspectMetaData
					{
						SampleAverage = infoSample.Average,
						SampleIntTime = infoSample.IntegTimeMs,
						BypassAverage = infoBypass.Average,
						BypassIntTime = infoBypass.IntegTimeMs,
						TimeStamp = date,
						XType = "nm",
						Normalization = SpectrumType.Deviation
					};
					deviationDbCollection.Add(new MetaDataSpectrum(devSb, smd, spectrumNumber));
				}
			}
		}
		SaveSpectra(dataFolder, date, nettoSignalRateSampleCollection, nettoSignalRateBypassCollection, deviationSbCollection, deviationDbCollection);
	}

	/// <summary>
	/// Fills the quality data, then lets ShowAndSaveResult show and store it. Its return value
	/// decides whether ExecuteOperations repeats the run.
	/// </summary>
	private TcTaskResult SaveResult(ResultsForPos[] results, string? errorLocString = null,
	ErrorDisplayType errorDisplayType = ErrorDisplayType.Error)
	{
		var qds = TcQualityDataStore;
		var testData = qds.GetTestDataByIdentifier(DatabaseIdentifier);

		var result = FillResults(qds, results, testData);

		// The flag from FillResults is inverted, so true is passed only when the data exists and
		// is not invalid.
		return ShowAndSaveResult(qds, testData, !result, UILink, false, true, errorLocString, errorDisplayType);
	}

	#endregion

	/// <summary>
	/// The numeric values 0–5 are the indices of the results array, and each Description is the
	/// text shown in the user prompts. Only Lage1 and Lage6 are measured.
	/// </summary>
	private enum LampPos : uint
	{
		[Description("Weißstandard unten")] Lage1,
		[Description("Unten")] Lage2,
		[Description("Hinten")] Lage3,
		[Description("Oben")] Lage4,
		[Description("Vorne")] Lage5,
		[Description("Weißstandard oben")] Lage6
	}
}
