/*
 * Makes sure a spectrometer device exists, is initialized and matches the current production order
 * before the workflow goes on. ExecuteOperations runs the steps in a fixed order: create the
 * equipment if DataContext holds none, compare the serial with the previous test block, initialize
 * the device (with retry and IP editing), load compensation files for MCS6xx or simulated devices,
 * and reset the profile references. It then checks the serial and SAP numbers, the compensations,
 * the firmware bundle and the product revision. A failing step returns AbortAndNewDevice, and the
 * finally block reports the error, de-initializes the device and drops it. The fields
 * _lastSerialNumber and _changedIpAddress keep their values between calls on the same instance, so
 * a later test block can compare with or reuse an earlier block's values.
 */
using Tool.TestCenter;
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Common.Constants;
using CALREFEN.Common.Data;
using CALREFEN.Common.Extensions;
using CALREFEN.Composables;
using CALREFEN.Driver;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Spectrometer;
using CALREFEN.Driver.Spectrometer.Centaurus;
using EvraFen.QualityData;
using Tool.TestCenter.Core;
using Tool.TestCenter.Core.ConfigData;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Core.ProductionOrder;
using Tool.TestCenter.Core.Protocol;
using Tool.TestCenter.Tests.ProtocolCheck;
using Tool.TestCenter.ViewModel.Generic;
using Tool.TestCenter.Workflow;
using Tool.TestCenter.Workflow.Tasks;

namespace TestCenter.Workflow.Tasks;

[TaskName("CreateEquipmentControl")]
internal class TcTaskCreateEquipmentControl : TcTaskRegistrar
{
    /// <summary>
    /// Result of the most recent check in ExecuteOperations; the finally block reads it to decide
    /// whether to report and tear down the device, so each return inside the try must have set it
    /// first.
    /// </summary>
    private bool _isDeviceValid;
    /// <summary>
    /// Setup column whose non-zero integer value turns on the firmware bundle check in
    /// EnsureCorrectFirmwareVersion.
    /// </summary>
    private const string _setupColFirmware = "FW";
    /// <summary>
    /// Setup column whose non-zero integer value turns on the product revision prompt in
    /// EnsureCorrectProductRevision.
    /// </summary>
    private const string _setupColHardware = "HW";
    /// <summary>
    /// Serial number seen on the first call; later calls compare against it, and it is replaced
    /// when no additional profile calibration is requested.
    /// </summary>
    private string _lastSerialNumber;
    /// <summary>
    /// Device address left after the last EnsureInitializedDevice loop, whether or not
    /// initialization succeeded; EnsureChangedIPAddressOnNextTestBlock writes it back to the device
    /// on a later block.
    /// </summary>
    private string _changedIpAddress;

	/// <summary>
	/// Explizite Konstruktion 
	/// </summary>
	public TcTaskCreateEquipmentControl()
    {
    }

