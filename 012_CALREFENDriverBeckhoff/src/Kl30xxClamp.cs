/*
 * Provides two input channels for the KL3681 clamp, one measuring current and one voltage. After
 * base initialization each channel fixes Port to 1 and turns its configured range into a control
 * byte made of a range code plus flag bits. Every reading passes that byte to the clamp's Read,
 * which sends it and polls until the status, ignoring Status_AutoRangeDisabled, clears or times
 * out. A zero status scales the raw count, status bit 0x01 or 0x02 gives NaN, and any other status
 * throws.
 */
using System.Diagnostics.CodeAnalysis;
using CALREFEN.Common.Data;
using CALREFEN.Composables;
using CALREFEN.Driver.Constants;
using CALREFEN.Driver.Exceptions;

namespace CALREFEN.Driver.Beckhoff
{
    [ComposableType(ComposableKind.Channel, "BeckhoffKl3681CurrentInPort")]
    public class BeckhoffKl3681CurrentInputChannel : BeckhoffKl3xxxNumericalInputChannel
    {
        /// <summary>
        /// Built once in PostSubcomponentsInit and resent on every reading.
        /// </summary>
        private byte _controlByte;

        public CurrentUnit CurrentUnit { get; private set; }

        [ComposableLink(ComposableKind.Clamp, new[] { "BeckhoffKl3681AnalogIn" }, 0, 1, 1)]
        public override IComposableCollection<BeckhoffKl3xxxClamp> Clamps { get; set; }

        public override bool IsCalibrated { get; set; }

        public override uint Port { get; set; }

        public override string GenericRootName => "KL3681 Current";

        public override NumericalMeasurementType MeasurementType => NumericalMeasurementType.Current;

        [Property("Range", "Beckhoff_3681_Range", "Hardware Reference", "Beckhoff_3681_Range_Description_A", Beckhoff3681RangeCurrent.Range_10A, SortOrder = 100)]
        public Beckhoff3681RangeCurrent Range { get; set; }

        [Property("ACDC", "Beckhoff_3681_ACDC", "Hardware Reference", "Beckhoff_3681_ACDC_Description", BeckhoffAcDc.DC, SortOrder = 110)]
        public BeckhoffAcDc AcDc { get; set; }

        #region IComposable

        public override bool PostSubcomponentsInit()
        {
            bool result = base.PostSubcomponentsInit();

            // Configuration is applied only when base initialization succeeded; otherwise Port and
            // the control byte keep their previous values.
            if (result)
            {
                IsCalibrated = false;
                Port = 1;
                CurrentUnit = CurrentUnit.MilliAmpere;


                // setup control bytes depending on selected range...
                switch (Range)
                {
                    case Beckhoff3681RangeCurrent.Range_1A:
                        _controlByte = BeckhoffKl3681Clamp.Range_3V1A;
                        break;
                    case Beckhoff3681RangeCurrent.Range_100mA:
                        _controlByte = BeckhoffKl3681Clamp.Range_300mV100mA;
                        break;
                    default:
                        _controlByte = BeckhoffKl3681Clamp.Range_30V10A;
                        break;
                }

                _controlByte |= BeckhoffKl3681Clamp.Bit_Current;

                if (Range != Beckhoff3681RangeCurrent.Range_Auto)
                {
                    _controlByte |= BeckhoffKl3681Clamp.Bit_DisableAutoRange;
                }

                if (AcDc == BeckhoffAcDc.AC)
                {
                    // AC adds 0x04; e.g. Range_1A on AC gives 0 | 0x08 | 0x10 | 0x04 = 0x1C.
                    _controlByte |= BeckhoffKl3681Clamp.Bit_CurrentAc;
                }
            }

            return result;
        }

        #endregion

        #region NumericalInputChannelBase

