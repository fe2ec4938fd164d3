/*
 * Resets a spectrometer's lamp counters when this is needed and the user agrees. If
 * IsInitializedWithProfile reports false, ExecuteOperations initializes the device itself and
 * de-initializes it again at the end. The yes or no answer is cached in _lampResetIsRequired until
 * OnResetData clears it, so later runs do not ask again. Any exception is shown to the user and
 * ends with AbortAndNewDevice.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using System.Linq;
using CALREFEN.Babel;
using CALREFEN.Driver.Spectrometer;
using Tool.TestCenter.AppController;
using Tool.TestCenter.Core.HardwareDevice;
using Tool.TestCenter.Tests;
using Tool.TestCenter.ViewModel.Generic;
using CALREFEN.Driver;
using CALREFEN.Driver.Spectrometer.Centaurus.Devices;

namespace Tool.TestCenter.Workflow.Tasks
{
    [TaskName("ResetLampCounter")]
    public class TcTest_ResetLampCounter : TcTaskRegistrar
    {
        protected bool? _lampResetIsRequired;
        /// <summary>
        /// This is the threshold in hours; at 0, any positive counter triggers the question.
        /// </summary>
        private double _resetLampCounterGreaterThanHours = 0;

        public override TcTaskResult ExecuteOperations()
        {
            // Without a device of this type, the task goes straight to the summary page.
            var dev = this.GetDevice<RalsaRo3000Rev11Device>();
            if (dev == null)
                return TcTaskResult.AbortAndSummaryPage;

            var isInit = IsInitializedWithProfile(dev);
            try
            {
                if (!isInit)
                {
                    this.UILink.ShowStatusMessage("ActionInitializingHwDevice", true);
                    InitHardware(dev);
                }

                if (IsLampResetRequired(dev))
                {
                    this.UILink.ShowStatusMessage("Reset lamp counters", true);
                    ExecuteResetLampCounterOperations(dev);
                }

                this.UILink.ShowStatusMessage(string.Empty);
                return TcTaskResult.Continue;
            }
            catch (Exception ex)
            {
                LogError(ex.Message);
                this.UILink.ShowUserMessage(ex.Message, string.Empty, UserMessageType.Ok);
                return TcTaskResult.AbortAndNewDevice;
            }
            finally
            {
                if (!isInit)
                {
                    if(dev.IsInitialized)
                    {
                        dev.DeInit();
                    }
                }
            }
        }

        public override void OnResetData()
        {
            _lampResetIsRequired = null;
            _resetLampCounterGreaterThanHours = 0;
            base.OnResetData();
        }

        private bool IsLampResetRequired(ISpectrometerDevice dev)
        {
            var lampCounters = TcHardwareDeviceManager.GetLampCounters(dev);

            // Getting no counters at all is treated as a failed reset.
            if (lampCounters.Count == 0)
                throw new TcTaskOperationException(TcTaskErrorNumber.ResetLampCounterFailed,
                    GetLocalizableErrorMsg(TcTaskErrorNumber.ResetLampCounterFailed));

            // Counters are joined with slashes for the log and the dialog, so 120 and 45 become
            // "120/45". Since 120 is above the threshold of 0, the user is asked.
            var lampCounterValues = string.Join('/', lampCounters);
            LogInfo("Current Lamp Counter:".Localize() + $" {lampCounterValues}");


            // A cached answer is returned without a dialog. If no counter is above the threshold,
            // the result is forced to false, even over an earlier yes.
            if (lampCounters.Any(x => x > _resetLampCounterGreaterThanHours))
            {
                if (!_lampResetIsRequired.HasValue)
                {
                    var sbKey = dev is ProfiledDevice ? "ViewModelResetLampCounterProfiled_Desc" : "ViewModelResetLampCounter_Desc";
                    var result = this.UILink.ShowUserMessage("ViewModelResetLampCounter_Title",
                        sbKey , UserMessageType.YesNo, null, 0, null, 
                        new string[1]{lampCounterValues});
                    _lampResetIsRequired = (ButtonResult.ButtonOk == result);
                }
            }
            else
            {
                _lampResetIsRequired = false;
            }

            return _lampResetIsRequired.Value;
        }

        private void ExecuteResetLampCounterOperations(ISpectrometerDevice dev)
        {
            LogInfo("Reset LampCounter on hardware device.");
            if (!TcHardwareDeviceManager.ResetLampCounters(dev))
            {
                throw new TcTaskOperationException(TcTaskErrorNumber.ResetLampCounterFailed,
                    GetLocalizableErrorMsg(TcTaskErrorNumber.ResetLampCounterFailed));
            }

            // After a successful hardware reset, a profiled device also has the references and
            // certificates in its profile deleted.
            if (dev is ProfiledDevice profDev)
            {
                var activeProfile = profDev.ActiveProfile;
                LogInfo($"Current profile = {activeProfile}");
                TcHardwareDeviceManager.DeleteReferencesAndCertificatesInProfile(profDev);
            }
            else
            {
                LogInfo($"Device ist not a profiled device. No references will be deleted.");
            }
        }

    }
}