    /// <summary>
    /// Returns Continue when every applicable check passes or a check does not apply, and
    /// AbortAndNewDevice otherwise. Errors are carried as localization keys plus optional
    /// parameters, so the finally block can log the formatted text and pass the raw key to the
    /// error dialog.
    /// </summary>
    public override TcTaskResult ExecuteOperations()
    {
	    // ASS and DEL modes skip the whole task before the try block, so the finally teardown does
	    // not run and the device is left untouched.
	    if (DataContext.TestMode == TestCenterTestMode.ASS || DataContext.TestMode == TestCenterTestMode.DEL)
	    {
		    LogInfo($"{DataContext.TestMode} will be ignored");
		    return TcTaskResult.Continue;
	    }
	    // Shared by all steps, and each step overwrites them, so the finally block reports what
	    // the last executed step left behind.
	    var errorMsg = (string) null;
        string[] errorMsgParameters = null;
        try
        {
            // Reuses the device already in DataContext, or creates the equipment; false means
            // creation produced no device.
            _isDeviceValid = EnsureAvailableDevice(out errorMsg, out errorMsgParameters);
            if (!_isDeviceValid)
                return TcTaskResult.AbortAndNewDevice;
            var dev = DataContext.SpectrometerDevice;
            var profileName = DataContext.ActiveDeviceProfile;
            var sollSerial = DataContext.SerialNumber.GetTrimmedValue();
            // Done before initialization, so a serial mismatch during additional profile
            // calibration aborts without initializing the device.
            _isDeviceValid = EnsureSameSerialNumberOnNextTestBlock(sollSerial, out errorMsg, out errorMsgParameters);
            if (!_isDeviceValid)
                return TcTaskResult.AbortAndNewDevice;
            // Loops on user retries; it returns false only when the filter changer fails or the
            // user cancels.
            _isDeviceValid = EnsureInitializedDevice(dev, profileName, sollSerial, out errorMsg);
            if (!_isDeviceValid)
                return TcTaskResult.AbortAndNewDevice;
            // Compensation files are prepared only for MCS6xx or simulated spectrometers;
            // preparing them de-initializes and re-initializes the device when any file is found.
            if (TcHardwareDeviceManager.IsMcs6xxSpectrometer(dev) || TcHardwareDeviceManager.IsSimulationSpectrometer(dev))
            {
                // The SAP material number and the Cass_Mod setup value select which compensation
                // files are searched.
                var deviceMaterialNo = DataContext.MaterialNumberByProductionOrderFromSap.GetSpcNumberExcel();
                var moduleMaterialNoVis = GetSetupValueAsString("Cass_Mod");
                _isDeviceValid = PrepareRequiredCompensations(dev, profileName, deviceMaterialNo, moduleMaterialNoVis, sollSerial, out errorMsg);
                if (!_isDeviceValid)
                {
                    LogError(errorMsg);
                    return TcTaskResult.AbortAndNewDevice;
                }
            }

            EnsureDeletedReferencesAndAvailableWhiteCertificateInProfile(dev, profileName);
            var wfc = GetWorkflowController();
            var tbInfo = wfc.GetCurrentTestBlock();
            var systemType = tbInfo?.SystemType ?? string.Empty;
            // Name of the first component configured for the current test block; it is null when
            // there is no block or no component, and together with the system type it decides
            // whether serial checks apply.
            var testComponent = TestCenterTestManager.Instance.GetTestSpecDataProvider().GetComponentsConfigDataListByTestBlockFullId(tbInfo?.TestBlockIdFull).FirstOrDefault()?.Name;
            // When no serial check is needed, the compensation check alone decides the outcome.
            if (!TcHardwareDeviceManager.RequiresSerialNumber(systemType, testComponent))
            {
                LogInfo($"Serial number check for system type '{systemType}' and component 0 name '{testComponent}' not necessary");
                _isDeviceValid = EnsureValidCompensations(out errorMsg, out errorMsgParameters);
                return _isDeviceValid ? TcTaskResult.Continue : TcTaskResult.AbortAndNewDevice;
            }
            // Prefers a composable that carries both SAP and serial numbers; when there is none,
            // it falls back to one that carries only a serial number.
            var comp = TcHardwareDeviceManager.GetComposableForSerialAndSapNumbers(dev, systemType);
            if (comp == null)
            {
                var iden = TcHardwareDeviceManager.GetComposableForSerialNumbers(dev, systemType, testComponent);
                if (iden != null)
                {
                    // Only the serial is checked here, then the compensations, and the task ends
                    // without firmware or revision checks.
                    _isDeviceValid = EnsureCorrectSerial(iden, sollSerial, systemType, out errorMsg, out errorMsgParameters);
                    if (!_isDeviceValid)
                        return TcTaskResult.AbortAndNewDevice;
                    _isDeviceValid = EnsureValidCompensations(out errorMsg, out errorMsgParameters);
                    return _isDeviceValid ? TcTaskResult.Continue : TcTaskResult.AbortAndNewDevice;
                }
                // No matching hardware is only a warning; _isDeviceValid is still true from the
                // earlier steps, so the finally block leaves the device in place.
                var msgFormat = "NoHardwareFoundForVersion";
                LogWarn(string.Format(msgFormat.Localize(), systemType));
                return TcTaskResult.Continue;
            }
            // In the full path the compensations are checked first, then SAP and serial, firmware,
            // and product revision.
            _isDeviceValid = EnsureValidCompensations(out errorMsg, out errorMsgParameters);
            if (!_isDeviceValid)
                return TcTaskResult.AbortAndNewDevice;
            _isDeviceValid = EnsureCorrectSapAndSerial(comp, sollSerial, systemType, out errorMsg, out errorMsgParameters);
            if (!_isDeviceValid)
                return TcTaskResult.AbortAndNewDevice;
            _isDeviceValid = EnsureCorrectFirmwareVersion(comp, out errorMsg, out errorMsgParameters);
            if (!_isDeviceValid)
                return TcTaskResult.AbortAndNewDevice;
            // The quality data store is updated after this check, so a revision the user just
            // wrote is read back, and before the result is tested, so the versions are stored even
            // when this step fails.
            _isDeviceValid = EnsureCorrectProductRevision(comp, out errorMsg);
            UpdateQualityDataStoreWithVersions(comp, wfc);
            if (!_isDeviceValid)
                return TcTaskResult.AbortAndNewDevice;
        }
        catch (Exception ex)
        {
            // Any exception counts as a device failure; its message goes through Localize in the
            // finally block like a key.
            errorMsg = ex.Message;
            _isDeviceValid = false;
            return TcTaskResult.AbortAndNewDevice;
        }
        finally
        {
            // The finally block runs on every exit from the try, including Continue, but tears
            // down only after a failed check; clearing DataContext.SpectrometerDevice makes the
            // next EnsureAvailableDevice create fresh equipment.
            if (!_isDeviceValid)
            {
                // errorMsg is null when the user cancels the initialization retry; the device is
                // then torn down without another dialog.
                if (errorMsg != null)
                {
                    UILink.ShowStatusMessage("", false);
                    LogError((errorMsgParameters == null ? errorMsg.Localize() : string.Format(errorMsg.Localize(), errorMsgParameters)));
                    UILink.ShowErrorMessage(UserMessageType.Restart, errorMsg, string.Empty, errorMsgParameters);
                }
                TcHardwareDeviceManager.DeInitDevice(DataContext.SpectrometerDevice);
                DataContext.SpectrometerDevice = null;
            }
        }
        // This is reached only when every step passed, so the workflow continues with the device.
        return TcTaskResult.Continue;
    }