        protected override NumericalChannelData OnReading()
        {
            // Status_AutoRangeDisabled is masked out, so that bit alone never keeps Read polling
            // or reaches the checks below.
            double value = Clamp.Read(Port, _controlByte, BeckhoffKl3681Clamp.Status_AutoRangeDisabled, out byte status);

            // A nonzero status here means it stayed nonzero until Read's timeout; with status 0
            // the raw value is divided by 1000, e.g. 2500 becomes 2.5.
            if (status == 0)
            {
                value /= 1000;
            }
            else if ((status & 0x01) != 0)
            {
                value = double.NaN;
            }
            else if ((status & 0x02) != 0)
            {
                value = double.NaN;
            }
            else
            {
                // Any nonzero status with neither bit 0x01 nor 0x02 set is reported in hex, e.g.
                // 0x20 gives "20h".
                throw new DataServiceException(UniqueID, "Invalid read status: " + status.ToString("X") + "h", Name, null);
            }

            return new NumericalChannelData(UniqueID, Name, MeasurementType, Common.Utility.CalrefenDateTime.Now, value);
        }

        #endregion
    }


    [ComposableType(ComposableKind.Channel, "BeckhoffKl3681VoltageInPort")]
    public class BeckhoffKl3681VoltageInputChannel : BeckhoffKl3xxxNumericalInputChannel
    {
        private byte _controlByte;

        public VoltageUnit VoltageUnit { get; private set; }

        public override string GenericRootName => "KL3681 Voltage";

        [ComposableLink(ComposableKind.Clamp, new[] { "BeckhoffKl3681AnalogIn" }, 0, 1, 1)]
        public override IComposableCollection<BeckhoffKl3xxxClamp> Clamps { get; set; }

        public override bool IsCalibrated { get; set; }

        public override uint Port { get; set; }

        public override NumericalMeasurementType MeasurementType => NumericalMeasurementType.Voltage;

        [Property("Range", "Beckhoff_3681_Range", "Hardware Reference", "Beckhoff_3681_Range_Description_V", Beckhoff3681RangeVoltage.Range_30V, SortOrder = 100)]
        public Beckhoff3681RangeVoltage Range { get; set; }

        #region IComposable

        public override bool PostSubcomponentsInit()
        {
            bool result = base.PostSubcomponentsInit();

            if (result)
            {
                IsCalibrated = false;
                Port = 1;
                VoltageUnit = VoltageUnit.Volt;

                // setup control bytes depending on selected range...
                switch (Range)
                {
                    case Beckhoff3681RangeVoltage.Range_300mV:
                        _controlByte = BeckhoffKl3681Clamp.Range_300mV100mA;
                        break;
                    case Beckhoff3681RangeVoltage.Range_3V:
                        _controlByte = BeckhoffKl3681Clamp.Range_3V1A;
                        break;
                    case Beckhoff3681RangeVoltage.Range_300V:
                        _controlByte = BeckhoffKl3681Clamp.Range_300V;
                        break;
                    default:
                        _controlByte = BeckhoffKl3681Clamp.Range_30V10A;
                        break;
                }

                if (Range != Beckhoff3681RangeVoltage.Range_Auto)
                {
                    _controlByte |= BeckhoffKl3681Clamp.Bit_DisableAutoRange;
                }
            }

            return result;
        }

        #endregion

        #region NumericalInputChannelBase

        protected override NumericalChannelData OnReading()
        {
            double value = Clamp.Read(Port, _controlByte, BeckhoffKl3681Clamp.Status_AutoRangeDisabled, out byte status);

            if (status == 0)
            {
                // Same status handling as the current channel, but the raw value is divided by
                // 1e6, e.g. 1500000 becomes 1.5.
                value /= 1e6;
            }
            else if ((status & 0x01) != 0)
            {
                value = double.NaN;
            }
            else if ((status & 0x02) != 0)
            {
                value = double.NaN;
            }
            else
            {
                throw new DataServiceException(UniqueID, "Invalid read status: " + status.ToString("X") + "h", Name, null);
            }

            return new NumericalChannelData(UniqueID, Name, MeasurementType, Common.Utility.CalrefenDateTime.Now, value);
        }

        #endregion
    }
}
