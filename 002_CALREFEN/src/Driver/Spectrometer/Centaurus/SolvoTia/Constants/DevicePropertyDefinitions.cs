/*
 * Declares the 16-bit service identifiers that the calibration and LED definition parts combine
 * with entry numbers through GetEntityPropertyName.
 */
namespace CALREFEN.Driver.Spectrometer.Centaurus.SolvoTia.Constants
{
    public partial class DevicePropertyDefinitions
    {
        public class ServiceIds
        {
            public static ushort Descriptor = 0x0001;

            public static ushort CalibrationData = 0x0010;

            public static ushort Led = 0x0011;

            public static ushort LampDescriptor = 0x2300;

            public static ushort Garmerio = 0x2500;

            public static ushort Lamp = 0x2750;

            /// <summary>
            /// 0x2_8 &lt;&lt; 8 is 0x28 moved one byte left, that is 0x2800; the next three fields
            /// give 0x2900, 0x2A00 and 0x2B00 the same way.
            /// </summary>
            public static ushort OssMotor = 0x2_8 << 8;

            public static ushort OperationTimeCounter = 0x2_9 << 8;

            public static ushort OfrSettings = 0x2_A << 8;

            public static ushort Ofr104Led = 0x2_B << 8;

            public static ushort Broadcast = 0xFFFF;
        }
    }
}