	/// <summary>
	/// IP editing is offered when no multi-instance slot is active (negative index) or when
	/// developer mode is on.
	/// </summary>
	private static bool IsEditIpEnabled()
	{
		return App.MultiInstance.ActiveSlotIndex < 0 || TcViewModelManager.Instance.TestCenterCentralViewModel.IsDeveloperMode;
	}

	/// <summary>
	/// For one channel, finds up to two modules on the device's first spectral measurement unit and
	/// records the compensation file paths found for them. Module 1 is VIS_NIR when the channel
	/// yields one result value and VIS when it yields more; module 2 (NIR) is handled only when
	/// there is more than one. For example, a Sample channel with 2 result values checks VIS
	/// against Compensation_S1 and NIR against Compensation_S2. Directed stray light is looked up
	/// only for module 1.
	/// </summary>
	private void FillCompensationDictionaries(SpectralMeasurementChannelType channelType,
												Dictionary<ISpectralModule, string> dictGeneralCompensation,
												Dictionary<ISpectralModule, string> dictDirectedStraylight,
												ISpectrometerDevice dev,
												string deviceMaterialNo,
												string moduleMaterialNoVis,
												string devSerial)
	{
		var smu = dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
		var dev0 = dev as SpectrometerDeviceBase;
		var resultValues1x = smu.SupportResultValuesFor(channelType);
		// Zero result values mean the channel does not exist on this unit, so nothing is added.
		if (resultValues1x > 0)
		{
			var matrixCompensationValueFlags = ModuleCompensationFlags.CompensatingGeneral
							| ModuleCompensationFlags.Nonlinearity
							| ModuleCompensationFlags.InternalDetectorTemperature;
			var module1 = dev0.GetModule(channelType, resultValues1x == 1 ? SpectralRange.VIS_NIR : SpectralRange.VIS, false, 0);
			var requiredCompensations1 = GetRequiredCompensations(channelType, 1);
			// A general compensation file is searched when any of the general, nonlinearity or
			// internal detector temperature flags is required.
			if ((requiredCompensations1 & matrixCompensationValueFlags) != 0)
			{
				var pathForGeneralCompensation1 = GetPathForGeneralCompensation(deviceMaterialNo, devSerial, module1.ModuleSerial); //try module serial
				// No file found leaves the module out of the dictionary, so it keeps whatever
				// compensation it already holds.
				if (pathForGeneralCompensation1 != null)
				{
					LogInfo($"{channelType} module {module1.ModuleSerial}: Found general compensation '{Path.GetFileName(pathForGeneralCompensation1)}'");
					dictGeneralCompensation.Add(module1, pathForGeneralCompensation1);
				}
			}
			if ((int) requiredCompensations1 != 0 && (requiredCompensations1 & ModuleCompensationFlags.Matrix) != 0)
			{
				var pathForDirectedStraylight = GetPathForDirectedStraylight(moduleMaterialNoVis, module1.ModuleSerial);
				if (pathForDirectedStraylight != null)
				{
					LogInfo($"{channelType} module {module1.ModuleSerial}: Found directed stray light compensation '{Path.GetFileName(pathForDirectedStraylight)}'");
					dictDirectedStraylight.Add(module1, pathForDirectedStraylight);
				}
			}
			if (resultValues1x > 1)
			{
				var module2 = dev0.GetModule(channelType, SpectralRange.NIR, false, 0);
				var requiredCompensations2 = GetRequiredCompensations(channelType, 2);
				if ((requiredCompensations2 & matrixCompensationValueFlags) != 0)
				{
					var pathForGeneralCompensation2 = GetPathForGeneralCompensation(deviceMaterialNo, devSerial, module2.ModuleSerial); //try module serial
					if (pathForGeneralCompensation2 != null)
					{
						LogInfo($"{channelType} module {module2.ModuleSerial}: Found general compensation '{Path.GetFileName(pathForGeneralCompensation2)}'");
						dictGeneralCompensation.Add(module2, pathForGeneralCompensation2);
					}
				}
			}
		}
	}
	/// <summary>
	/// Needs an initialized device so that module serials and wavelength arrays are readable. If no
	/// file is found, it returns true without touching the device. Otherwise it de-initializes the
	/// device, loads and validates each file against its module, replaces the module's data, and
	/// returns the result of a fresh EnsureInitializedDevice. Any exception while loading or
	/// checking returns false with the device still de-initialized, and modules handled before the
	/// exception keep their new data.
	/// </summary>
	private bool PrepareRequiredCompensations(ISpectrometerDevice dev, string profileName, string deviceMaterialNo, string moduleMaterialNoVis, string devSerial, out string errorMsg)
	{
		errorMsg = null;
		if (!TcHardwareDeviceManager.IsInitialized(dev))
		{
			errorMsg = ((IComposable) dev).Name + " is not initialized";
			return false;
		}
		var dictGeneralCompensation = new Dictionary<ISpectralModule, string>(); //Modul -> Pfad
		var dictDirectedStraylight = new Dictionary<ISpectralModule, string>(); //Modul -> Pfad
		FillCompensationDictionaries(SpectralMeasurementChannelType.Sample, dictGeneralCompensation, dictDirectedStraylight, dev, deviceMaterialNo, moduleMaterialNoVis, devSerial);
		FillCompensationDictionaries(SpectralMeasurementChannelType.Bypass, dictGeneralCompensation, dictDirectedStraylight, dev, deviceMaterialNo, moduleMaterialNoVis, devSerial);
		FillCompensationDictionaries(SpectralMeasurementChannelType.Sample, dictGeneralCompensation, dictDirectedStraylight, dev, deviceMaterialNo, moduleMaterialNoVis, devSerial);
		if (dictGeneralCompensation.Count == 0 && dictDirectedStraylight.Count == 0)
			return true; // Nothing to be prepared
		//De-Initialize, prepare things for next init
		TcHardwareDeviceManager.DeInitDevice(dev);
		try
		{
			foreach (KeyValuePair<ISpectralModule, string> dicPair in dictGeneralCompensation)
			{
				var ncd = NamedByteData.Load(dicPair.Value, false);
				var module = dicPair.Key;
				var module0 = module as SpectralModuleBase;
				// Modules that are not SpectralModuleBase give null check wavelengths through the
				// null-conditional access.
				var compInfo = new CALREFEN.Driver.Core.ModuleCompensationInfo(module.ModuleSerial, module.WavelengthArray, module.AdcMax, module.ReversedOrder, module0?.CheckWavelengthOrig, module0?.CheckWavelengthCurrent);
				compInfo.CheckGeneralCompensation(ncd);
				if (NamedByteData.HasData(module.CompensationInfoData))
					LogWarn("Already available general compensation for module " + module.ModuleSerial + " will be overwritten");
				// The loaded data replaces the module's previous general compensation after the
				// warning above.
				module.CompensationInfoData = ncd;
			}
			foreach (KeyValuePair<ISpectralModule, string> dicPair in dictDirectedStraylight)
			{
				var namedByteData = NamedByteData.Load(dicPair.Value, false);
				var module = dicPair.Key;
				var module0 = module as SpectralModuleBase;
				var comp_info = new CALREFEN.Driver.Core.ModuleCompensationInfo(module.ModuleSerial, module.WavelengthArray, module.AdcMax, module.ReversedOrder, module0?.CheckWavelengthOrig, module0?.CheckWavelengthCurrent);
				comp_info.CheckMatrixCompensation(namedByteData, false);
				if (NamedByteData.HasData(module.CompensationMatrixData))
					LogWarn("Already available directed stray light compensation for module " + module.ModuleSerial + " will be overwritten");
				// The loaded data replaces the module's previous directed stray light compensation
				// after the warning above.
				module.CompensationMatrixData = namedByteData;
			}
		}
		catch (Exception ex)
		{
			errorMsg = ex.Message;
			return false;
		}
		return EnsureInitializedDevice(dev, profileName, devSerial, out errorMsg);
	}

