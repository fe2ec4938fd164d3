/*
 * Drives lamp intensity as a percentage through the first linked frame, addressing the lamp by
 * Index, and can also read the current intensity back. Index is copied into the command device id
 * before subcomponents initialize. After they do, the lamp is either set to
 * DefaultIntensityInPercent or, when that is null, sent a current-init command. Reads and writes
 * do nothing until initialization has succeeded, and reads also return null while the frame
 * reports that it is not initialized.
 */
using System;
using System.Linq;
using CALREFEN.Common.Data;
using CALREFEN.Common.Utility;
using CALREFEN.Composables;
using CALREFEN.Driver.Core;
using CALREFEN.Driver.Exceptions;
using CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Commands.LampControl;

namespace CALREFEN.Driver.Spectrometer.Centaurus
{
    [ComposableType(ComposableKind.NumericalOutputChannel, "CenLampIntensity")]
    public class CenLampIntensityChannel : NumericalOutputChannelBase
    {
        public CenLampIntensityChannel()
        {
            CanRead = true;
        }

        private ICenFrame Frame => Frames.FirstOrDefault();

        private byte _deviceId = 0x01;

        /// <summary>
        /// Setting this keeps both hardware commands pointed at the same device.
        /// </summary>
        public byte DeviceId
        {
            get => _deviceId;
            set
            {
                _deviceId = value;
                _lampIntensityCmd.DeviceId = _deviceId;
                _lampCurrentInitCmd.DeviceId = _deviceId;
            }
        }

        [Property("index", nameof(Index), "Hardware Reference", "Index of lamp",
            1U, AvailableValues = new object[] { 1U, 2U, 3U, 4U}, EditorType = CALREFEN.Common.Constants.EditorType.Combo)]
        public uint Index { get; set; }

        [Property("DefaultLampIntensity", nameof(DefaultIntensityInPercent), "Hardware Reference", "DefaultLampIntensity_Description",
            null, -100, 100)]
        public double? DefaultIntensityInPercent { get; set; }

        public override void PreSubcomponentsInit()
        {
            base.PreSubcomponentsInit();
            // Index 1 to 4 becomes device id 1 to 4, and this must happen before
            // PostSubcomponentsInit sends its first command.
            DeviceId = (byte)Index;
        }

        public override bool PostSubcomponentsInit()
        {
            // IsInitialized is assigned before the default write because OnWriting returns without
            // sending anything while it is false.
            IsInitialized = base.PostSubcomponentsInit();
            if (IsInitialized)
            {
                if (DefaultIntensityInPercent != null)
                {
                    OnWriting((double)DefaultIntensityInPercent);
                }
                else
                {
                    // With no default intensity, the lamp receives its current-init command
                    // instead, and a failure aborts initialization with an exception.
                    if (!Frame.ExecuteCmd(_lampCurrentInitCmd))
                    {
                        throw new DataServiceException(UniqueID, "error initializing lamp", Name);
                    }
                }
            }
            return IsInitialized;
        }

        [ComposableLink(ComposableKind.SpectrometerFrame, new[] { "Cen Spectrometer Frame", "Cen Lamp Frame", "Cen Combined LampMuxLed Frame" })]
        public IComposableCollection<ICenFrame> Frames { get; set; }

        protected override NumericalChannelData OnReading()
        {
            if (!IsInitialized)
            {
                return null;
            }

            bool result;
            try
            {
                _lampIntensityCmd.MaxRetryCount = 3;
                // The same command object serves reads and writes, so the direction flag is set on
                // every call.
                _lampIntensityCmd.IsSetCmd = false;
                result = Frame.ExecuteCmd(_lampIntensityCmd);
            }
            catch (NotInitializedException)
            {
                // in case the frame isn't finished initializing
                return null;
            }

            if (result)
            {
                return new NumericalChannelData(UniqueID, Name, MeasurementType, CalrefenDateTime.Now, _lampIntensityCmd.IntensityInPercent);
            }

            // After a failed command, a channel that is no longer initialized yields null instead
            // of an error.
            if (!IsInitialized)
            {
                return null;
            }

            throw new DataServiceException(UniqueID, "error reading lamp intensity", Name);
        }

        protected override void OnWriting(double intensityInPercent)
        {
            if (!IsInitialized)
            {
                return;
            }

            _lampIntensityCmd.MaxRetryCount = 3;
            _lampIntensityCmd.IsSetCmd = true;
            // The request is clamped to -100..100 percent, so 150 becomes 100 and -120 becomes
            // -100.
            _lampIntensityCmd.IntensityInPercent = (float) System.Math.Max(-100, System.Math.Min(intensityInPercent, 100));
            if (!Frame.ExecuteCmd(_lampIntensityCmd))
            {
                // The message is chosen from the unclamped request, so any negative request is
                // reported as a save error.
                throw new DataServiceException(UniqueID, intensityInPercent >= 0 ? "error setting lamp intensity" : "error saving lamp intensity", Name);
            }
        }

        public override CALREFEN.Driver.Constants.NumericalMeasurementType MeasurementType
        {
            get => CALREFEN.Driver.Constants.NumericalMeasurementType.Unspecified;
            // Assigned measurement types are discarded, and the type is always Unspecified.
            set {}
        }

        private readonly LampIntensityCmd _lampIntensityCmd = new LampIntensityCmd();
        private readonly LedCurrentInitCmd _lampCurrentInitCmd = new LedCurrentInitCmd();
    }
}
