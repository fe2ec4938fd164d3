/*
 * Defines analog input clamp types for the KL3xxx family. Each fixes in its constructor the port
 * count, the byte offset of the data within a port, and the data size that BeckhoffClampConfig
 * reports. The KL3681 type also carries the control and status constants its channels combine into
 * control bytes.
 */
using System.Diagnostics.CodeAnalysis;
using CALREFEN.Babel;
using CALREFEN.Composables;

namespace CALREFEN.Driver.Beckhoff
{
    [ComposableType(ComposableKind.Clamp, "BeckhoffKl3681AnalogIn")]
    public class BeckhoffKl3681Clamp : BeckhoffKl3xxxClamp
    {
        /// <summary>
        /// Flag bits occupy 0x04, 0x08 and 0x10, above the two low bits used by the range codes 0
        /// to 3, so OR-ing a range code with flags never mixes them.
        /// </summary>
        public const int Bit_DisableAutoRange = 0x10;

        public const int Bit_Current = 0x08;
        public const int Bit_CurrentAc = 0x04;

        public const int Range_3V1A = 0;
        public const int Range_30V10A = 1;
        public const int Range_300V = 2;
        public const int Range_300mV100mA = 3;

        /// <summary>
        /// Status mask with the same value as Bit_DisableAutoRange; channels pass it as the bits
        /// Read ignores.
        /// </summary>
        public const int Status_AutoRangeDisabled = 0x10;

        public override string GenericRootName => "KL3681";

        [Property("Clamp", "Beckhoff_NumberOfPorts", "Hardware Reference", "Beckhoff_NumberOfPorts_Description", 1u, 1u, 1u, IsPersisted = false, IsReadonly = true)]
        protected override uint NumberOfPorts { get; set; }

        public override double AnalogX1 { get; set; }

        public override double AnalogX2 { get; set; }

        protected override uint DataByteOffsetInPort { get; set; }
        protected override uint NumberOfDataBytes { get; set; }


        public BeckhoffKl3681Clamp()
        {
            // One port with 4 data bytes at offset 2, where the other clamps here use 2 bytes;
            // Read decodes a 4-byte buffer as Int32 and any other length as Int16.
            NumberOfPorts = 1;
            DataByteOffsetInPort = 0x2;
            NumberOfDataBytes = 0x4;

            AnalogX1 = 0;
            // X2 is set to int.MaxValue, the upper end of a signed 32-bit count; these overrides
            // carry no Property attribute here.
            AnalogX2 = int.MaxValue;
        }
    }


    [ComposableType(ComposableKind.Clamp, "BeckhoffKl3xx1AnalogIn")]
    public class BeckhoffKl3xx1Clamp : BeckhoffKl3xxxClamp
    {
        public override string GenericRootName => "KL3xx1";

        [Property("Clamp", "Beckhoff_NumberOfPorts", "Hardware Reference", "Beckhoff_NumberOfPorts_Description", 1u, 1u, 8u, IsPersisted = false, IsReadonly = true)]
        protected override uint NumberOfPorts { get; set; }

        protected override uint DataByteOffsetInPort { get; set; }
        protected override uint NumberOfDataBytes { get; set; }


        public BeckhoffKl3xx1Clamp()
        {
            // Same 2-byte layout at offset 2 as the two- and four-port variants below; only
            // NumberOfPorts differs.
            NumberOfPorts = 1;
            DataByteOffsetInPort = 2;
            NumberOfDataBytes = 2;
        }
    }

    [ComposableType(ComposableKind.Clamp, "BeckhoffKl3xx2AnalogIn")]
    public class BeckhoffKl3xx2Clamp : BeckhoffKl3xxxClamp
    {
        public override string GenericRootName => "KL3xx2";

        [Property("Clamp", "Beckhoff_NumberOfPorts", "Hardware Reference", "Beckhoff_NumberOfPorts_Description", 2u, 1u, 8u, IsPersisted = false, IsReadonly = true)]
        protected override uint NumberOfPorts { get; set; }

        protected override uint DataByteOffsetInPort { get; set; }
        protected override uint NumberOfDataBytes { get; set; }


        public BeckhoffKl3xx2Clamp()
        {
            NumberOfPorts = 2;
            DataByteOffsetInPort = 2;
            NumberOfDataBytes = 2;
        }
    }

    [ComposableType(ComposableKind.Clamp, "BeckhoffKl3xx4AnalogIn")]
    public class BeckhoffKl3xx4Clamp : BeckhoffKl3xxxClamp
    {
        public override string GenericRootName => "KL3xx4";
        [Property("Clamp", "Beckhoff_NumberOfPorts", "Hardware Reference", "Beckhoff_NumberOfPorts_Description", 4u, 1u, 8u, IsPersisted = false, IsReadonly = true)]
        protected override uint NumberOfPorts { get; set; }

        protected override uint DataByteOffsetInPort { get; set; }
        protected override uint NumberOfDataBytes { get; set; }


        public BeckhoffKl3xx4Clamp()
        {
            NumberOfPorts = 4;
            DataByteOffsetInPort = 2;
            NumberOfDataBytes = 2;
        }
    }
}