    /// <summary>
    /// The first call stores the serial and passes. A different serial fails only while the
    /// workflow requests an additional profile calibration; otherwise the new serial replaces the
    /// stored one. For example, with a stored "A", a current "B" and a calibration requested, the
    /// result is the key SerialNumberDoesNotMatch with parameters [A, B], and "A" stays stored.
    /// </summary>
    private bool EnsureSameSerialNumberOnNextTestBlock(string currentSerial,
      out string error, out string[] errorParameters)
    {
      error = string.Empty;
      errorParameters = null;
      if (string.IsNullOrEmpty(_lastSerialNumber))
      {
        _lastSerialNumber = currentSerial;
        return true;
      }
      if (_lastSerialNumber == currentSerial)
      {
        return true;
      }
      var workflowController = GetWorkflowController();
      if (!workflowController.IsAdditionalProfileCalibrationRequested)
      {
        _lastSerialNumber = currentSerial;
        return true;
      }
      error = "SerialNumberDoesNotMatch";
      errorParameters = new [] { _lastSerialNumber, currentSerial };
      return false;
    }

    /// <summary>
    /// Puts back the address entered during an earlier initialization, but only when an additional
    /// profile calibration is requested and the device's current address differs; the address is
    /// set on both the DataContext device and dev.
    /// </summary>
    private void EnsureChangedIPAddressOnNextTestBlock(ISpectrometerDevice dev)
    {
	    if (string.IsNullOrEmpty(_changedIpAddress))
	    {
		    return;
	    }
	    if (_changedIpAddress == dev.DeviceAddress)
	    {
		    return;
	    }
	    var workflowController = GetWorkflowController();
	    if (workflowController.IsAdditionalProfileCalibrationRequested)
		{
			DataContext.SpectrometerDevice.DeviceAddress = _changedIpAddress;
			dev.DeviceAddress = _changedIpAddress;
		}
    }

    /// <summary>
    /// Reads the electronic revision, firmware bundle version and product revision from the
    /// composable and stores all three in the workflow's CollectedVersionInfos. It copies them to
    /// the first quality-data component only where a value differs from its default, so a default
    /// value leaves the component's field as it was.
    /// </summary>
    private void UpdateQualityDataStoreWithVersions(ICenDescriptorHandling comp, TestCenterWorkflowControllerBase wfc)
    {
	    UILink.ShowStatusMessage("Update quality data store with hardware versions");
	    var electronicRevision = comp.ReadDeviceRevision();
	    var firmwareVersion = comp.ReadFirmwareBundleVersion();
	    var productRevision = comp.ReadProductRevision();
	    var versionInfos = wfc.CollectedVersionInfos;
	    versionInfos.ElectronicRevision = electronicRevision;
	    versionInfos.FirmwareVersion = firmwareVersion;
	    versionInfos.ProductRevision = productRevision;
	    ITestComponent testComponent = TcQualityDataStore?.ComponentsList?.FirstOrDefault();
	    if (testComponent != null)
	    {
		    if (electronicRevision != default)
		    {
			    testComponent.ElectronicRevision = electronicRevision.ToString();
		    }
		    if (firmwareVersion != default)
		    {
			    testComponent.FirmwareVersion = firmwareVersion.ToString();
		    }
		    if (productRevision != default)
		    {
			    testComponent.HardwareRevision = productRevision;
		    }
	    }
    }

    /// <summary>
    /// Runs CheckCompensation for each channel and keeps the first error and parameters found
    /// (??=), while the remaining channels still run and log their warnings. An exception returns
    /// false without any prompt; a device without a spectral measurement unit throws on the first
    /// call and ends up here. On failure, a new order on real hardware fails with a request to
    /// correct the error; otherwise the user is asked whether to continue.
    /// </summary>
    private bool CheckCompensations(ISpectrometerDevice dev, out string error, out string[] errorParameters)
	{
		UILink.ShowStatusMessage("Check compensations");
		error = null;
		errorParameters = null;
		var result = true;
		var smu = dev.MeasurementUnits.OfType<ISpectralMeasurementUnit>().FirstOrDefault();
		try
		{
			if (!CheckCompensation(smu, SpectralMeasurementChannelType.Sample, out var errorNormal, out var errorParamsNormal))
			{
				result = false;
				error ??= errorNormal;
				errorParameters ??= errorParamsNormal;
			}
			if (!CheckCompensation(smu, SpectralMeasurementChannelType.Bypass, out var errorReference, out var errorParamsReference))
			{
				result = false;
				error ??= errorReference;
				errorParameters ??= errorParamsReference;
			}
			if (!CheckCompensation(smu, SpectralMeasurementChannelType.Sample, out var errorHD, out var errorParamsHD))
			{
				result = false;
				error ??= errorHD;
				errorParameters ??= errorParamsHD;
			}
		}
		catch (Exception ex)
		{
			error = ex.Message;
			errorParameters = null;
			return false;
		}
		UILink.ShowStatusMessage("");
		if (!result)
		{
			// Simulated units always get the continue prompt, even for new orders.
			if (IsNewDevice() && smu is not { IsSimulated: true })
			{
				error = error.Localize() + "PleaseCorrectTheError".Localize();
			}
			else
			{
				var question = error.Localize() + "ContinueLeadsToFlawedResults".Localize();
				// Continuing is accepted only when the dialog returns ButtonOk, and the stored
				// parameters fill the placeholders of the localized question.
				result = UILink.ShowWarningMessage(UserMessageType.YesNo, question, string.Empty, errorParameters) == ButtonResult.ButtonOk;
			}
		}
		return result;
	}
	/// <summary>
	/// Builds the setup key from the first letter of the channel name and the one-based module
	/// index, for example Sample and 2 give "Compensation_S2". A missing or unparseable value gives
	/// None.
	/// </summary>
	private ModuleCompensationFlags GetRequiredCompensations(SpectralMeasurementChannelType chType, int moduleIndexOneBased)
	{
		var chBuchstabe = chType.ToString()[0];
		var setupKey = $"Compensation_{chBuchstabe}{moduleIndexOneBased}";
		return Enum.TryParse(DataContext.GetSetupValueAsString(setupKey), out ModuleCompensationFlags requiredFlags) ? requiredFlags : ModuleCompensationFlags.None;
	}
	/// <summary>
	/// Compares the flags required by setup with those reported by SupportedCompensations for
	/// module 1 and, when the channel yields exactly 2 results, for module 2 (NIR); every required
	/// flag must be present. For example, a setup of "Nonlinearity, Matrix" against supported
	/// "Nonlinearity" fails because Matrix is missing. A module 2 failure overwrites module 1's
	/// error parameters.
	/// </summary>
	private bool CheckCompensation(ISpectralMeasurementUnit smu, SpectralMeasurementChannelType chType, out string error, out string[] errorParameters)
	{
		error = null;
		errorParameters = null;
		var smuResult = smu.SupportResultValuesFor(chType);
		if (smuResult == 0)
			return true; //Kanal nicht vorhanden, also auch keine benötigten Kompensationen
		
		var chBuchstabe = chType.ToString()[0];
		var setupKey = $"Compensation_{chBuchstabe}1";
		var setupVal = DataContext.GetSetupValueAsString(setupKey);
		var result = true;
		if (Enum.TryParse(setupVal, out ModuleCompensationFlags requiredFlags))
		{
			var istFlags = TcHardwareDeviceManager.SupportedCompensations(smu, chType,
				smuResult == 1 ? SpectralRange.VIS_NIR : SpectralRange.VIS,
				out var modulSerial);
			if (requiredFlags.GetFlags().Any(x => !istFlags.HasFlag(x)))
			{
				error = "MissingRequiredCompensation{0}{1}{2}{3}";
				errorParameters = new [] { requiredFlags.ToString(), istFlags.ToString(), setupKey, modulSerial };
				LogWarn(string.Format(error.Localize(), requiredFlags, istFlags, setupKey, modulSerial));
				result = false;
			}
		}
		// Module 2 is checked only when the channel yields exactly two result values.
		if (smuResult == 2)
		{
			setupKey = $"Compensation_{chBuchstabe}2";
			setupVal = DataContext.GetSetupValueAsString(setupKey);
			if (Enum.TryParse(setupVal, out requiredFlags))
			{
				var istFlags = TcHardwareDeviceManager.SupportedCompensations(smu, chType, SpectralRange.NIR, out var modulSerial);
				if (requiredFlags.GetFlags().Any(x => !istFlags.HasFlag(x)))
				{
					error = "MissingRequiredCompensation{0}{1}{2}{3}";
					errorParameters = new[] { requiredFlags.ToString(), istFlags.ToString(), setupKey, modulSerial };
					LogWarn(string.Format(error.Localize(), requiredFlags, istFlags, setupKey, modulSerial));
					result = false;
				}
			}
		}
		return result;
	}

	/// <summary>
	/// An existing device is reused unchanged. Otherwise equipment is created from the test block's
	/// equipment path, and the control and device are stored in DataContext only when
	/// CreateEquipment reports success; the result depends only on whether a device came back.
	/// </summary>
	private bool EnsureAvailableDevice(out string errorMsg, out string[] errorMsgParameters)
    {
      errorMsg = null;
      errorMsgParameters = null;
      var existingDevice = DataContext.SpectrometerDevice;
      if (existingDevice != null)
        return true;
      var path = GetEquipmentPathFromTestblock();
      var statusMessage = "Create equipment for{0}";
      UILink.ShowStatusMessage(statusMessage, parameters: path);
      LogInfo(string.Format(statusMessage.Localize(), path));
      if (TcHardwareDeviceManager.CreateEquipment(path, errorMsg: out errorMsg, errorMsgParameters: out errorMsgParameters, exceptionNotification: null, driverControl: out var equipmentControl, instrument: out existingDevice))
      {
        DataContext.EquipmentControl = equipmentControl;
        DataContext.SpectrometerDevice = existingDevice;
      }
      return existingDevice != null;
    }

    /// <summary>
    /// Opens the filter changer first, and a failure there returns the key ErrorInitFilterChanger.
    /// It then applies any remembered address and loops: initialize, check, and on failure
    /// de-initialize and offer retry or cancel, optionally editing the IP. The result comes only
    /// from IsInitialized, so an InitHardware exception that still leaves the device initialized
    /// counts as success. On cancel, errorMsg stays null.
    /// </summary>
    private bool EnsureInitializedDevice(ISpectrometerDevice dev, string profileName, string sollSerial, out string errorMsg)
    {
	    errorMsg = null;
	    if (!TcFilterChangerManager.MoveToOpenPos(TestCenterApplicationController.FilterChangerManager.RequiredFilterChanger()))
	    {
		    errorMsg = "ErrorInitFilterChanger";
		    return false;
	    }
	    EnsureChangedIPAddressOnNextTestBlock(dev);
	    var result = false;
      do
      {
        UILink.ShowStatusMessage("Ensure initialization of spectrometer with IP address {0}", true, dev.DeviceAddress.ToString());
        string message = null;
        try
        {
          TcHardwareDeviceManager.InitHardware(dev, sollSerial: sollSerial, profileName: profileName);
        }
        catch (Exception ex)
        {
	        // The inner exception's message is preferred; it is logged and appended to the retry
	        // dialog.
	        message = ex.InnerException?.Message ?? ex.Message;
	        LogWarn(message);
        }
        UILink.ShowStatusMessage("");
        result = TcHardwareDeviceManager.IsInitialized(dev);
        if (!result)
        {
          TcHardwareDeviceManager.DeInitDevice(dev);
          LogWarn("Error initializing device with IP address " + dev.DeviceAddress);
          var warningMsgFormat = "Error initializing device with IP address {0}";
          var warningMsgParas = new [] { dev.DeviceAddress.ToString() };
          if (!string.IsNullOrEmpty(message))
          {
	          // Once a message is appended, the format is already localized text, but the address
	          // parameter is still passed for its placeholder.
	          warningMsgFormat = warningMsgFormat.Localize() + Environment.NewLine + message;
          }
          var userResult = UILink.ShowErrorMessage(UserMessageType.RetryCancel, warningMsgFormat, string.Empty, warningMsgParas);
          // Button2 or closing the dialog cancels; any other button retries.
          if (userResult == ButtonResult.Button2 || userResult == ButtonResult.ButtonClose)
          {
            LogInfo("Aborted by user");
            break;
          }
          if (IsEditIpEnabled())
          {
    	      var input = UILink.ShowIpAddrInputField("Please verify IP address:", dev.DeviceAddress);
    	      if (string.IsNullOrEmpty(input))
    	      {
    		      LogInfo("Aborted by user");
    		      break;
    	      }
    	      dev.DeviceAddress = input;
          }
        }
      }
      while (!result);
      // Stored even after a cancelled loop, so an address typed in that loop is reused on the next
      // test block.
      _changedIpAddress = dev.DeviceAddress;
      return result;
    }

    /// <summary>
    /// A missing DataContext or production order counts as a new device. Otherwise the device is
    /// new when the order type is a production, customer or material inspection order.
    /// </summary>
    private bool IsNewDevice()
    {
	    if (DataContext?.ProductionOrder == null)
	    {
		    return true;
	    }
	    var productionOrder = DataContext.ProductionOrder.Value;
	    var orderType = ProductionOrderModel.TryGetOrderType(ref productionOrder);
	    return orderType == ProductionOrderModel.OrderType.ProductionOrder
			   || orderType == ProductionOrderModel.OrderType.CustomerOrder
			   || orderType == ProductionOrderModel.OrderType.MaterialInspection;
    }

    private bool EnsureCorrectSapAndSerial(ICenDescriptorHandling composable, string sollSerial, string systemTypeShort,
		  out string errorMsg, out string[] errorMsgParameters)
	{
		// Null when no SAP material number is available; MatchSapAndSerial receives it as it is.
		var sollSapId = DataContext.MaterialNumberByProductionOrderFromSap?.GetNumberFormatted();
		UILink.ShowStatusMessage("Check of SAP number ({0}) and serial number ({1})", true, sollSapId, sollSerial);
		return TcHardwareDeviceManager.MatchSapAndSerial(composable, sollSapId, sollSerial, systemTypeShort, out errorMsg, out errorMsgParameters);
	}

	private bool EnsureCorrectSerial(IComposable composable, string sollSerial, string systemTypeShort,
		out string errorMsg, out string[] errorMsgParameters)
	{
		errorMsg = null;
		errorMsgParameters = null;
		// Only spectral modules are compared; any other composable passes without a check.
		if (composable is ISpectralModule module)
		{
			UILink.ShowStatusMessage("Check of serial number ({0})", true, sollSerial);
			return TcHardwareDeviceManager.MatchSerial(module, sollSerial, systemTypeShort, out errorMsg, out errorMsgParameters);
		}
		return true;
	}

	private bool EnsureValidCompensations(out string errorMsg, out string[] errorMsgParameters)
	{
		var dev = DataContext.SpectrometerDevice;
		return CheckCompensations(dev, out errorMsg, out errorMsgParameters);
	}

	/// <summary>
	/// Does nothing without a profile name or when the ID_MaxRef certificate has no value;
	/// otherwise it deletes the profile's references and sets that certificate.
	/// </summary>
	private void EnsureDeletedReferencesAndAvailableWhiteCertificateInProfile(ISpectrometerDevice dev, string profileName)
	{
		if (profileName == null)
		{
			return;
		}
		var existingCertWhite = DataContext.GetCertificateByIdentifier("ID_MaxRef");
		if (!string.IsNullOrEmpty(existingCertWhite))
		{
			UILink.ShowStatusMessage("Delete references in profile ({0}) and set white certificate", parameters: profileName);
			TcHardwareDeviceManager.DeleteReferencesInProfileAndSetWhiteCertificate(dev, profileName, existingCertWhite, false);
		}
	}

	/// <summary>
	/// Applies only in Production mode and when the FW setup value is non-zero. The expected bundle
	/// version is looked up under "FwBu_" plus the electronic revision, for example revision 3
	/// gives "FwBu_3". A mismatch or a missing key fails for new devices; otherwise the user
	/// decides with OK or Cancel.
	/// </summary>
	private bool EnsureCorrectFirmwareVersion(ICenDescriptorHandling comp,
		out string errorMsg, out string[] errorMsgParameters)
	{
		errorMsg = string.Empty;
		errorMsgParameters = null;
		if (TestCenterTestManager.Instance.ApplicationMode != TestCenterApplicationMode.Production)
		{
			return true;
		}
		var required = DataContext.GetSetupValueAsInteger(_setupColFirmware);
		if (required == null || required == 0)
		{
			return true; //Keine Firmwareüberprüfung für diese Baugruppe
		}
		UILink.ShowStatusMessage("Ensure correct firmware version");
		var eleRev = TcHardwareDeviceManager.ReadElectronicRevision(comp);
		var fbVersion = TcHardwareDeviceManager.ReadFirmwareBundleVersion(comp);
		var setupKey = $"FwBu_{eleRev}";
		var requiredVersion = DataContext.GetSetupValueAsInteger(setupKey);
		// A null expected version never equals the read version, so a missing key always reaches
		// the error branch.
		if (requiredVersion == (int) fbVersion)
		{
			return true;
		}
		if (requiredVersion == null)
		{
			errorMsg = "No valid setup value found for key '{0}'";
			errorMsgParameters = new [] { setupKey };
		}
		else
		{
			errorMsg = "Firmware bundle version {0} does not match expected version {1}";
			errorMsgParameters = new[] { fbVersion.ToString(), requiredVersion.Value.ToString() };
		}
		LogWarn(new LocalizableText(errorMsg, errorMsgParameters).Localize());
		if (IsNewDevice())
		{
			errorMsg = errorMsg.Localize() + "PleaseCorrectTheError".Localize();
			return false;
		}
		var question = errorMsg.Localize() + "ContinueLeadsToFlawedResults".Localize();
		return UILink.ShowWarningMessage(UserMessageType.OkCancel, question, string.Empty, errorMsgParameters) == ButtonResult.ButtonOk;
	}

	/// <summary>
	/// Applies only in Production mode and when the HW setup value is non-zero. The user enters a
	/// revision that must match REV plus two digits; empty input fails. It is written without
	/// asking when the device has none stored and is new, it is written after confirmation when it
	/// differs, and nothing is written when it is equal.
	/// </summary>
	private bool EnsureCorrectProductRevision(ICenDescriptorHandling comp,
		out string errorMsg)
	{
		errorMsg = string.Empty;
		if (TestCenterTestManager.Instance.ApplicationMode != TestCenterApplicationMode.Production)
		{
			return true;
		}
		var required = DataContext.GetSetupValueAsInteger(_setupColHardware);
		if (required == null || required == 0)
		{
			return true; //Keine Hardwareüberprüfung für diese Baugruppe
		}
		UILink.ShowStatusMessage("Ensure correct product revision");
		var productRevision = TcHardwareDeviceManager.ReadProductRevision(comp);
		
		var userProductRevision = UILink.ShowInputField("Enter product revision", string.Empty, "[REV\\d]", "^REV\\d{2}$", false, null);
		if (string.IsNullOrEmpty(userProductRevision))
		{
			errorMsg = "No valid product revision entered";
			return false;
		}
		userProductRevision = userProductRevision.ToUpperInvariant();
		// A revision the user declines to overwrite is not written, and the method still returns
		// true below.
		var isConfirmed = string.IsNullOrEmpty(productRevision) && IsNewDevice();
		if (!isConfirmed && string.CompareOrdinal(productRevision, userProductRevision) != 0)
		{
			isConfirmed = UILink.ShowUserMessage("Overwrite product revision '{0}' with '{1}' ?", "", UserMessageType.YesNo, (string) null, 0U, new[] { productRevision, userProductRevision }, null) == ButtonResult.ButtonOk;
		}
		if (isConfirmed)
		{
			TcHardwareDeviceManager.WriteProductRevision(comp, userProductRevision);
		}
		return true; //set to true cause this message should not leed to a cancel
	}
}
